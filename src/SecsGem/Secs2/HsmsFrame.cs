/*
 * Pairs an HSMS header with an optional SECS-II body; FromMessage copies a SecsMessage's header
 * and body, while Control rejects SType 0 and leaves the body null.
 */
namespace BRAVANIA.SecsGem.Secs2;

public sealed record HsmsFrame(SecsHeader Header, SecsItem? Body)
{
    public bool IsDataMessage => Header.IsDataMessage;

    public static HsmsFrame FromMessage(SecsMessage message)
        => new(message.ToHeader(), message.Body);

    public static HsmsFrame Control(ushort deviceId, HsmsMessageType messageType, uint systemBytes)
        => messageType == HsmsMessageType.DataMessage
            ? throw new ArgumentException("Use data message factory for SType 0.", nameof(messageType))
            : new(SecsHeader.Control(deviceId, messageType, systemBytes), null);
}
