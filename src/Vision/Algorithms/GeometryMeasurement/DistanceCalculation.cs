/*
 * Measures distances and angles in the plane between points, line segments given by LineResult
 * endpoints, and circles given by CircleResult center and radius. Segment measurements rest on
 * PointToLine, which projects a point onto a segment and clamps to its ends, and on
 * LinesIntersect, which tests whether two segments cross; LineToLine combines both. Angles are in
 * radians.
 */
using System;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.GeometryMeasurement;

/// <summary>
/// 距离计算算法
/// </summary>
public static class DistanceCalculation
{
    /// <summary>
    /// 计算点到点距离
    /// </summary>
    public static DistanceResult PointToPoint(double x1, double y1, double x2, double y2)
    {
        double dx = x2 - x1;
        double dy = y2 - y1;
        double distance = Math.Sqrt(dx * dx + dy * dy);

        return new DistanceResult
        {
            Distance = distance,
            StartX = x1,
            StartY = y1,
            EndX = x2,
            EndY = y2
        };
    }

    /// <summary>
    /// 计算点到线段的距离
    /// </summary>
    public static double PointToLine(double px, double py, LineResult line)
    {
        double dx = line.EndX - line.StartX;
        double dy = line.EndY - line.StartY;

        // A zero-length segment has no direction to project onto, so its start point is measured
        // directly.
        if (Math.Abs(dx) < 1e-10 && Math.Abs(dy) < 1e-10)
            return PointToPoint(px, py, line.StartX, line.StartY).Distance;

        // t is where the projection falls along the segment, 0 at the start and 1 at the end;
        // clamping gives distance to the segment, not the infinite line. For (0,0)–(10,0) and
        // point (15,3), t = 1.5 clamps to 1, giving √34 ≈ 5.83.
        double t = ((px - line.StartX) * dx + (py - line.StartY) * dy) / (dx * dx + dy * dy);
        t = Math.Max(0, Math.Min(1, t));

        double projX = line.StartX + t * dx;
        double projY = line.StartY + t * dy;
        
        return PointToPoint(px, py, projX, projY).Distance;
    }

    /// <summary>
    /// 计算点到圆的距离
    /// </summary>
    public static double PointToCircle(double px, double py, CircleResult circle)
    {
        // The absolute gap to the circumference, so a point inside the circle gets a positive
        // value and the center itself gets the radius.
        double dx = px - circle.CenterX;
        double dy = py - circle.CenterY;
        double distToCenter = Math.Sqrt(dx * dx + dy * dy);
        
        return Math.Abs(distToCenter - circle.Radius);
    }

    /// <summary>
    /// 计算两条直线的距离（平行线特殊处理）
    /// </summary>
    public static double LineToLine(LineResult line1, LineResult line2)
    {
        // 计算两条直线的方向向量
        double dx1 = line1.EndX - line1.StartX;
        double dy1 = line1.EndY - line1.StartY;
        double dx2 = line2.EndX - line2.StartX;
        double dy2 = line2.EndY - line2.StartY;

        // 计算夹角
        double angle1 = Math.Atan2(dy1, dx1);
        double angle2 = Math.Atan2(dy2, dx2);
        // Folding into [0, π/2] makes opposite directions count as parallel; for 179° and −179°
        // the raw 358° becomes 178° after the modulo and 2° after the fold.
        double angleDiff = Math.Abs(angle1 - angle2) % Math.PI;
        if (angleDiff > Math.PI / 2)
            angleDiff = Math.PI - angleDiff;

        // 如果平行，计算点到线的距离
        if (angleDiff < 0.01) // 约0.5度
        {
            // For near-parallel segments, each end point is measured against the other segment;
            // the gap is the least of the four.
            return Math.Min(Math.Min(PointToLine(line2.StartX, line2.StartY, line1), PointToLine(line2.EndX, line2.EndY, line1)),
                            Math.Min(PointToLine(line1.StartX, line1.StartY, line2), PointToLine(line1.EndX, line1.EndY, line2)));
        }

        // 相交时距离为0
        if (LinesIntersect(line1, line2, out _, out _))
            return 0;

        // 否则计算最短距离
        // 计算线段端点之间的距离（简化）
        double dist1 = PointToLine(line1.StartX, line1.StartY, line2);
        double dist2 = PointToLine(line1.EndX, line1.EndY, line2);
        double dist3 = PointToLine(line2.StartX, line2.StartY, line1);
        double dist4 = PointToLine(line2.EndX, line2.EndY, line1);

        // Segments that neither cross nor run nearly parallel reach here, and their nearest pair
        // of points includes an endpoint of one of them, so these four endpoint-to-segment
        // distances cover that pair.
        return Math.Min(Math.Min(dist1, dist2), Math.Min(dist3, dist4));
    }

    /// <summary>
    /// 计算两条线段的交点
    /// </summary>
    public static bool LinesIntersect(LineResult line1, LineResult line2, out double x, out double y)
    {
        x = y = 0;

        double x1 = line1.StartX, y1 = line1.StartY;
        double x2 = line1.EndX, y2 = line1.EndY;
        double x3 = line2.StartX, y3 = line2.StartY;
        double x4 = line2.EndX, y4 = line2.EndY;

        // denom is the cross product of the two direction vectors; near zero means parallel or
        // collinear, and collinear overlapping segments also return false here.
        double denom = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);

        if (Math.Abs(denom) < 1e-10)
            return false; // 平行线

        // t is the position along line1 and u along line2; both in [0, 1] means the crossing lies
        // on both segments, endpoints included. x and y stay 0 whenever false is returned.
        double t = ((x1 - x3) * (y3 - y4) - (y1 - y3) * (x3 - x4)) / denom;
        double u = -((x1 - x2) * (y1 - y3) - (y1 - y2) * (x1 - x3)) / denom;

        if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
        {
            x = x1 + t * (x2 - x1);
            y = y1 + t * (y2 - y1);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 计算两个圆的距离
    /// </summary>
    public static double CircleToCircle(CircleResult circle1, CircleResult circle2)
    {
        double dx = circle2.CenterX - circle1.CenterX;
        double dy = circle2.CenterY - circle1.CenterY;
        double centerDist = Math.Sqrt(dx * dx + dy * dy);
        
        // Gap between the circumferences, clamped to 0 when the circles overlap or one lies inside
        // the other; centers 10 apart with radii 3 and 4 give 3.
        return Math.Max(0, centerDist - circle1.Radius - circle2.Radius);
    }

    /// <summary>
    /// 计算两点之间的角度（弧度）
    /// </summary>
    public static double AngleBetweenPoints(double x1, double y1, double x2, double y2)
    {
        double dx = x2 - x1;
        double dy = y2 - y1;
        // Direction from the first point to the second in (−π, π]; (0,0) to (0,1) gives π/2.
        return Math.Atan2(dy, dx);
    }

    /// <summary>
    /// 计算线段之间的夹角
    /// </summary>
    public static double AngleBetweenLines(LineResult line1, LineResult line2)
    {
        // Uses each result's stored Angle rather than recomputing it from the endpoints as
        // LineToLine does.
        double angle1 = line1.Angle;
        double angle2 = line2.Angle;
        // LineResult.Angle comes from Atan2, so it lies in (−π, π] and the difference may reach
        // 2π; taking it modulo π first lets the folding below map it into [0, π/2].
        double diff = Math.Abs(angle1 - angle2) % Math.PI;
        
        // 确保角度在0-π/2范围内
        if (diff > Math.PI / 2)
            diff = Math.PI - diff;
        
        return diff;
    }
}
