/*
 * Stores the per-slot states of a carrier in a private array, addressed by 1-based slot number. A
 * map is built from a list of states, as an all-Unknown map of a given size, or from a robot
 * mapping result translated code by code. Each of these routes passes through the constructor,
 * which rejects null or empty input.
 */
namespace BRAVANIA.Semi.Models;

public sealed class SlotMap
{
    private readonly SlotState[] _states;

    public SlotMap(IReadOnlyList<SlotState> states)
    {
        ArgumentNullException.ThrowIfNull(states);
        if (states.Count == 0)
        {
            throw new ArgumentException("SlotMap 至少包含 1 个槽位。", nameof(states));
        }

        // ToArray takes a new array, so later changes to the caller's list do not alter this map.
        _states = states.ToArray();
    }

    public int SlotCount => _states.Length;

    public IReadOnlyList<SlotState> States => _states;

    /// <summary>
    /// Cross- and double-slotted slots count as occupied, so the states Empty, Present,
    /// DoubleSlotted give 2.
    /// </summary>
    public int OccupiedCount => _states.Count(s => s is SlotState.Present or SlotState.CrossSlotted or SlotState.DoubleSlotted);

    public bool HasAbnormal => _states.Any(s => s is SlotState.CrossSlotted or SlotState.DoubleSlotted);

    public SlotState GetState(int slotNumber)
    {
        if (slotNumber < 1 || slotNumber > _states.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(slotNumber), slotNumber, $"槽位号必须在 1..{_states.Length} 范围内。");
        }

        // Slot numbers are 1-based, so slot 1 reads index 0 and slot N reads index N-1.
        return _states[slotNumber - 1];
    }

    public static SlotMap CreateUnknown(int slotCount)
    {
        if (slotCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(slotCount), slotCount, "槽位数必须大于 0。");
        }

        var states = new SlotState[slotCount];
        Array.Fill(states, SlotState.Unknown);
        return new SlotMap(states);
    }

    /// <summary>
    /// 将机械手 Map Wafer 原始结果（-1 交叉、0 无晶、1 有晶、2 双片）转换为不含 Mechanical 状态的业务 SlotMap。
    /// </summary>
    public static SlotMap FromRobotMapResult(IReadOnlyList<int> rawResult)
    {
        ArgumentNullException.ThrowIfNull(rawResult);
        var states = new SlotState[rawResult.Count];
        for (var i = 0; i < rawResult.Count; i++)
        {
            // Any raw code other than -1, 0, 1 or 2 becomes Unknown rather than throwing. An empty
            // raw result passes this loop, but the constructor then rejects it.
            states[i] = rawResult[i] switch
            {
                0 => SlotState.Empty,
                1 => SlotState.Present,
                2 => SlotState.DoubleSlotted,
                -1 => SlotState.CrossSlotted,
                _ => SlotState.Unknown
            };
        }

        return new SlotMap(states);
    }

    /// <summary>返回 GEM 风格的槽位字符串表达，便于门户 UI 与日志快速阅读，如 "0111110111111110000000".</summary>
    public string ToDigitString() => string.Concat(_states.Select(s => ((int)s).ToString()));

    public override string ToString() => ToDigitString();
}
