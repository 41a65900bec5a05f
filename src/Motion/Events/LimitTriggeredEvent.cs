/*
 * Records which axis hit a limit, whether it was the positive or the negative one, and the axis
 * position in millimetres; all three are fixed at construction.
 */
using BRAVANIA.Core.Events;

namespace BRAVANIA.Motion.Events
{
    /// <summary>
    /// 限位触发事件。
    /// </summary>
    public sealed class LimitTriggeredEvent : BRAVANIAEventBase
    {
        public int AxisIndex { get; }

        public bool IsPositiveLimit { get; }

        public double PositionMm { get; }

        public LimitTriggeredEvent(int axisIndex, bool isPositiveLimit, double positionMm)
        {
            AxisIndex = axisIndex;
            IsPositiveLimit = isPositiveLimit;
            PositionMm = positionMm;
        }
    }
}
