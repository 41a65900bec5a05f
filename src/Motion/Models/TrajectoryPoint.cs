/*
 * Marked obsolete in favour of the service-side TrajectoryPoint, this point type converts to and
 * from it. Positions live in two places: six named fields X to C, and the case-insensitive
 * AxisPositions map, whose entries win over the fields when read. ToServiceModel sends the map, or
 * the six fields when the map is empty, plus a copy keyed by the legacy index TrajectoryAxisCodes
 * gives each code, and turns Time in seconds into WaitTimeMs. FromServiceModel reverses this, and
 * FromArray fills both stores from up to six values.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Motion.Trajectory;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 轨迹点。
    /// 定义轨迹中的一个路径点。
    /// </summary>
    [Obsolete("Use BRAVANIA.Motion.Trajectory.TrajectoryPoint as the service/storage truth source. " +
        "This model remains only for planning/calculation compatibility.")]
    public class TrajectoryPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }

        /// <summary>
        /// Case-insensitive, so "X" and "x" are one entry; an entry here takes precedence over the
        /// matching field in ToArray, and a non-empty map replaces all six fields in
        /// ToServiceModel.
        /// </summary>
        public Dictionary<string, double> AxisPositions { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>目标速度(mm/s)</summary>
        public double Velocity { get; set; }

        /// <summary>本段耗时(s)</summary>
        public double Time { get; set; }

        public TrajectoryPoint()
        {
        }

        public TrajectoryPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Slots run x, y, z, a, b, c, each taking the map entry if present and the field
        /// otherwise: with X = 1 and AxisPositions["x"] = 5, slot 0 is 5, while a missing "y" falls
        /// back to Y.
        /// </summary>
        public double[] ToArray() => new double[]
        {
            AxisPositions.TryGetValue("x", out var px) ? px : X,
            AxisPositions.TryGetValue("y", out var py) ? py : Y,
            AxisPositions.TryGetValue("z", out var pz) ? pz : Z,
            AxisPositions.TryGetValue("a", out var pa) ? pa : A,
            AxisPositions.TryGetValue("b", out var pb) ? pb : B,
            AxisPositions.TryGetValue("c", out var pc) ? pc : C
        };

        public global::BRAVANIA.Motion.Trajectory.TrajectoryPoint ToServiceModel(int index = 0)
        {
            var axisPositions = GetEffectiveAxisPositions();
            var legacyPositions = new Dictionary<int, double>();
            foreach (var item in axisPositions)
            {
                // Codes with no legacy index are left out of the legacy map but stay in
                // AxisPositions.
                if (TrajectoryAxisCodes.TryGetLegacyIndex(item.Key, out var legacyIndex))
                    legacyPositions[legacyIndex] = item.Value;
            }

            // Velocity 0 or below becomes 100, so a point with Velocity 0 comes back from a round
            // trip with 100; Time 0.25 s becomes WaitTimeMs 250, and Time 0 or below gives 0.
            return new global::BRAVANIA.Motion.Trajectory.TrajectoryPoint
            {
                Index = index,
                AxisPositions = axisPositions,
                Positions = legacyPositions,
                Velocity = Velocity > 0 ? Velocity : 100d,
                WaitTimeMs = Time > 0 ? (int)Math.Round(Time * 1000d) : 0,
            };
        }

        public static TrajectoryPoint FromServiceModel(global::BRAVANIA.Motion.Trajectory.TrajectoryPoint source)
        {
            ArgumentNullException.ThrowIfNull(source);
            // The copy is case-insensitive whatever comparer the source uses; source keys that
            // differ only by case, such as "X" and "x", make this constructor throw.
            var axisPositions = new Dictionary<string, double>(
                source.AxisPositions,
                StringComparer.OrdinalIgnoreCase);
            // Only an empty named map falls back to the legacy map; a partly filled one is kept as
            // is, and ReadAxis then reads the missing axes from the legacy map one by one.
            if (axisPositions.Count == 0)
            {
                foreach (var item in source.Positions)
                    axisPositions[TrajectoryAxisCodes.FromLegacyIndex(item.Key)] = item.Value;
            }

            // WaitTimeMs 250 becomes Time 0.25, and 0 or below gives 0; Velocity is copied without
            // the default that ToServiceModel applies.
            return new TrajectoryPoint
            {
                AxisPositions = axisPositions,
                X = ReadAxis(axisPositions, "x", source, 0),
                Y = ReadAxis(axisPositions, "y", source, 1),
                Z = ReadAxis(axisPositions, "z", source, 2),
                A = ReadAxis(axisPositions, "a", source, 3),
                B = ReadAxis(axisPositions, "b", source, 4),
                C = ReadAxis(axisPositions, "c", source, 5),
                Velocity = source.Velocity,
                Time = source.WaitTimeMs > 0 ? source.WaitTimeMs / 1000d : 0d,
            };
        }

        /// <summary>
        /// Missing trailing values become 0 and values past the sixth are ignored: {1, 2} gives X =
        /// 1, Y = 2, the rest 0, and the same six entries in AxisPositions; a null array throws on
        /// Length.
        /// </summary>
        public static TrajectoryPoint FromArray(double[] values)
        {
            return new TrajectoryPoint
            {
                X = values.Length > 0 ? values[0] : 0d,
                Y = values.Length > 1 ? values[1] : 0d,
                Z = values.Length > 2 ? values[2] : 0d,
                A = values.Length > 3 ? values[3] : 0d,
                B = values.Length > 4 ? values[4] : 0d,
                C = values.Length > 5 ? values[5] : 0d,
                AxisPositions = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
                {
                    ["x"] = values.Length > 0 ? values[0] : 0d,
                    ["y"] = values.Length > 1 ? values[1] : 0d,
                    ["z"] = values.Length > 2 ? values[2] : 0d,
                    ["a"] = values.Length > 3 ? values[3] : 0d,
                    ["b"] = values.Length > 4 ? values[4] : 0d,
                    ["c"] = values.Length > 5 ? values[5] : 0d,
                }
            };
        }

        /// <summary>
        /// AxisPositions has a public setter and can be null; the ?? then treats it as an empty
        /// map.
        /// </summary>
        private Dictionary<string, double> GetEffectiveAxisPositions()
        {
            var positions = new Dictionary<string, double>(
                AxisPositions ?? new Dictionary<string, double>(),
                StringComparer.OrdinalIgnoreCase);
            // An empty map falls back to all six fields, so a point set only through X to C still
            // sends six named entries.
            if (positions.Count == 0)
            {
                positions["x"] = X;
                positions["y"] = Y;
                positions["z"] = Z;
                positions["a"] = A;
                positions["b"] = B;
                positions["c"] = C;
            }
            return positions;
        }

        private static double ReadAxis(
            IReadOnlyDictionary<string, double> axisPositions,
            string axisCode,
            global::BRAVANIA.Motion.Trajectory.TrajectoryPoint source,
            int legacyIndex)
        {
            // Named code first, then legacy index, else 0: with AxisPositions {"x": 2} and
            // Positions {1: 7}, X is 2 and Y is 7.
            if (axisPositions.TryGetValue(axisCode, out var value))
                return value;
            return source.Positions.TryGetValue(legacyIndex, out value) ? value : 0d;
        }
    }
}
