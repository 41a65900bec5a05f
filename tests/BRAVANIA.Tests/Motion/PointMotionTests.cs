/*
 * Checks PointMotionExecutor against simulated axes, and the simulated motion card. A taught point
 * lists per-axis targets with an execution order and a coordinate index. The executor resolves
 * each axis reference through the hardware provider, groups axes by order, runs the groups in
 * ascending order and logs one line per group. Failures come back as false with a warning in the
 * log. The card test checks that RefreshAxes copies the card's readings into the axis states.
 */
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Services;
using BRAVANIA.Simulation;

namespace BRAVANIA.Tests.Motion;

public class PointMotionTests
{
    private readonly SimulatedMotionAxis _x = new("X", localIndex: 0);
    private readonly SimulatedMotionAxis _y = new("Y", localIndex: 1);
    private readonly SimulatedMotionAxis _z = new("Z", localIndex: 2);
    private readonly SimulatedMotionAxisCoordinator _coordinator = new();
    private readonly TestLog _log = new();

    /// <summary>
    /// Each access builds a new provider, but over the same three axis objects, so positions carry
    /// over between calls within one test.
    /// </summary>
    private SimulatedHardwareHandleProvider Hardware => new(_x, _y, _z);

    private static PointAxisExecutionData Entry(SimulatedMotionAxis axis, double target, int order, int index, double speed = 100) => new()
    {
        AxisName = axis.DisplayName, AxisRef = axis.Resource, Enabled = true, Target = target,
        Speed = speed, Acceleration = 500, Deceleration = 500, ExecutionOrder = order, CoordinateIndex = index,
    };

    /// <summary>
    /// Z runs after X and Y, with order 1 against 0. X and Y share order 0 but have different
    /// coordinate indexes, and Y is the slower axis at 50.
    /// </summary>
    private PointData Point(string mode = "Linkage") => new()
    {
        Name = "P1", MotionMode = mode,
        AxisExecutions = [Entry(_z, 5, 1, 0), Entry(_x, 10, 0, 0), Entry(_y, 20, 0, 1, speed: 50)],
    };

    /// <summary>
    /// Keeps each group log line from "Order=" onward, so the assertions do not depend on the text
    /// before it.
    /// </summary>
    private string[] Groups() => _log.Lines.Where(l => l.Contains("执行组")).Select(l => l[(l.IndexOf("Order=", StringComparison.Ordinal))..]).ToArray();

    [Fact]
    public async Task TaughtPointMovesItsAxesAndUnresolvedAxisFails()
    {
        Assert.True(await PointMotionExecutor.ExecuteAsync(Hardware, _coordinator, Point(), _log));
        Assert.Equal([10, 20, 5], new[] { _x.PositionMm, _y.PositionMm, _z.PositionMm });

        var unknown = new PointData { Name = "P2", AxisExecutions = [new() { AxisName = "X", AxisRef = new ResourceRef(ResourceKind.Axis, Guid.NewGuid()), Enabled = true, Speed = 1, Acceleration = 1, Deceleration = 1 }] };
        Assert.False(await PointMotionExecutor.ExecuteAsync(Hardware, _coordinator, unknown, _log));
        Assert.Contains("WARN 点位运动失败: 轴未绑定硬件对象: X", _log.Lines);
    }

    [Fact]
    public async Task GroupsRunInOrderAndLineMovesAtTheSlowestSpeed()
    {
        // In line mode, X and Y share group 0 and both move at the group's slowest speed, 50. Z,
        // alone in the next group, keeps 100.
        Assert.True(await PointMotionExecutor.ExecuteAsync(Hardware, _coordinator, Point("line"), _log));

        Assert.Equal(["Order=0, Group=0, Axes=[X,Y]", "Order=1, Group=0, Axes=[Z]"], Groups());
        Assert.Equal((50d, 500d, 500d), (_x.LastMoveSpeeds.Velocity, _x.LastMoveSpeeds.Acceleration, _x.LastMoveSpeeds.Deceleration));
        Assert.Equal(50d, _y.LastMoveSpeeds.Velocity);
        Assert.Equal(100d, _z.LastMoveSpeeds.Velocity);
        Assert.Equal([10, 20, 5], new[] { _x.PositionMm, _y.PositionMm, _z.PositionMm });

        // The same axis appears twice and is rejected as a duplicate. X stays at 10 from the
        // earlier move, so the check runs before any motion.
        var twice = new PointData { Name = "P3", AxisExecutions = [Entry(_x, 1, 0, 0), Entry(_x, 2, 1, 0)] };
        Assert.False(await PointMotionExecutor.ExecuteAsync(Hardware, _coordinator, twice, _log));
        Assert.Contains(_log.Lines, l => l.StartsWith("WARN 点位运动失败: 点位轴重复: "));
        Assert.Equal(10, _x.PositionMm);
    }

    [Fact]
    public void RefreshCopiesCardReadingsIntoAxisStates()
    {
        using IMotionCard card = new SimulatedMotionCard(2);
        card.Initialize();
        // Only axis 0 gets its servo on. Axis 1 is jogged without servo and still reports that it
        // is moving in the simulation.
        card.SetServo(0, 1);
        card.AbsMove(0, 12.5, 0, 100, 500, 500);
        card.JogMove(1, 0, 30, 500, 500);

        // Copies the card's readings into the Axes states checked below.
        card.RefreshAxes();

        var (a0, a1) = ((AxisState)card.Axes[0], (AxisState)card.Axes[1]);
        Assert.Equal((12.5, 0d, true, false), (a0.PositionMm, a0.SpeedMmPerSec, a0.IsServoOn, a0.IsMoving));
        Assert.Equal(MotionStatus.Enabled | MotionStatus.InPosition, a0.Status);
        Assert.Equal((30d, false, true, MotionStatus.Moving), (a1.SpeedMmPerSec, a1.IsServoOn, a1.IsMoving, a1.Status));
        // An error code the mapper does not know comes back as Unknown, with the raw code shown.
        Assert.Equal("Unknown (raw=-3)", DefaultMotionErrorMapper.Shared.ToResult(-3).ToString());
    }
}
