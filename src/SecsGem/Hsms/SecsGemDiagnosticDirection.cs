namespace BRAVANIA.SecsGem.Hsms;

/// <summary>
/// Inbound and Outbound mark messages received from and sent to the host.
/// </summary>
public enum SecsGemDiagnosticDirection
{
    None = 0,
    Info = 1,
    Internal = 2,
    Inbound = 3,
    Outbound = 4,
}
