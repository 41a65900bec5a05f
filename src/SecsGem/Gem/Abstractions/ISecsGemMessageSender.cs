/*
 * Declares the contract for building and sending event reports, alarm reports, terminal messages
 * and manual messages. Each Create method returns a SecsMessage directly and takes no token. Each
 * Send method returns a task whose reply is nullable and takes an optional cancellation token.
 * Manual messages can be sent three ways: with no target, by connection purpose, or by connection
 * ID.
 */
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemMessageSender
{
    /// <summary>
    /// An event report carries one report ID per call, with its variables given as text.
    /// </summary>
    SecsMessage CreateEventReport(uint dataId, uint collectionEventId, uint reportId, string variablesText, bool waitBit = false);
    SecsMessage CreateAlarmReport(bool isSet, uint alarmId, string alarmText, bool waitBit = false);
    SecsMessage CreateTerminalMessage(byte terminalId, string text, bool waitBit);
    SecsMessage CreateManualMessage(byte stream, byte function, bool waitBit, string bodyText);
    Task<SecsMessage?> SendEventReportAsync(uint dataId, uint collectionEventId, uint reportId, string variablesText, bool waitAck = false, CancellationToken ct = default);
    Task<SecsMessage?> SendAlarmReportAsync(bool isSet, uint alarmId, string alarmText, bool waitAck = false, CancellationToken ct = default);
    Task<SecsMessage?> SendTerminalMessageAsync(byte terminalId, string text, bool waitBit, CancellationToken ct = default);
    Task<SecsMessage?> SendManualMessageAsync(byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct = default);
    Task<SecsMessage?> SendManualMessageByPurposeAsync(SecsGemConnectionPurpose purpose, byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct = default);
    Task<SecsMessage?> SendManualMessageByConnectionAsync(string connectionId, byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct = default);
}
