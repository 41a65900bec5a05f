namespace BRAVANIA.SecsGem.Gem.Definitions;

using BRAVANIA.SecsGem.Gem.Models;

public enum SecsGemConnectionPurpose
{
    Eap,
    Rfid,
    Mes,
    Custom
}

public sealed record SecsGemConnectionOptions
{
    /// <summary>
    /// This defaults to the same string as SecsGemConnectionIds.Primary, because Primary is defined
    /// as Eap.
    /// </summary>
    public string ConnectionId { get; init; } = SecsGemConnectionIds.Eap;

    public bool Enabled { get; init; } = true;

    public SecsGemConnectionPurpose Purpose { get; init; } = SecsGemConnectionPurpose.Eap;

    public RfidProtocolKind RfidProtocol { get; init; } = RfidProtocolKind.StandardS14;

    public bool IsActive { get; init; } = true;

    public string Host { get; init; } = "127.0.0.1";

    public int Port { get; init; } = 5000;

    public ushort DeviceId { get; init; }

    public GemControlMode InitialControlMode { get; init; } = GemControlMode.OnlineLocal;

    public TimeSpan ConnectTimeout { get; init; } = TimeSpan.FromSeconds(5);

    public TimeSpan T3 { get; init; } = TimeSpan.FromSeconds(45);

    public TimeSpan T5 { get; init; } = TimeSpan.FromSeconds(10);

    public TimeSpan T6 { get; init; } = TimeSpan.FromSeconds(5);

    public TimeSpan T7 { get; init; } = TimeSpan.FromSeconds(10);

    public TimeSpan T8 { get; init; } = TimeSpan.FromSeconds(5);

    public TimeSpan EstablishCommunicationsTimeout { get; init; } = TimeSpan.FromSeconds(10);

    public bool AutoReconnect { get; init; } = true;

    public TimeSpan LinktestInterval { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// The default is 4 * 1024 * 1024 = 4,194,304 bytes, which is 4 MiB.
    /// </summary>
    public int MaxFrameLength { get; init; } = 4 * 1024 * 1024;

    public bool AutoEnable { get; init; } = true;

    public bool AutoAddId { get; init; } = true;
}
