using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// Computes the parent rollup of N child <see cref="EquipmentState"/> values:
/// the parent reports the worst-of-children by the priority order
/// OFFLINE &lt; IDLE &lt; RUNNING &lt; RESETTING &lt; INITIALIZING &lt; PAUSED &lt; ABORTED.
/// </summary>
public static class WorstOfChildrenAggregator
{
    private static readonly Dictionary<EquipmentState, int> _priority = new()
    {
        [EquipmentState.Offline] = 0,
        [EquipmentState.Idle] = 1,
        [EquipmentState.Running] = 2,
        [EquipmentState.Resetting] = 3,
        [EquipmentState.Initializing] = 4,
        [EquipmentState.Paused] = 5,
        [EquipmentState.Aborted] = 6,
    };

    /// <summary>Returns the worst-of-children rollup. Empty input → <see cref="EquipmentState.Offline"/>.</summary>
    public static EquipmentState Aggregate(IEnumerable<EquipmentState> children)
    {
        ArgumentNullException.ThrowIfNull(children);

        EquipmentState worst = EquipmentState.Offline;
        // Starting below Offline's rank 0 makes the first child always win, so only empty input
        // returns the Offline default.
        int worstRank = -1;

        foreach (EquipmentState s in children)
        {
            // A state missing from the table throws KeyNotFoundException rather than being
            // skipped.
            int rank = _priority[s];
            // For example, {Idle, Paused, Running} ends as Paused (rank 5).
            if (rank > worstRank)
            {
                worst = s;
                worstRank = rank;
            }
        }

        return worst;
    }
}
