/*
 * An obsolete trajectory model kept for planning code, with conversion both ways to the service
 * Trajectory type. ToServiceModel builds a new service object: each point is converted with its
 * list position, and the enum type is mapped to an upper-case text code. FromServiceModel rebuilds
 * this model from the service object. Both directions copy the axis code list and the binding
 * dictionary, keeping case-insensitive keys. The type mapping goes through the two private
 * helpers, which are written to undo each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 轨迹对象。
    /// 包含轨迹名称、轴数量、轴编号以及轨迹点列表。
    /// </summary>
    [Obsolete("Use BRAVANIA.Motion.Trajectory.Trajectory as the service/storage truth source. " +
        "This model remains only for planning/calculation compatibility.")]
    public class Trajectory
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; FromServiceModel overwrites it with the source's
        /// id.
        /// </summary>
        public Guid TrajId { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Stored in its own field, apart from the per-axis values in Points.
        /// </summary>
        public List<string> AxisCodes { get; set; } = new List<string>();
        /// <summary>
        /// Keys ignore case, so a lookup with "x" finds a binding stored under "X". The copies made
        /// in both conversions pass the same comparer so that this still holds.
        /// </summary>
        public Dictionary<string, ResourceRef> AxisBindings { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);
        public List<TrajectoryPoint> Points { get; set; } = new();
        public TrajectoryType Type { get; set; }
        public double TotalLength { get; set; }
        public double TotalTime { get; set; }

        /// <summary>
        /// Copies lists and dictionaries, so later edits to the service model do not reach this
        /// object; the points themselves are converted anew.
        /// </summary>
        public global::BRAVANIA.Motion.Trajectory.Trajectory ToServiceModel()
        {
            // DefaultVelocity is taken from the first point only when that velocity is positive.
            // For example, a first velocity of 50 gives 50, while a first velocity of 0 gives 100.
            // An empty list also gives 100, because FirstOrDefault returns null and null > 0 is
            // false.
            return new global::BRAVANIA.Motion.Trajectory.Trajectory
            {
                TrajId = TrajId,
                Name = Name,
                AxisCodes = new List<string>(AxisCodes),
                AxisBindings = new Dictionary<string, ResourceRef>(
                    AxisBindings,
                    StringComparer.OrdinalIgnoreCase),
                Points = Points.Select((point, index) => point.ToServiceModel(index)).ToList(),
                Type = ToServiceType(Type),
                DefaultVelocity = Points.FirstOrDefault()?.Velocity > 0
                    ? Points[0].Velocity
                    : 100d,
            };
        }

        public static Trajectory FromServiceModel(global::BRAVANIA.Motion.Trajectory.Trajectory source)
        {
            // A null source throws ArgumentNullException before any field is read.
            ArgumentNullException.ThrowIfNull(source);
            // TotalLength, TotalTime and DefaultVelocity are not carried back, so a round trip
            // loses them.
            return new Trajectory
            {
                TrajId = source.TrajId,
                Name = source.Name,
                AxisCodes = new List<string>(source.AxisCodes),
                AxisBindings = new Dictionary<string, ResourceRef>(
                    source.AxisBindings,
                    StringComparer.OrdinalIgnoreCase),
                Points = source.Points.Select(point => TrajectoryPoint.FromServiceModel(point)).ToList(),
                Type = FromServiceType(source.Type),
            };
        }

        /// <summary>
        /// Custom is written as "PTP", which FromServiceType maps back to Custom through its
        /// fallback. Spiral and Spline fall to ToString, which gives "SPIRAL" and "SPLINE", and
        /// both are read back to the same members.
        /// </summary>
        private static string ToServiceType(TrajectoryType type)
        {
            return type switch
            {
                TrajectoryType.Line => "LINE",
                TrajectoryType.Arc => "ARC",
                TrajectoryType.Custom => "PTP",
                _ => type.ToString().ToUpperInvariant(),
            };
        }

        private static TrajectoryType FromServiceType(string type)
        {
            // Case and surrounding spaces are ignored; null or unknown text becomes Custom.
            return type?.Trim().ToUpperInvariant() switch
            {
                "LINE" => TrajectoryType.Line,
                "ARC" => TrajectoryType.Arc,
                "SPIRAL" => TrajectoryType.Spiral,
                "SPLINE" => TrajectoryType.Spline,
                _ => TrajectoryType.Custom,
            };
        }
    }

    /// <summary>
    /// 轨迹参数。
    /// 用于控制轨迹的运动特性。
    /// </summary>
    public class TrajectoryParams
    {
        /// <summary>最大速度(mm/s)</summary>
        public double MaxVelocity { get; set; } = 100;

        /// <summary>最大加速度(mm/s²)</summary>
        public double MaxAcceleration { get; set; } = 1000;

        /// <summary>最大减速度(mm/s²)</summary>
        public double MaxDeceleration { get; set; } = 1000;

        /// <summary>最大加加速度(mm/s³)（S 型曲线）</summary>
        public double MaxJerk { get; set; } = 10000;

        /// <summary>采样周期(ms)</summary>
        public double SamplePeriodMs { get; set; } = 1.0;

        /// <summary>运动曲线类型</summary>
        public VelocityProfileType ProfileType { get; set; }
    }
}
