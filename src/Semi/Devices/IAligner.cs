/*
 * Aligner contract adding wafer presence, wafer-size setup, grip, release and rotation to a target
 * angle in degrees to the common device operations.
 */
using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Devices;

public interface IAligner : ISemiDevice
{
    bool HasWafer { get; }
    Task<bool> SetWaferSizeAsync(WaferSize size, CancellationToken ct = default);
    Task<bool> AlignAsync(double targetAngleDeg, CancellationToken ct = default);
    Task<bool> ReleaseAsync(CancellationToken ct = default);
    Task<bool> GripAsync(CancellationToken ct = default);
}
