// Stand-in for a motion card axis (IMotionAxis): no hardware; a move sets the position it was asked for.
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Simulation;

/// <summary>Simulated axis: an absolute move ends at once at its target and keeps the speeds it was given.</summary>
public sealed class SimulatedMotionAxis(string displayName, int cardId = 0, int localIndex = 0) : IMotionAxis
{
    public ResourceRef Resource { get; } = new(ResourceKind.Axis, Guid.NewGuid());

    public string DisplayName { get; } = displayName;

    public int CardId { get; } = cardId;

    public int LocalIndex { get; } = localIndex;

    public AxisParam Parameters { get; } = new();

    public MotionStatus Status => (IsEnabled ? MotionStatus.Enabled : MotionStatus.None) | MotionStatus.InPosition;

    public double PositionMm { get; private set; }

    /// <summary>Velocity, acceleration and deceleration of the last move.</summary>
    public (double? Velocity, double? Acceleration, double? Deceleration) LastMoveSpeeds { get; private set; }

    public bool IsIdle => true;

    public bool IsHomed => false;

    public bool IsEnabled { get; set; } = true;

    public Task<bool> MoveAbsAsync(double positionMm, double? velocityMmPerSec = null,
        double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        PositionMm = positionMm;
        LastMoveSpeeds = (velocityMmPerSec, accelerationMmPerSec2, decelerationMmPerSec2);
        return Task.FromResult(true);
    }

    public Task StopAsync(CancellationToken ct = default) => Task.CompletedTask;

    public void Refresh() => throw new NotSupportedException();

    public Task<bool> MoveRelAsync(double distanceMm, double? velocityMmPerSec = null,
        double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> JogAsync(double velocityMmPerSec, double? accelerationMmPerSec2 = null,
        double? decelerationMmPerSec2 = null, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> StartHomeAsync(MotionAxisHomeOptions? options = null, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> HomeAsync(MotionAxisHomeOptions? options = null, CancellationToken ct = default) => throw new NotSupportedException();

    public Task ImmediateStopAsync(CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> EnableAsync(CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> DisableAsync(CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> ClearErrorAsync(CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> SetPositionAsync(double positionMm, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> SetControlModeAsync(MotionControlMode mode, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> StartTorqueControlAsync(int torqueRaw, CancellationToken ct = default) => throw new NotSupportedException();

    public Task<bool> ChangeTorqueAsync(int torqueRaw, CancellationToken ct = default) => throw new NotSupportedException();

    public int? GetTorque() => throw new NotSupportedException();

    public MotionControlMode? GetControlMode() => throw new NotSupportedException();

    public void SetSpeedOverride(int percent) => throw new NotSupportedException();
}
