/*
 * Moves the enabled axes of a point to their targets. ExecuteAsync resolves each enabled axis
 * through the hardware provider and checks binding, IsEnabled, positive motion parameters and
 * unique resources. It then runs the axes in groups keyed by ExecutionOrder and ExecutionGroup,
 * one group after another. In LINE mode, a group of more than one axis goes to the coordinator as
 * a single line move; every other group starts each axis on its own and polls until all are idle.
 * A failure or exception stops the axes involved and returns false, while cancellation stops them
 * and is rethrown.
 */
using System.Linq;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Motion.Services;

public static class PointMotionExecutor
{
    private const int AxisIdlePollIntervalMs = 20;

    public static Task<bool> ExecuteAsync(
        IHardwareHandleProvider hardware,
        IMotionAxisCoordinator axisCoordinator,
        PointData point,
        ILogService logger,
        CancellationToken ct)
    {
        // This overload takes the logger positionally and always waits for completion.
        return ExecuteAsync(hardware, axisCoordinator, point, logger, true, ct);
    }

    public static async Task<bool> ExecuteAsync(
        IHardwareHandleProvider hardware,
        IMotionAxisCoordinator axisCoordinator,
        PointData point,
        ILogService? logger = null,
        bool waitForCompletion = true,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(hardware);
        ArgumentNullException.ThrowIfNull(axisCoordinator);

        // Disabled entries are dropped before GetAxis is called. An empty AxisRef or a null axis
        // is not caught here but by ValidateAxes.
        var axes = point.AxisExecutions
            .Where(static item => item.Enabled)
            .Select(item => new ResolvedPointAxis(item, hardware.GetAxis(item.AxisRef)))
            .ToList();

        // If no entries remain, including when every entry is disabled, the call logs a warning
        // and returns false instead of throwing.
        if (axes.Count == 0)
        {
            logger?.Warn($"点位运动失败: {point.Name} 未配置执行轴");
            return false;
        }

        var validationError = ValidateAxes(point, axes);
        if (validationError is not null)
        {
            logger?.Warn($"点位运动失败: {validationError}");
            return false;
        }

        logger?.Info($"[PointMotion] 开始点位: {point.ModuleId}.{point.Name}, 模式={point.MotionMode}, 轴数={axes.Count}");

        // Only execution is guarded, because the validation failures above return before any axis
        // has been commanded.
        try
        {
            return await ExecuteAxisGroupsAsync(axisCoordinator, point.MotionMode, axes, logger, waitForCompletion, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // The stop is given CancellationToken.None rather than the cancelled token. The
            // cancellation is then rethrown, so the caller sees it instead of false.
            await StopAxesSafeAsync(axes.Select(static item => item.Axis), logger, CancellationToken.None).ConfigureAwait(false);
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception is logged, every resolved axis is stopped, and the result is
            // false.
            logger?.Error($"[PointMotion] 点位执行异常: {ex.Message}", ex);
            await StopAxesSafeAsync(axes.Select(static item => item.Axis), logger, CancellationToken.None).ConfigureAwait(false);
            return false;
        }
    }

    private static async Task<bool> ExecuteAxisGroupsAsync(
        IMotionAxisCoordinator axisCoordinator,
        string motionMode,
        IReadOnlyList<ResolvedPointAxis> axes,
        ILogService? logger,
        bool waitForCompletion,
        CancellationToken ct)
    {
        // Groups run in ascending ExecutionOrder, then ExecutionGroup. GroupBy keeps this sorted
        // order, and within a group CoordinateIndex fixes the order of axes and targets handed to
        // a line move. For example, keys (1,A), (1,B) and (2,A) run as three sequential groups.
        var groups = axes
            .OrderBy(static item => item.Data.ExecutionOrder)
            .ThenBy(static item => item.Data.ExecutionGroup)
            .ThenBy(static item => item.Data.CoordinateIndex)
            .GroupBy(static item => new { item.Data.ExecutionOrder, item.Data.ExecutionGroup });

        foreach (var group in groups)
        {
            var groupAxes = group.ToList();
            logger?.Debug($"[PointMotion] 执行组: Order={group.Key.ExecutionOrder}, Group={group.Key.ExecutionGroup}, Axes=[{string.Join(",", groupAxes.Select(static item => item.Axis.DisplayName))}]");

            bool completed;
            // In LINE mode, a single-axis group goes through the per-axis path.
            if (IsLineMode(motionMode) && groupAxes.Count > 1)
            {
                completed = await MoveLineGroupAsync(axisCoordinator, groupAxes, waitForCompletion, ct).ConfigureAwait(false);
            }
            else
            {
                completed = await MovePtpGroupAsync(groupAxes, waitForCompletion, ct).ConfigureAwait(false);
            }

            // A group that fails to start or finish stops only its own axes and skips all later
            // groups. Axes of earlier, completed groups are left alone.
            if (!completed)
            {
                await StopAxesSafeAsync(groupAxes.Select(static item => item.Axis), logger, CancellationToken.None).ConfigureAwait(false);
                return false;
            }
        }

        return true;
    }

    private static async Task<bool> MovePtpGroupAsync(
        IReadOnlyList<ResolvedPointAxis> axes,
        bool waitForCompletion,
        CancellationToken ct)
    {
        foreach (var axis in axes)
        {
            // Axes are commanded one at a time. If one fails to start, the method returns false at
            // once, and axes already started keep moving until the caller stops the group.
            var started = await axis.Axis.MoveAbsAsync(
                axis.Data.Target,
                axis.Data.Speed,
                axis.Data.Acceleration,
                axis.Data.Deceleration,
                false,
                ct).ConfigureAwait(false);

            if (!started)
            {
                return false;
            }
        }

        // Without waiting, true only means every axis accepted its command.
        if (!waitForCompletion)
        {
            return true;
        }

        // Polls every 20 ms until every axis in the group reports idle. A cancellation thrown here
        // reaches ExecuteAsync, which stops the axes and rethrows.
        while (axes.Any(axis => !axis.Axis.IsIdle))
        {
            ct.ThrowIfCancellationRequested();
            await Task.Delay(AxisIdlePollIntervalMs, ct).ConfigureAwait(false);
        }

        return true;
    }

    private static Task<bool> MoveLineGroupAsync(
        IMotionAxisCoordinator axisCoordinator,
        IReadOnlyList<ResolvedPointAxis> axes,
        bool waitForCompletion,
        CancellationToken ct)
    {
        // The line move uses the smallest speed, acceleration and deceleration among the group's
        // axes. For example, speeds 100 and 50 give a line speed of 50.
        var speed = axes.Min(item => item.Data.Speed);
        var acceleration = axes.Min(item => item.Data.Acceleration);
        var deceleration = axes.Min(item => item.Data.Deceleration);

        // The axis array and target array are parallel, in CoordinateIndex order.
        return axisCoordinator.LineMoveAsync(
            axes.Select(item => item.Axis).ToArray(),
            axes.Select(item => item.Data.Target).ToArray(),
            speed,
            acceleration,
            deceleration,
            waitForCompletion,
            ct);
    }

    /// <summary>
    /// Returns the first problem found as a message, or null when everything passes. Each axis is
    /// checked in turn, then duplicates are checked across all axes of the point.
    /// </summary>
    private static string? ValidateAxes(PointData point, IReadOnlyList<ResolvedPointAxis> axes)
    {
        foreach (var axis in axes)
        {
            // The binding check comes first, so the later checks can read Axis without a null
            // test.
            if (axis.Data.AxisRef.IsEmpty || axis.Axis is null)
            {
                return $"轴未绑定硬件对象: {axis.Data.AxisName}";
            }

            if (!axis.Axis.IsEnabled)
            {
                return $"轴{axis.Axis.DisplayName}未激磁";
            }

            // Every axis needs all three parameters positive, even in a line group where only the
            // minima are used.
            if (axis.Data.Speed <= 0 || axis.Data.Acceleration <= 0 || axis.Data.Deceleration <= 0)
            {
                return $"轴{axis.Axis.DisplayName}运动参数必须大于0";
            }
        }

        // Two entries that resolve to the same hardware Resource are rejected, even when they
        // belong to different groups.
        var duplicateResources = axes
            .GroupBy(static item => item.Axis.Resource)
            .Where(static item => item.Count() > 1)
            .Select(static item => item.Key.ToString())
            .ToArray();

        if (duplicateResources.Length > 0)
        {
            return $"点位轴重复: {string.Join(",", duplicateResources)}";
        }

        return null;
    }

    private static bool IsLineMode(string? motionMode)
    {
        // Matching is case-insensitive; null or any other string selects the per-axis path.
        return string.Equals(motionMode, "LINE", StringComparison.OrdinalIgnoreCase);
    }

    private static async Task StopAxesSafeAsync(
        IEnumerable<IMotionAxis> axes,
        ILogService? logger,
        CancellationToken ct)
    {
        // Each resource is stopped once. A stop that throws is logged and the remaining axes are
        // still stopped, so stop errors never propagate.
        foreach (var axis in axes.DistinctBy(static item => item.Resource))
        {
            try
            {
                await axis.StopAsync(ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger?.Warn($"[PointMotion] 停止轴{axis.DisplayName}失败: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Pairs an enabled execution entry of the point with the axis the hardware provider returned
    /// for it.
    /// </summary>
    private sealed class ResolvedPointAxis
    {
        public ResolvedPointAxis(PointAxisExecutionData data, IMotionAxis axis)
        {
            Data = data;
            Axis = axis;
        }

        public PointAxisExecutionData Data { get; }

        public IMotionAxis Axis { get; }
    }
}
