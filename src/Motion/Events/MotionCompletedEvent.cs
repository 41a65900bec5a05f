/*
 * Reports that an axis finished a move, keeping the target and actual positions in millimetres
 * side by side so a handler can compare them, plus the move's duration; every value is set once in
 * the constructor.
 */
using System;
using BRAVANIA.Core.Events;

namespace BRAVANIA.Motion.Events
{
    /// <summary>
    /// 运动到位事件。
    /// </summary>
    public sealed class MotionCompletedEvent : BRAVANIAEventBase
    {
        public int AxisIndex { get; }

        public double TargetPositionMm { get; }

        public double ActualPositionMm { get; }

        public TimeSpan Duration { get; }

        public MotionCompletedEvent(
            int axisIndex,
            double targetPositionMm,
            double actualPositionMm,
            TimeSpan duration)
        {
            AxisIndex = axisIndex;
            TargetPositionMm = targetPositionMm;
            ActualPositionMm = actualPositionMm;
            Duration = duration;
        }
    }
}
