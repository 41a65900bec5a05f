using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

/// <summary>
/// Implemented by handlers that need callbacks from the session.
/// </summary>
public interface ISecsGemSessionCallbackTarget
{
    /// <summary>
    /// Lets a handler change the control mode, with a reason text, raise diagnostics and, when
    /// given, start traces without holding the session itself.
    /// </summary>
    void AttachSessionCallbacks(
        Action<GemControlMode, string> setControlMode,
        Action<SecsGemDiagnosticLevel, SecsGemDiagnosticDirection, string, string> raiseDiagnostic,
        Action<SecsGemTraceRequest>? startTrace = null);
}
