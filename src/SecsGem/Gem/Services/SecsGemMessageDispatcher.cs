/*
 * Routes each incoming request to the first registered stream handler whose CanHandle accepts its
 * stream and function, and hands anything unmatched to a fallback handler. Before routing, it
 * drops messages that have no W-bit and answers a device ID mismatch with S9F1 from the error
 * reply factory. Parse-type exceptions thrown by a matched handler become S9F7.
 * AttachSessionCallbacks passes the session callbacks to the fallback and to any stream handler
 * that accepts them.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// 依 Stream/Function 分派 SECS-II 訊息到 GEM L2 標準控制流程。
/// </summary>
public sealed class SecsGemMessageDispatcher : ISecsGemMessageHandler, ISecsGemSessionCallbackTarget
{
    /// <summary>
    /// Its order decides which handler wins when more than one can handle the same stream and
    /// function.
    /// </summary>
    private readonly IReadOnlyList<ISecsStreamHandler> _streamHandlers;
    private readonly SecsGemMessageHandler _fallbackHandler;
    private readonly SecsGemErrorReplyFactory _errorReplyFactory;
    /// <summary>
    /// Called on every request, so a device ID changed in settings applies to the next message
    /// without rebuilding the dispatcher.
    /// </summary>
    private readonly Func<SecsGemOptions> _loadOptions;

    /// <summary>
    /// 建立 SECS/GEM 訊息分派器，並讀取目前 Device ID 設定。
    /// </summary>
    /// <param name="streamHandlers">協議串流專屬解析器集合</param>
    /// <param name="fallbackHandler">無專屬串流解析器時使用的模擬訊息處理器</param>
    /// <param name="errorReplyFactory">錯誤回覆訊息工廠</param>
    /// <param name="settingsService">系統設定檔存取介面</param>
    public SecsGemMessageDispatcher(
        IEnumerable<ISecsStreamHandler> streamHandlers,
        SecsGemMessageHandler fallbackHandler,
        SecsGemErrorReplyFactory errorReplyFactory,
        ISecsGemSettings settingsService)
        : this(streamHandlers, fallbackHandler, errorReplyFactory, settingsService.LoadOptions)
    {
    }

    /// <summary>
    /// 建立測試或預設 Device ID 使用的 SECS/GEM 訊息分派器。
    /// </summary>
    /// <param name="streamHandlers">協議串流專屬解析器集合</param>
    /// <param name="fallbackHandler">無專屬串流解析器時使用的模擬訊息處理器</param>
    /// <param name="errorReplyFactory">錯誤回覆訊息工廠</param>
    public SecsGemMessageDispatcher(
        IEnumerable<ISecsStreamHandler> streamHandlers,
        SecsGemMessageHandler fallbackHandler,
        SecsGemErrorReplyFactory errorReplyFactory)
        : this(streamHandlers, fallbackHandler, errorReplyFactory, () => new SecsGemOptions { DeviceId = 9 })
    {
    }

    /// <summary>
    /// 建立 SECS/GEM 訊息分派器，並使用指定的設定載入委派。
    /// </summary>
    /// <param name="streamHandlers">協議串流專屬解析器集合</param>
    /// <param name="fallbackHandler">無專屬串流解析器時使用的模擬訊息處理器</param>
    /// <param name="errorReplyFactory">錯誤回覆訊息工廠</param>
    /// <param name="loadOptions">載入目前 SECS/GEM 設定的委派函數</param>
    public SecsGemMessageDispatcher(
        IEnumerable<ISecsStreamHandler> streamHandlers,
        SecsGemMessageHandler fallbackHandler,
        SecsGemErrorReplyFactory errorReplyFactory,
        Func<SecsGemOptions> loadOptions)
    {
        // ToList copies the sequence once, so later changes to the injected enumerable are not
        // seen and a lazy sequence is not enumerated again for each message.
        _streamHandlers = streamHandlers.ToList();
        _fallbackHandler = fallbackHandler;
        _errorReplyFactory = errorReplyFactory;
        _loadOptions = loadOptions;
    }

    /// <summary>
    /// 將 Session 層的控制狀態與診斷回呼傳入所有需要相關支援的處理器。
    /// </summary>
    /// <param name="setControlMode">用於設定控制狀態的回呼</param>
    /// <param name="raiseDiagnostic">用於廣播系統診斷日誌的回呼</param>
    /// <param name="startTrace">用於啟動 S2F23 追蹤功能的回呼</param>
    public void AttachSessionCallbacks(
        Action<GemControlMode, string> setControlMode,
        Action<SecsGemDiagnosticLevel, SecsGemDiagnosticDirection, string, string> raiseDiagnostic,
        Action<SecsGemTraceRequest>? startTrace = null)
    {
        // Forwarding to the fallback lets the stream handlers it builds internally receive the
        // same callbacks as the handlers registered here.
        if (_fallbackHandler is ISecsGemSessionCallbackTarget fallbackTarget)
        {
            fallbackTarget.AttachSessionCallbacks(setControlMode, raiseDiagnostic, startTrace);
        }

        // Registered handlers that do not implement the callback interface are skipped.
        foreach (ISecsGemSessionCallbackTarget target in _streamHandlers.OfType<ISecsGemSessionCallbackTarget>())
        {
            target.AttachSessionCallbacks(setControlMode, raiseDiagnostic, startTrace);
        }
    }

    /// <summary>
    /// Primary 有 W-bit 時回 Secondary；no W-bit 訊息只消化不回覆。
    /// 分派器不透過固定 switch 擴充控制流程，改由獨立 handler 註冊。
    /// </summary>
    /// <param name="request">請求幀之資料</param>
    /// <param name="cancellationToken">用於支援取消非同步操作的權杖</param>
    /// <returns>若需回應則傳回內容幀，否則為 null</returns>
    public async Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        // This check runs before the device ID check, so a message with no W-bit and a wrong
        // device ID gets no reply at all.
        if (!request.Header.WaitBit)
        {
            return null;
        }

        // The current options are loaded for each message and compared to the header's device ID;
        // on a mismatch no handler runs.
        if (request.Header.DeviceId != _loadOptions().DeviceId)
        {
            return _errorReplyFactory.UnrecognizedDeviceId(request.Header);
        }

        // Handlers are tried in list order; a later handler that also matches is never reached.
        ISecsStreamHandler? handler = _streamHandlers.FirstOrDefault(item =>
            item.CanHandle(request.Header.Stream, request.Header.Function));
        if (handler is null)
        {
            // The fallback applies its own device ID, W-bit and routing checks and builds its own
            // error replies; exceptions it throws are not caught here.
            return await _fallbackHandler.HandleAsync(request, cancellationToken).ConfigureAwait(false);
        }

        try
        {
            return await handler.HandleAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (FormatException)
        {
            // Only these three exception types are mapped to S9F7 with the offending header; any
            // other exception from the handler, including cancellation, propagates to the caller.
            return _errorReplyFactory.IllegalData(request.Header);
        }
        catch (InvalidDataException)
        {
            return _errorReplyFactory.IllegalData(request.Header);
        }
        catch (OverflowException)
        {
            return _errorReplyFactory.IllegalData(request.Header);
        }
    }
}
