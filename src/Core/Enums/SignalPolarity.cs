namespace BRAVANIA.Core.Enums;

/// <summary>
/// 信号极性。
/// </summary>
public enum SignalPolarity
{
    /// <summary>
    /// Zero is ActiveHigh, so an unset polarity defaults to active-high.
    /// </summary>
    ActiveHigh = 0,
    ActiveLow = 1
}
