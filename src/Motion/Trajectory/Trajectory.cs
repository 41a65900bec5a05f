/*
 * Holds a motion trajectory as plain settable data: named points with per-axis positions, speeds,
 * arc settings and output actions. Each point stores positions twice, keyed by axis code and by a
 * legacy integer index. TrajectoryAxisCodes maps between the two keys. NormalizeAxisPositions
 * fills whichever side is empty from the other, so later reads can use either key.
 */
using System;
using System.Collections.Generic;

namespace BRAVANIA.Motion.Trajectory
{
    public class Trajectory
    {
        public Guid TrajId { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public List<string> AxisCodes { get; set; } = new();
        /// <summary>
        /// Axis codes match regardless of case here, as they do in the point's AxisPositions.
        /// </summary>
        public Dictionary<string, BRAVANIA.Core.Resources.ResourceRef> AxisBindings { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public List<TrajectoryPoint> Points { get; set; } = new();
        public string Type { get; set; } = "PTP";
        public double DefaultVelocity { get; set; } = 100;
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime ModifiedAt { get; set; } = DateTime.Now;
    }

    public class TrajectoryPoint
    {
        public int Index { get; set; }
        public string PointName { get; set; }
        public Dictionary<string, double> AxisPositions { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<int, double> Positions { get; set; } = new();
        public double Velocity { get; set; } = 100;
        public string MoveType { get; set; } = "PTP";

        /// <summary>
        /// Tries the axis code first, then the legacy index, then the default. For example, with
        /// AxisPositions empty and Positions {1: 5.0}, GetPosition("y", 1) returns 5.0 and
        /// GetPosition("y", 2) returns 0.
        /// </summary>
        public double GetPosition(string axisCode, int legacyAxisIndex, double defaultValue = 0)
        {
            if (AxisPositions.TryGetValue(axisCode, out var position))
                return position;

            return Positions.TryGetValue(legacyAxisIndex, out var legacyPosition) ? legacyPosition : defaultValue;
        }

        /// <summary>
        /// Copies in one direction only, and only into a side that is empty. When both sides
        /// already hold entries, nothing is merged.
        /// </summary>
        public void NormalizeAxisPositions()
        {
            AxisPositions ??= new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            Positions ??= new Dictionary<int, double>();

            if (AxisPositions.Count == 0)
            {
                // Index 4 becomes "x1" and index 7 becomes "axis7".
                foreach (var kvp in Positions)
                    AxisPositions[TrajectoryAxisCodes.FromLegacyIndex(kvp.Key)] = kvp.Value;
            }

            if (Positions.Count == 0)
            {
                foreach (var kvp in AxisPositions)
                {
                    // A code with no legacy form, such as "u", is left out of Positions.
                    if (TrajectoryAxisCodes.TryGetLegacyIndex(kvp.Key, out var legacyIndex))
                        Positions[legacyIndex] = kvp.Value;
                }
            }
        }
        public ArcParams ArcParams { get; set; }
        public int WaitTimeMs { get; set; }
        public List<IoAction> IoActions { get; set; }
    }

    public class ArcParams
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public bool Clockwise { get; set; } = true;
    }

    public class IoAction
    {
        public BRAVANIA.Core.Resources.ResourceRef OutputRef { get; set; }
        public int Index { get; set; }
        public bool Value { get; set; }
        public string Timing { get; set; } = "After";
    }

    public static class TrajectoryAxisCodes
    {
        public static readonly string[] DefaultCartesian = ["x", "y", "z"];

        /// <summary>
        /// Indexes 0 to 5 have fixed names, and any other index becomes "axis" plus the number,
        /// which TryGetLegacyIndex parses back.
        /// </summary>
        public static string FromLegacyIndex(int index) => index switch
        {
            0 => "x",
            1 => "y",
            2 => "z",
            3 => "r",
            4 => "x1",
            5 => "y1",
            _ => $"axis{index}"
        };

        public static bool TryGetLegacyIndex(string axisCode, out int index)
        {
            // Only the fixed names are trimmed and lowercased before matching, so " X " gives 0.
            index = axisCode.Trim().ToLowerInvariant() switch
            {
                "x" => 0,
                "y" => 1,
                "z" => 2,
                "r" => 3,
                "x1" => 4,
                "y1" => 5,
                _ => -1
            };
            if (index >= 0)
                return true;

            // The prefix check ignores case, so "AXIS12" gives 12. A negative number or text that
            // is not a number, as in "axis-1" or "axisA", returns false.
            if (axisCode.StartsWith("axis", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(axisCode[4..], out var parsed) &&
                parsed >= 0)
            {
                index = parsed;
                return true;
            }

            return false;
        }
    }
}
