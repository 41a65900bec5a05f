/*
 * Describes one axis going from one MotionStatus to another, keeping both values so a handler can
 * react to the exact transition; the constructor stores them as given without comparing them.
 */
using BRAVANIA.Core.Events;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Events
{
    /// <summary>
    /// 运动状态变化事件。
    /// </summary>
    public sealed class MotionStatusChangedEvent : BRAVANIAEventBase
    {
        public int AxisIndex { get; }

        public MotionStatus OldStatus { get; }

        public MotionStatus NewStatus { get; }

        public MotionStatusChangedEvent(
            int axisIndex,
            MotionStatus oldStatus,
            MotionStatus newStatus)
        {
            AxisIndex = axisIndex;
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }
    }
}
