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
    /// This builds the line from the first and last points only. The points in between are ignored
    /// and Error is left unset.
    /// </summary>
    public LineResult FitLine(IReadOnlyList<VisionPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        // An empty or one-point list is rejected with an exception, because a line needs two
        // points.
        if (points.Count < 2) throw new ArgumentException("At least two points are required to fit a line.", nameof(points));

        var first = points[0];
        var last = points[^1];
        var dx = last.X - first.X;
        var dy = last.Y - first.Y;

        return new LineResult
        {
            StartX = first.X,
            StartY = first.Y,
            EndX = last.X,
            EndY = last.Y,
            Angle = Math.Atan2(dy, dx),
            Length = Math.Sqrt(dx * dx + dy * dy),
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
