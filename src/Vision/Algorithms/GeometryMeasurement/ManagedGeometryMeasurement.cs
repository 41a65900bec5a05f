using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Vision.Abstractions;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.GeometryMeasurement;

public sealed class ManagedGeometryMeasurement : IGeometryMeasurement
{
    public VisionAlgorithmDescriptor Descriptor { get; } = new()
    {
        Id = "managed-geometry-measurement",
        Name = "Managed Geometry Measurement",
        Provider = "BRAVANIA",
        Capabilities = VisionAlgorithmCapability.GeometryMeasurement,
        Metadata = new Dictionary<string, string> { ["Engine"] = "Managed" }
    };

    /// <summary>
    /// This fits the line through all points, in any order, by least squares on their
    /// perpendicular distances, whose RMS is the Error. It points from the first point toward the
    /// last, and its ends are the outermost points projected onto it.
    /// </summary>
    public LineResult FitLine(IReadOnlyList<VisionPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        // An empty or one-point list is rejected with an exception, because a line needs two
        // points.
        if (points.Count < 2) throw new ArgumentException("At least two points are required to fit a line.", nameof(points));

        // The line runs through the centroid along the points' principal axis, so steep and
        // vertical lines fit as well as flat ones.
        var meanX = points.Average(point => point.X);
        var meanY = points.Average(point => point.Y);
        var sxx = points.Sum(point => (point.X - meanX) * (point.X - meanX));
        var syy = points.Sum(point => (point.Y - meanY) * (point.Y - meanY));
        var sxy = points.Sum(point => (point.X - meanX) * (point.Y - meanY));
        var theta = 0.5 * Math.Atan2(2 * sxy, sxx - syy);
        var (ux, uy) = (Math.Cos(theta), Math.Sin(theta));
        if ((points[^1].X - points[0].X) * ux + (points[^1].Y - points[0].Y) * uy < 0)
            (ux, uy) = (-ux, -uy);
        var along = points.Select(point => (point.X - meanX) * ux + (point.Y - meanY) * uy).ToArray();
        var first = along.Min();
        var last = along.Max();

        return new LineResult
        {
            StartX = meanX + first * ux,
            StartY = meanY + first * uy,
            EndX = meanX + last * ux,
            EndY = meanY + last * uy,
            Angle = Math.Atan2(uy, ux),
            Length = last - first,
            Error = Math.Sqrt(points.Sum(point => Math.Pow((point.Y - meanY) * ux - (point.X - meanX) * uy, 2)) / points.Count),
            PointCount = points.Count
        };
    }

    public CircleResult FitCircle(IReadOnlyList<VisionPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        // Unlike CircleFitting, which returns null, this method throws when there are fewer than
        // three points or when they are collinear.
        return CircleFitting.FitCircle(points.Select(point => point.X).ToArray(), points.Select(point => point.Y).ToArray())
            ?? throw new InvalidOperationException("Circle fitting failed. At least three non-collinear points are required.");
    }

    public DistanceResult MeasureDistance(VisionPoint start, VisionPoint end)
        => DistanceCalculation.PointToPoint(start.X, start.Y, end.X, end.Y);
}
