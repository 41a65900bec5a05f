/*
 * Translates an equipment L1 state into an E116 performance state using two fixed lookup tables,
 * one for ordinary states and one for abort reasons. Map sends Aborted to MapAborted, which falls
 * back to UnscheduledDowntime, and looks up every other state in BaseMappings, throwing when the
 * state is absent. EnsureComplete runs Map over every EquipmentState value through TryProbe. A
 * startup call therefore reports every enum value added without a table entry at once.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Equipment.StateMachines;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Semi.StateMachines;

/// <summary>
/// 设备 (BRAVANIA.Equipment) L1 状态 -> E116 绩效状态映射。
/// </summary>
public static class EquipmentPerformanceMapping
{
    /// <summary>
    /// Aborted is deliberately absent here, because Map diverts it before this table is read.
    /// </summary>
    private static readonly IReadOnlyDictionary<EquipmentState, EquipmentPerformanceState> BaseMappings =
        new Dictionary<EquipmentState, EquipmentPerformanceState>
        {
            [EquipmentState.Idle] = EquipmentPerformanceState.Standby,
            [EquipmentState.Running] = EquipmentPerformanceState.Productive,
            [EquipmentState.Paused] = EquipmentPerformanceState.Standby,
            [EquipmentState.Initializing] = EquipmentPerformanceState.Engineering,
            [EquipmentState.Resetting] = EquipmentPerformanceState.Engineering,
            [EquipmentState.Offline] = EquipmentPerformanceState.ScheduledDowntime
        };

    /// <summary>
    /// Only OperatorAbort counts as Engineering. The other listed reasons, and any unlisted one,
    /// count as unscheduled downtime.
    /// </summary>
    private static readonly IReadOnlyDictionary<AbortReason, EquipmentPerformanceState> AbortMappings =
        new Dictionary<AbortReason, EquipmentPerformanceState>
        {
            [AbortReason.Fault] = EquipmentPerformanceState.UnscheduledDowntime,
            [AbortReason.SafetyViolation] = EquipmentPerformanceState.UnscheduledDowntime,
            [AbortReason.EmergencyStop] = EquipmentPerformanceState.UnscheduledDowntime,
            [AbortReason.OperatorAbort] = EquipmentPerformanceState.Engineering
        };

    /// <summary>将 L1 状态映射为绩效状态；无映射的状态抛出 ArgumentOutOfRangeException。</summary>
    public static EquipmentPerformanceState Map(EquipmentState state, AbortReason? reason = null)
    {
        // Checked first so that Aborted always resolves through the reason table and never throws.
        if (state == EquipmentState.Aborted)
        {
            return MapAborted(reason);
        }

        // A state missing from the table throws instead of falling back to a default, so the gap
        // surfaces as an error.
        return BaseMappings.TryGetValue(state, out var performance)
            ? performance
            : throw new ArgumentOutOfRangeException(nameof(state), state, "L1 状态无绩效映射，请更新 EquipmentPerformanceMapping");
    }

    /// <summary>启动期断言，遍历每个 L1 状态，若存在不完备分支立即抛错，避免带病启动。</summary>
    public static void EnsureComplete()
    {
        var missing = new List<string>();
        // Aborted is probed once per AbortReason value plus once with no reason. Every other state
        // is probed once.
        foreach (var current in Enum.GetValues<EquipmentState>())
        {
            if (current == EquipmentState.Aborted)
            {
                foreach (var reason in Enum.GetValues<AbortReason>())
                {
                    TryProbe(current, reason, missing);
                }

                TryProbe(current, null, missing);
            }
            else
            {
                TryProbe(current, null, missing);
            }
        }

        // Gaps are collected before throwing, so one exception lists every missing branch, joined
        // by "；".
        if (missing.Count > 0)
        {
            throw new InvalidOperationException($"L1→E116 绩效映射不完备，缺失分支：{string.Join("；", missing)}");
        }
    }

    private static void TryProbe(EquipmentState state, AbortReason? reason, List<string> missing)
    {
        try
        {
            Map(state, reason);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Entries read "Aborted/Fault" when a reason was probed and "Idle" when none was.
            missing.Add(reason.HasValue ? $"{state}/{reason}" : $"{state}");
        }
    }

    private static EquipmentPerformanceState MapAborted(AbortReason? reason)
    {
        if (reason.HasValue && AbortMappings.TryGetValue(reason.Value, out var mapped))
        {
            return mapped;
        }

        // Reached for a null reason or for one missing from AbortMappings.
        return EquipmentPerformanceState.UnscheduledDowntime;
    }
}
