/*
 * Publishes a collection event report as a one-off send, but only while the shared session state
 * reports the Communicating state. In any other state the call returns at once and nothing is
 * sent. The sender and session are held as Lazy values and resolved on demand. Any exception from
 * the send becomes a Warning diagnostic on the session instead of reaching the caller.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// 將需要全域派發的 Event Report 交由 Session 串行發送。
/// </summary>
public sealed class SecsGemEventReportPublisher : ISecsGemEventReportPublisher
{
    private readonly Lazy<ISecsGemMessageSender> _messageSender;
    private readonly SecsGemSessionState _sessionState;
    private readonly Lazy<ISecsGemSession> _session;

    /// <summary>
    /// 建構事件報告發布器。
    /// </summary>
    /// <param name="messageSender">採延遲初始化的訊息發送器。</param>
    /// <param name="sessionState">目前 SECS/GEM Session 狀態。</param>
    /// <param name="session">採延遲初始化的 Session，用於觸發診斷事件。</param>
    public SecsGemEventReportPublisher(Lazy<ISecsGemMessageSender> messageSender, SecsGemSessionState sessionState, Lazy<ISecsGemSession> session)
    {
        _messageSender = messageSender;
        _sessionState = sessionState;
        _session = session;
    }

    /// <summary>
    /// 發布 CEID 事件報告；若尚未進入通訊狀態則略過，發送失敗只轉成診斷。
    /// </summary>
    /// <param name="collectionEventId">要發布的事件 ID</param>
    /// <param name="cancellationToken">取消權杖</param>
    /// <returns>非同步作業任務</returns>
    public async Task PublishAsync(uint collectionEventId, CancellationToken cancellationToken)
    {
        // Any state other than Communicating drops the event silently, with no diagnostic, so the
        // caller cannot tell a skipped event from a sent one.
        if (_sessionState.CommunicationState != GemCommunicationState.Communicating)
        {
            return;
        }

        try
        {
            // Only the collection event ID changes from call to call; every other argument is the
            // same fixed value each time.
            await _messageSender.Value.SendEventReportAsync(
                0u,
                collectionEventId,
                0u,
                string.Empty,
                false,
                cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The catch takes every exception type, including cancellation through the token, so
            // the returned task completes normally and the failure shows up only as this
            // diagnostic with the exception message.
            _session.Value.RaiseDiagnostic(
                SecsGemDiagnosticLevel.Warning,
                SecsGemDiagnosticDirection.None,
                $"S6F11 CEID {collectionEventId} 上报失败",
                ex.Message);
        }
    }
}
