/*
 * Holds the live state of one axis, filled by the driver layer on polling and read for display:
 * position and target, speed, acceleration, motion and servo flags, status, driver-side copies of
 * the four profile values, and elapsed move time. Each instance creates its own empty AxisParam
 * and MotionCurveData. Unlike AxisParam, it raises no change notifications. ResetPosition sets
 * both coordinates and then calls ResetMotion, so re-seeding a position also clears the motion
 * values.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 轴实时状态。
    /// 非锁存信号（RealTime）：轮询刷新频率独立于任务执行。
    /// </summary>
    public class AxisState : IAxis
    {
        /// <summary>轴序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>轴名称。默认空字符串。</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>轴参数。</summary>
        public AxisParam Param { get; set; } = new AxisParam();

        /// <summary>运动曲线数据。</summary>
        public MotionCurveData MotionCurve { get; set; } = new MotionCurveData();

        /// <summary>当前位置(mm)。基于脉冲迭代计算，与初始位置无关。</summary>
        public double PositionMm { get; set; }

        /// <summary>目标位置(mm)。</summary>
        public double TargetPositionMm { get; set; }

        /// <summary>当前速度(mm/s)。</summary>
        public double SpeedMmPerSec { get; set; }

        /// <summary>当前加速度(mm/s²)。</summary>
        public double AccelerationMmPerSec2 { get; set; }

        /// <summary>是否正在运动。</summary>
        public bool IsMoving { get; set; }

        /// <summary>是否已上电（Servo On）。</summary>
        public bool IsServoOn { get; set; }

        /// <summary>运动状态。初始为 Idle，驱动层填充。</summary>
        public MotionStatus Status { get; set; }

        /// <summary>最大运行速度(mm/s)：同 PreMove 第 2 位(运行速度)，驱动参数，轮询刷新。</summary>
        public double MaxVelocityMmPerSec { get; set; }

        /// <summary>设定加速度(mm/s²)：同 PreMove 第 3 位(加速度)，驱动参数，轮询刷新。</summary>
        public double AccelerationSetMmPerSec2 { get; set; }

        /// <summary>设定减速度(mm/s²)：同 PreMove 第 4 位(减速度)，驱动参数，轮询刷新。</summary>
        public double DecelerationSetMmPerSec2 { get; set; }

        /// <summary>起始速度(mm/s)：同 PreMove 第 1 位(起跳速度)，驱动参数，轮询刷新。</summary>
        public double StartVelocityMmPerSec { get; set; }

        /// <summary>当前运动时间(ms)：单段运动开始到当前的累积时间，关键参数实时显示。</summary>
        public double CurrentMotionTime { get; set; }

        /// <summary>清零运动状态（停止时调用）。</summary>
        public void ResetMotion()
        {
            // Clears only the flag, speed, acceleration and time; Status, IsServoOn, positions and
            // driver parameters keep their values, so a caller that wants Status to show the stop
            // must set it separately.
            IsMoving = false;
            SpeedMmPerSec = 0;
            AccelerationMmPerSec2 = 0;
            CurrentMotionTime = 0;
        }

        /// <summary>重置当前/目标位置到指定值（仅状态坐标，不影响硬件）。</summary>
        public void ResetPosition(double positionMm)
        {
            // Target equals position afterwards, so no distance remains; ResetPosition(0) leaves
            // position, target, speed and time all at 0.
            PositionMm = positionMm;
            TargetPositionMm = positionMm;
            ResetMotion();
        }
    }
}
