namespace BRAVANIA.SecsGem.Hsms;

/// <summary>
/// One diagnostic raised by a session, stamped with the local time it was raised.
/// </summary>
public sealed record SecsGemDiagnosticEvent(
    DateTime Time,
    SecsGemDiagnosticLevel Level,
    SecsGemDiagnosticDirection Direction,
    string Message,
    string Detail);
