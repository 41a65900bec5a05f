using System.Text.Json.Serialization;

namespace BRAVANIA.SecsGem.Gem.Definitions;

public enum SecsGemConnectionPurpose
{
    Eap,
    Rfid,
    Mes,
    Custom
}

/// <summary>
/// Settings for one HSMS connection; each entry needs a distinct ConnectionId so it can be found by
/// id.
/// </summary>
public class SecsGemConnectionOptions
{
    public bool Enable { get; set; } = true;

    public string ConnectionId { get; set; } = "default";
    public string DisplayName { get; set; } = "Default";
    public SecsGemConnectionPurpose Purpose { get; set; } = SecsGemConnectionPurpose.Custom;

    public int Port { get; set; } = 5000;
    public string Host { get; set; } = "127.0.0.1";

    public ushort DeviceId { get; set; } = 0;

    /// <summary>
    /// Numeric codes kept as stored; their meanings are set where they are read.
    /// </summary>
    public int ConnectionMode { get; set; } = 1;
    public int CommunicationType { get; set; } = 0;
    /// <summary>
    /// T3 to T8 are HSMS timers; these defaults read as seconds.
    /// </summary>
    public int T3 { get; set; } = 45;
    public int T5 { get; set; } = 10;
    public int T6 { get; set; } = 5;
    public int T7 { get; set; } = 10;
    public int T8 { get; set; } = 5;
    /// <summary>
    /// Both intervals are in milliseconds.
    /// </summary>
    public int AutoReconnectIntervalMs { get; set; } = 5000;
    public int AutoRetryIntervalMs { get; set; } = 30000;

    /// <summary>SECS-II encoding mode for new SecsGemConnector instances (StandardPreservesUnknownLengthPayload or StrictStandard).</summary>
    public string EncodeMode { get; set; } = "StandardPreservesUnknownLengthPayload";

    /// <summary>S5F1 (Alarm Report Send) reset/disable behavior. Default is LogOnly (Assumption A1).</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public S5F1ResetPolicy S5F1ResetPolicy { get; set; } = S5F1ResetPolicy.LogOnly;

    /// <summary>S2F32 RFID tag read protocol. Default StandardS14. Daoda units must set DaodaS18.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public RfidProtocolKind RfidProtocol { get; set; } = RfidProtocolKind.StandardS14;
}
