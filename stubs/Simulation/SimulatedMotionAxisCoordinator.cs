// Stand-in for a motion card's interpolation (IMotionAxisCoordinator): a line move moves each axis to its target.
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Simulation;

/// <summary>Simulated coordinator: a line move hands each axis its target at the line's speeds.</summary>
public sealed class SimulatedMotionAxisCoordinator : IMotionAxisCoordinator
{
    public int GlobalSpeedOverride => 100;

    public async Task<bool> LineMoveAsync(IReadOnlyList<IMotionAxis> axes, IReadOnlyList<double> positions,
        double velocityMmPerSec, double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default)
    {
        if (axes.Count != positions.Count)
        {
            throw new ArgumentException("positions.Length 必须等于 axes.Length", nameof(positions));
        }

        for (var i = 0; i < axes.Count; i++)
        {
            if (!await axes[i].MoveAbsAsync(positions[i], velocityMmPerSec, accelerationMmPerSec2, decelerationMmPerSec2, waitForCompletion, ct))
            {
                return false;
            }
        }

        return true;
    }

    public Task<bool> ArcMoveAsync(IMotionAxis axisX, IMotionAxis axisY, double endX, double endY, double centerX, double centerY,
        bool clockwise, double velocityMmPerSec, double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> MultiAxisMoveAsync(IReadOnlyList<IMotionAxis> axes, IReadOnlyList<double> positionsOrDistances,
        MultiAxisMoveMode mode, double velocityMmPerSec, double? accelerationMmPerSec2 = null,
        double? decelerationMmPerSec2 = null, bool waitForCompletion = true, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> MoveToPointAsync(IReadOnlyList<IMotionAxis> axes, IReadOnlyList<double> positions,
        double velocityMmPerSec, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> EnableAllAsync(CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> DisableAllAsync(CancellationToken ct = default) => throw new NotSupportedException();

    public Task EmergencyStopAsync() => throw new NotSupportedException();

    public void SetGlobalSpeedOverride(int percent) => throw new NotSupportedException();
}
