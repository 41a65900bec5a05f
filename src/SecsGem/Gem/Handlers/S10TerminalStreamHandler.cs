using System.Text;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Handlers;

/// <summary>
/// Serves S10F3 terminal display: the host's text is shown to the operator and S10F4 answers
/// ACKC10 0 (shown) or 1 (not shown, no prompt service).
/// </summary>
public sealed class S10TerminalStreamHandler : ISecsStreamHandler
{
    private readonly IUserPromptService? _userPromptService;

    public S10TerminalStreamHandler(IUserPromptService? userPromptService = null)
    {
        _userPromptService = userPromptService;
    }

    public byte Stream => 10;

    public bool CanHandle(byte stream, byte function) => stream == Stream && function == 3;

    public Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        // The body is L[2] { TID, TEXT }, as SecsGemMessageSender.CreateTerminalMessage builds it.
        SecsItem? body = request.Body;
        if (body is not { IsList: true, Items.Count: 2 } || body.Items[1].DataType != SecsDataType.Ascii)
        {
            throw new InvalidDataException("S10F3 Body 必须是 L[2] { TID, TEXT }。");
        }

        int terminalId = body.Items[0].Data.Length > 0 ? body.Items[0].Data.Span[0] : 0;
        _userPromptService?.ShowInfo(Encoding.ASCII.GetString(body.Items[1].Data.Span), $"Host 终端消息 TID={terminalId}");
        byte ack = _userPromptService is null ? (byte)1 : (byte)0;
        SecsHeader header = request.Header;
        return Task.FromResult<HsmsFrame?>(new HsmsFrame(
            SecsHeader.Data(header.DeviceId, header.Stream, (byte)(header.Function + 1), false, header.SystemBytes),
            SecsItem.Binary(ack)));
    }
}
