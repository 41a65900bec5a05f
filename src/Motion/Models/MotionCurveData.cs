/*
 * Holds a sampled motion curve as four lists of times, accelerations, velocities and positions,
 * plus scalar figures for the whole move; nothing here keeps the four lists the same length, so
 * whoever fills them must.
 */
using System.Collections.Generic;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 运动曲线数据。
    /// </summary>
    public class MotionCurveData
    {
        public List<double> TimePoints { get; set; } = new();

        public List<double> Accelerations { get; set; } = new();

        public List<double> Velocities { get; set; } = new();

        public List<double> Positions { get; set; } = new();

        public double TotalTime { get; set; }

        public double StartPosition { get; set; }

        public double EndPosition { get; set; }

        public double Distance { get; set; }

        public double MaxVelocity { get; set; }

        public double Acceleration { get; set; }

        public double Deceleration { get; set; }
    }
}
