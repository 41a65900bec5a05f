/*
 * Carries the outcome of a trapezoidal move plan: feasibility, the requested and planned
 * distances, and the peak velocity, acceleration and deceleration, with flags for whether each
 * reached its set maximum. It also holds the distance and time of the acceleration, cruise and
 * deceleration phases. A triangular plan has no cruise phase, so HasCruise is false and cruise
 * distance and time are 0. This class computes nothing; it only holds what the planner fills in,
 * and CurveData starts as an empty instance.
 */
namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 梯形规划结果。
    /// </summary>
    public sealed class MotionPlanResult
    {
        /// <summary>
        /// Defaults to false, so a result left unfilled reads as infeasible.
        /// </summary>
        public bool IsFeasible { get; set; }

        /// <summary>用户请求的总位移（mm）。</summary>
        public double RequestedDistanceMm { get; set; }

        /// <summary>实际可执行的总位移（mm）。如果三角形规划，
        /// 可能小于 RequestedDistanceMm。</summary>
        public double PlannedDistanceMm { get; set; }

        /// <summary>实际峰值速度(mm/s)：三角形规划时可能小于 MaxVelocity。</summary>
        public double PeakVelocityMmPerSec { get; set; }

        /// <summary>实际峰值加速度(mm/s²)。</summary>
        public double PeakAccelerationMmPerSec2 { get; set; }

        /// <summary>实际峰值减速度(mm/s²)。</summary>
        public double PeakDecelerationMmPerSec2 { get; set; }

        /// <summary>实际是否存在匀速段（false = 三角形规划）。</summary>
        public bool HasCruise { get; set; }

        /// <summary>峰值速度是否达到用户设定的最大运行速度。</summary>
        public bool ReachesMaxVelocity { get; set; }

        /// <summary>峰值加速度是否达到用户设定的最大加速度。</summary>
        public bool ReachesMaxAcceleration { get; set; }

        /// <summary>峰值减速度是否达到用户设定的最大减速度。</summary>
        public bool ReachesMaxDeceleration { get; set; }

        /// <summary>实际加速段距离(mm)。</summary>
        public double AccelerationDistanceMm { get; set; }

        /// <summary>实际匀速段距离(mm)。三角形规划时为 0。</summary>
        public double CruiseDistanceMm { get; set; }

        /// <summary>实际减速段距离(mm)。</summary>
        public double DecelerationDistanceMm { get; set; }

        /// <summary>加速时间(s)。</summary>
        public double AccelerationTimeSec { get; set; }

        /// <summary>匀速时间(s)。三角形规划时为 0。</summary>
        public double CruiseTimeSec { get; set; }

        /// <summary>减速时间(s)。</summary>
        public double DecelerationTimeSec { get; set; }

        /// <summary>完整运动曲线数据。preview 用的是同一套。</summary>
        public MotionCurveData CurveData { get; set; } = new();
    }
}
