using System.Collections.Generic;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// Declares the monitoring contexts produced by a safety rule for display by safety UI surfaces.
/// </summary>
public interface ISafetyMonitorRule
{
    /// <summary>
    /// Each returned context should be one the rule can also evaluate, so the monitor can show the
    /// same checks.
    /// </summary>
    IReadOnlyList<SafetyContext> GetMonitoringContexts();
}
