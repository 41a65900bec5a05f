/*
 * Carries an emergency-stop notice with an optional free-text reason, which stays null when the
 * constructor gets none.
 */
using BRAVANIA.Core.Events;

namespace BRAVANIA.Motion.Events
{
    /// <summary>
    /// 急停事件。
    /// </summary>
    public sealed class EmergencyStopEvent : BRAVANIAEventBase
    {
        public string? Reason { get; }

        public EmergencyStopEvent(string? reason = null)
        {
            Reason = reason;
        }
    }
}
