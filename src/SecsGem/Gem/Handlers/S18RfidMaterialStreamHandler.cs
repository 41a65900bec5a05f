/*
 * Answers SECS stream 18 requests for functions 9, 11, 71 and 75, each of which ends in a reply
 * whose function number is the request's plus one. Each function parses its request body into a
 * target or port id, a material id and, for 71 and 75, a slot map. It then writes carrier info and
 * material tracking into the shared runtime state. After those writes it publishes a collection
 * event, if a publisher was supplied. Function 9 reports the runtime carrier id, function 11
 * records the id sent by the host, and functions 71 and 75 record a named material event.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Handlers;

/// <summary>
/// S18 RFID/载具与物料动作 Handler。
/// </summary>
public sealed class S18RfidMaterialStreamHandler : ISecsStreamHandler
{
    private readonly SecsGemRuntimeState _runtimeState;
    private readonly ISecsGemEventReportPublisher? _eventReportPublisher;

    /// <summary>
    /// 初始化 S18 Handler。
    /// </summary>
    public S18RfidMaterialStreamHandler(
        SecsGemRuntimeState runtimeState,
        ISecsGemEventReportPublisher? eventReportPublisher = null)
    {
        _runtimeState = runtimeState;
        _eventReportPublisher = eventReportPublisher;
    }

    /// <inheritdoc />
    public byte Stream => 18;

    /// <inheritdoc />
    public bool CanHandle(byte stream, byte function)
    {
        // `is ... or ...` binds tighter than `&&`, so all four functions need stream 18. The set
        // must match the switch in HandleAsync: a function accepted here but missing there would
        // throw.
        return stream == Stream && function is 9 or 11 or 71 or 75;
    }

    /// <inheritdoc />
    public async Task<HsmsFrame> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        // An unsupported function throws InvalidDataException instead of producing a reply frame.
        SecsItem body = request.Header.Function switch
        {
            9 => await CreateS18F10BodyAsync(request.Body, cancellationToken).ConfigureAwait(false),
            11 => await CreateS18F12BodyAsync(request.Body, cancellationToken).ConfigureAwait(false),
            71 => await CreateMaterialEventBodyAsync(request.Body, "AUTO_READ", "S18F71", cancellationToken).ConfigureAwait(false),
            75 => await CreateMaterialEventBodyAsync(request.Body, "RED_BUTTON", "S18F75", cancellationToken).ConfigureAwait(false),
            _ => throw new InvalidDataException($"不支持的 S18F{request.Header.Function}。")
        };

        return Reply(request, body);
    }

    /// <summary>
    /// Reads the RFID target and replies L[4] {target, "NO", material id, status list}, after
    /// publishing event 5120. The slot map is taken unchanged from runtime state.
    /// </summary>
    private async Task<SecsItem> CreateS18F10BodyAsync(SecsItem requestBody, CancellationToken cancellationToken)
    {
        string targetId = ParseRfidTargetId(requestBody);
        // A blank runtime carrier id falls back to a fixed default, so the reply always carries a
        // non-empty material id.
        string materialId = string.IsNullOrWhiteSpace(_runtimeState.CarrierId)
            ? "0123456789ABCDEF"
            : _runtimeState.CarrierId;
        DateTime now = DateTime.Now;
        _runtimeState.SetCarrierInfo(targetId, materialId, _runtimeState.CarrierSlotMap, true, now);
        _runtimeState.SetMaterialTracking(materialId, targetId, "READ", materialId, _runtimeState.CarrierSlotMap, "S18F10", now);
        await PublishEventReportAsync(5120, cancellationToken).ConfigureAwait(false);
        return SecsItem.List(
            SecsItem.Ascii(targetId),
            SecsItem.Ascii("NO"),
            SecsItem.Ascii(materialId),
            CreateRfidStatusList());
    }

    /// <summary>
    /// Writes the host-supplied material id to the target. A malformed body throws from
    /// ParseS18F11Request before any state changes. The reply is L[3] without the material id, and
    /// event 5121 is published.
    /// </summary>
    private async Task<SecsItem> CreateS18F12BodyAsync(SecsItem requestBody, CancellationToken cancellationToken)
    {
        (string targetId, string materialId) = ParseS18F11Request(requestBody);
        DateTime now = DateTime.Now;
        _runtimeState.SetCarrierInfo(targetId, materialId, _runtimeState.CarrierSlotMap, true, now);
        _runtimeState.SetMaterialTracking(materialId, targetId, "WRITTEN", materialId, _runtimeState.CarrierSlotMap, "S18F11", now);
        await PublishEventReportAsync(5121, cancellationToken).ConfigureAwait(false);
        return SecsItem.List(
            SecsItem.Ascii(targetId),
            SecsItem.Ascii("NO"),
            CreateRfidStatusList());
    }

    private async Task<SecsItem> CreateMaterialEventBodyAsync(
        SecsItem requestBody,
        string defaultEvent,
        string source,
        CancellationToken cancellationToken)
    {
        (string requestPortId, string requestMaterialId, string requestSlotMap, string eventName) = ParseMaterialEvent(requestBody, defaultEvent);
        // Each blank request field falls back to the matching runtime value, so a host may send
        // only the fields that changed.
        string materialId = string.IsNullOrWhiteSpace(requestMaterialId) ? _runtimeState.CarrierId : requestMaterialId;
        string loadPortId = string.IsNullOrWhiteSpace(requestPortId) ? _runtimeState.LoadPortId : requestPortId;
        string slotMap = string.IsNullOrWhiteSpace(requestSlotMap) ? _runtimeState.CarrierSlotMap : requestSlotMap;
        // If no material id or port id can be found even after the fallback, the reply is binary
        // 1, and nothing is recorded or published.
        if (string.IsNullOrWhiteSpace(materialId) || string.IsNullOrWhiteSpace(loadPortId))
        {
            return SecsItem.Binary(1);
        }

        DateTime now = DateTime.Now;
        // The carrier is marked "PRESENT" and "OCCUPIED", with the parsed event name, before event
        // 5122 is published.
        _runtimeState.SetCarrierInfo(
            loadPortId,
            materialId,
            slotMap,
            true,
            now,
            "PRESENT",
            "OCCUPIED",
            eventName);
        _runtimeState.SetMaterialTracking(materialId, loadPortId, eventName, materialId, slotMap, source, now);
        await PublishEventReportAsync(5122, cancellationToken).ConfigureAwait(false);
        return SecsItem.Binary(0);
    }

    private Task PublishEventReportAsync(uint collectionEventId, CancellationToken cancellationToken)
    {
        // With no publisher this returns a completed task, so callers can await it without a null
        // check.
        return _eventReportPublisher?.PublishAsync(collectionEventId, cancellationToken) ?? Task.CompletedTask;
    }

    /// <summary>
    /// List items map by position to port, material, slot map and event name. For example, L[2]
    /// {"LP1", "CAR01"} gives port LP1, material CAR01, an empty slot map and the default event. A
    /// fourth item that is blank keeps the default event. Items beyond four are ignored.
    /// </summary>
    private static (string PortId, string MaterialId, string SlotMap, string EventName) ParseMaterialEvent(
        SecsItem requestBody,
        string defaultEvent)
    {
        if (requestBody is null)
        {
            return (string.Empty, string.Empty, string.Empty, defaultEvent);
        }

        if (!requestBody.IsList)
        {
            // For a single non-list value, "RED_BUTTON" treats it as the event name; any other
            // default treats it as the material id.
            string singleValue = FormatSecsValue(requestBody).Trim();
            return defaultEvent == "RED_BUTTON"
                ? (string.Empty, string.Empty, string.Empty, string.IsNullOrWhiteSpace(singleValue) ? defaultEvent : singleValue)
                : (string.Empty, singleValue, string.Empty, defaultEvent);
        }

        string[] values = requestBody.Items.Select(item => FormatSecsValue(item).Trim()).ToArray();
        return values.Length switch
        {
            0 => (string.Empty, string.Empty, string.Empty, defaultEvent),
            1 => (string.Empty, values[0], string.Empty, defaultEvent),
            2 => (values[0], values[1], string.Empty, defaultEvent),
            3 => (values[0], values[1], values[2], defaultEvent),
            _ => (values[0], values[1], values[2], string.IsNullOrWhiteSpace(values[3]) ? defaultEvent : values[3])
        };
    }

    private static HsmsFrame Reply(HsmsFrame request, SecsItem body)
    {
        SecsHeader header = request.Header;
        // Keeps device id, stream and system bytes and adds one to the function, so S18F9 becomes
        // S18F10.
        return new HsmsFrame(SecsHeader.Data(header.DeviceId, header.Stream, (byte)(header.Function + 1), false, header.SystemBytes), body);
    }

    private static SecsItem CreateRfidStatusList()
    {
        // This status list is fixed and is not read from runtime state.
        return SecsItem.List(
            SecsItem.Ascii("NE"),
            SecsItem.Ascii("0"),
            SecsItem.Ascii("IDLE"),
            SecsItem.Ascii("IDLE"));
    }

    private static string ParseRfidTargetId(SecsItem? requestBody)
    {
        if (requestBody is null)
        {
            return "00";
        }

        string targetId = FormatSecsValue(requestBody).Trim();
        // A null or blank target id becomes "00".
        return string.IsNullOrWhiteSpace(targetId) ? "00" : targetId;
    }

    private static (string TargetId, string MaterialId) ParseS18F11Request(SecsItem? requestBody)
    {
        // The body must be exactly L[2] {TargetID, DATA}. Any other shape throws, and so does an
        // empty DATA, while an empty TargetID becomes "00".
        if (requestBody is null || !requestBody.IsList || requestBody.Items.Count != 2)
        {
            throw new InvalidDataException("S18F11 Body 必须是 L[2] { TargetID, DATA }。");
        }

        string targetId = FormatSecsValue(requestBody.Items[0]).Trim();
        string materialId = FormatSecsValue(requestBody.Items[1]).Trim();
        if (string.IsNullOrWhiteSpace(materialId))
        {
            throw new InvalidDataException("S18F11 DATA 不能为空。");
        }

        return (string.IsNullOrWhiteSpace(targetId) ? "00" : targetId, materialId);
    }

    private static string FormatSecsValue(SecsItem item)
    {
        // ASCII items are decoded as text. Other non-empty primitives become hyphen-separated hex
        // pairs, for example U2 0x0102 gives "01-02". Lists are formatted item by item and joined
        // with ", ". An empty non-list gives an empty string.
        if (item.DataType == SecsDataType.Ascii)
        {
            return Encoding.ASCII.GetString(item.Data.Span);
        }

        if (item.Data.Length > 0)
        {
            return BitConverter.ToString(item.Data.ToArray());
        }

        return item.IsList ? string.Join(", ", item.Items.Select(FormatSecsValue)) : string.Empty;
    }
}
