using BRAVANIA.Core.Models;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// Immutable module-local hardware metadata captured before the motion runtime is created.
    /// The collections may be owned by a cached CardConfig rather than the temporary driver instance.
    /// </summary>
    public sealed class ModuleHardwareSnapshot
    {
        /// <summary>
        /// Defaults are empty, never null, so callers can enumerate without checks.
        /// </summary>
        public IReadOnlyList<AxisConfig> Axes { get; init; } = Array.Empty<AxisConfig>();

        public IReadOnlyList<IoItem> Inputs { get; init; } = Array.Empty<IoItem>();

        public IReadOnlyList<IoItem> Outputs { get; init; } = Array.Empty<IoItem>();
    }
}
