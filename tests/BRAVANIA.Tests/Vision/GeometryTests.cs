/*
 * Feeds points taken from known circles, lines and ellipses to the fitting routines and to the
 * ManagedGeometryMeasurement wrapper, and checks that the shapes come back. It then checks how
 * line angles and segment distances are computed.
 */
using BRAVANIA.Vision.Algorithms.GeometryMeasurement;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Tests.Vision;

public class GeometryTests
{
    /// <summary>
    /// Returns 36 points at 10° steps (π/18) around an ellipse with semi-axes a and b, rotated by
    /// angle radians about (cx, cy).
    /// </summary>
    private static (double[] X, double[] Y) Ellipse(double cx, double cy, double a, double b, double angle)
    {
        var t = Enumerable.Range(0, 36).Select(i => i * Math.PI / 18).ToArray();
        return (t.Select(v => cx + a * Math.Cos(v) * Math.Cos(angle) - b * Math.Sin(v) * Math.Sin(angle)).ToArray(),
                t.Select(v => cy + a * Math.Cos(v) * Math.Sin(angle) + b * Math.Sin(v) * Math.Cos(angle)).ToArray());
    }

    [Fact]
    public void PointsOnKnownShapesGiveThemBack()
    {
        // The four points lie on the circle with centre (5, 4) and radius 3.
        var circle = CircleFitting.FitCircle([8, 5, 2, 5], [4, 7, 4, 1])!;
        Assert.Equal((5, 4, 3), (Math.Round(circle.CenterX, 6), Math.Round(circle.CenterY, 6), Math.Round(circle.Radius, 6)));

        var line = LineFitting.FitLine([0, 1, 2], [1, 3, 5])!;
        Assert.Equal((0, 1, 2, 5), (Math.Round(line.StartX, 6), Math.Round(line.StartY, 6), Math.Round(line.EndX, 6), Math.Round(line.EndY, 6)));
        // Points on y = 2x + 1 give an angle of atan(2) ≈ 1.1071 and a length of √20 ≈ 4.4721.
        Assert.Equal(1.1071, line.Angle, 4);
        Assert.Equal(4.4721, line.Length, 4);

        var (x, y) = Ellipse(50, 30, 20, 10, 0);
        var ellipse = EllipseFitting.FitEllipse(x, y)!;
        Assert.Equal((50, 30, 20, 10), (Math.Round(ellipse.CenterX, 4), Math.Round(ellipse.CenterY, 4), Math.Round(ellipse.MajorAxis, 4), Math.Round(ellipse.MinorAxis, 4)));
        (x, y) = Ellipse(640, 480, 200, 150, 0.5);
        ellipse = EllipseFitting.FitEllipse(x, y)!;
        // Fitted angles are folded into [0, π) before comparing, because an ellipse at θ and at θ
        // + π is the same shape.
        Assert.Equal((640, 480, 200, 150, 0.5), (Math.Round(ellipse.CenterX, 4), Math.Round(ellipse.CenterY, 4), Math.Round(ellipse.MajorAxis, 4), Math.Round(ellipse.MinorAxis, 4), Math.Round((ellipse.Angle + 2 * Math.PI) % Math.PI, 6)));
        (x, y) = Ellipse(300, 200, 40, 120, 0);
        ellipse = EllipseFitting.FitEllipse(x, y)!;
        // With the longer axis along y, the fit reports major 120, minor 40 and angle π/2, so the
        // axes are ordered by size and the angle follows the major one.
        Assert.Equal((120, 40, Math.Round(Math.PI / 2, 6)), (Math.Round(ellipse.MajorAxis, 4), Math.Round(ellipse.MinorAxis, 4), Math.Round((ellipse.Angle + 2 * Math.PI) % Math.PI, 6)));

        var measurement = new ManagedGeometryMeasurement();
        Assert.Equal(5, measurement.MeasureDistance(new VisionPoint(0, 0), new VisionPoint(3, 4)).Distance);
        Assert.Equal(3, measurement.FitCircle([new(8, 4), new(5, 7), new(2, 4), new(5, 1)]).Radius, 6);
        // A single point is refused. With three unordered points, the endpoints are (0,1) and
        // (2,5) rather than the first and last inputs, and the residual is 0.
        Assert.Throws<ArgumentException>(() => measurement.FitLine([new(1, 1)]));
        var fitted = measurement.FitLine([new(0, 1), new(2, 5), new(1, 3)]);
        Assert.Equal((0, 1, 2, 5, 0), (Math.Round(fitted.StartX, 6), Math.Round(fitted.StartY, 6), Math.Round(fitted.EndX, 6), Math.Round(fitted.EndY, 6), Math.Round(fitted.Error, 6)));
    }

    [Fact]
    public void LineAnglesAndDistancesFoldAcrossPi()
    {
        var deg = Math.PI / 180;
        // Lines are undirected: 170° and -170° differ by 340°, which folds to 20°.
        Assert.Equal(20, DistanceCalculation.AngleBetweenLines(new LineResult { Angle = 170 * deg }, new LineResult { Angle = -170 * deg }) / deg, 6);

        var l1 = new LineResult { StartX = 0, StartY = 0, EndX = -10, EndY = 0.5 };
        var l2 = new LineResult { StartX = -2, StartY = 1, EndX = -10, EndY = -0.5 };
        // These segments cross near x ≈ -5.79, so their distance is 0.
        Assert.True(DistanceCalculation.LinesIntersect(l1, l2, out _, out _));
        Assert.Equal(0, DistanceCalculation.LineToLine(l1, l2));

        var parallel = new LineResult { StartX = 0, StartY = 2, EndX = 10, EndY = 2 };
        // Parallel segments 2 apart give 2, even when the second runs the other way or the first
        // is much shorter.
        Assert.Equal(2, DistanceCalculation.LineToLine(new LineResult { EndX = 10 }, parallel));
        Assert.Equal(2, DistanceCalculation.LineToLine(new LineResult { EndX = 10 }, new LineResult { StartX = 15, StartY = 2, EndX = 5, EndY = 2 }));
        Assert.Equal(2, DistanceCalculation.LineToLine(new LineResult { StartX = 4, EndX = 6 }, parallel));
    }
}
