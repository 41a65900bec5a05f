/*
 * Severity tag carried by each SecsGemDiagnosticEvent a session raises.
 */
namespace BRAVANIA.SecsGem.Hsms;

public enum SecsGemDiagnosticLevel
{
    Info = 0,
    Success = 1,
    Warning = 2,
}
