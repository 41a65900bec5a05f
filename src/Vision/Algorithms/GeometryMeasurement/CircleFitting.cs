/*
 * Fits a circle to parallel X and Y coordinate arrays, either by an algebraic least-squares solve
 * over all points or by a random three-point search that tolerates outliers. The least-squares
 * path writes the circle as x² + y² = a·x + b·y + c, gathers power sums in one pass, solves a 2×2
 * system for a and b, and derives the center and radius from them. The sampling path keeps the
 * three-point circle with the most points near its rim and hands only those points to the
 * least-squares fit. Both return null rather than throwing when no circle can be formed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.GeometryMeasurement;

/// <summary>
/// 圆拟合算法
/// 使用最小二乘法拟合圆
/// </summary>
public static class CircleFitting
{
    /// <summary>
    /// 使用最小二乘法拟合圆
    /// </summary>
    public static CircleResult? FitCircle(double[] pointsX, double[] pointsY)
    {
        // Three points are the fewest that fix a circle, and mismatched array lengths also return
        // null rather than throw.
        if (pointsX.Length < 3 || pointsX.Length != pointsY.Length)
            return null;

        int n = pointsX.Length;
        
        double sumX = 0, sumY = 0, sumX2 = 0, sumY2 = 0, sumXY = 0;
        double sumX3 = 0, sumY3 = 0, sumX2Y = 0, sumXY2 = 0;

        for (int i = 0; i < n; i++)
        {
            double x = pointsX[i];
            double y = pointsY[i];
            double x2 = x * x;
            double y2 = y * y;

            sumX += x;
            sumY += y;
            sumX2 += x2;
            sumY2 += y2;
            sumXY += x * y;
            sumX3 += x2 * x;
            sumY3 += y2 * y;
            sumX2Y += x2 * y;
            sumXY2 += x * y2;
        }

        // C, D and G are n² times the variance of x, the covariance of x and y, and the variance
        // of y; E and H are n² times the covariance of x and of y with x² + y².
        double C = n * sumX2 - sumX * sumX;
        double D = n * sumXY - sumX * sumY;
        double E = n * sumX3 + n * sumXY2 - (sumX2 + sumY2) * sumX;
        double G = n * sumY2 - sumY * sumY;
        double H = n * sumX2Y + n * sumY3 - (sumX2 + sumY2) * sumY;

        // The determinant vanishes when all points lie on one line; the 1e-10 test is absolute,
        // not relative to coordinate size.
        if (Math.Abs(C * G - D * D) < 1e-10)
            return null;

        // Cramer's rule on [C D; D G]·[a; b] = [E; H]. For the four points (±1, 0) and (0, ±1): C
        // = G = 8 and D = E = H = 0, so a = b = 0.
        double a = (E * G - H * D) / (C * G - D * D);
        double b = (H * C - E * D) / (C * G - D * D);

        // Completing the square turns x² + y² − a·x − b·y = c into (x − a/2)² + (y − b/2)² = c +
        // a²/4 + b²/4, so the center is half of a and b.
        double cx = a / 2;
        double cy = b / 2;
        // c comes from the third normal equation as the mean of x² + y² − a·x − b·y; in the
        // four-point example it is 4 / 4 = 1, giving radius 1.
        double c = (sumX2 + sumY2 - a * sumX - b * sumY) / n;
        double r = Math.Sqrt(cx * cx + cy * cy + c);

        double fittingError = ComputeFittingError(pointsX, pointsY, cx, cy, r);

        return new CircleResult
        {
            CenterX = cx,
            CenterY = cy,
            Radius = r,
            Error = fittingError,
            PointCount = n
        };
    }

    /// <summary>
    /// RANSAC 圆拟合（处理噪声点）
    /// </summary>
    public static CircleResult? FitCircleRansac(double[] pointsX, double[] pointsY, 
        int maxIterations = 100, double inlierThreshold = 2.0)
    {
        // The set-based draw below needs at least three distinct indices, so this check also keeps
        // that loop from running forever.
        if (pointsX.Length < 3 || pointsX.Length != pointsY.Length)
            return null;

        int n = pointsX.Length;
        int maxInliers = 0;
        double bestCx = 0, bestCy = 0, bestR = 0;

        // Unseeded, so repeated calls on the same points can return different circles.
        var random = new Random();

        for (int iter = 0; iter < maxIterations; iter++)
        {
            // 随机选择3个点
            var indices = new HashSet<int>();
            // Adding to a set until it holds three guarantees distinct indices; distinct indices
            // with equal coordinates still get through and are rejected by the collinearity test
            // in FitCircleFrom3Points.
            while (indices.Count < 3)
                indices.Add(random.Next(n));
            
            var sampleIndices = indices.ToArray();
            double x1 = pointsX[sampleIndices[0]], y1 = pointsY[sampleIndices[0]];
            double x2 = pointsX[sampleIndices[1]], y2 = pointsY[sampleIndices[1]];
            double x3 = pointsX[sampleIndices[2]], y3 = pointsY[sampleIndices[2]];

            // 根据3点计算圆参数
            if (FitCircleFrom3Points(x1, y1, x2, y2, x3, y3, out double cx, out double cy, out double r))
            {
                // 计算内点
                int inliers = 0;
                for (int i = 0; i < n; i++)
                {
                    double dx = pointsX[i] - cx;
                    double dy = pointsY[i] - cy;
                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    double error = Math.Abs(dist - r);

                    if (error < inlierThreshold)
                        inliers++;
                }

                // Strictly greater, so on a tie the earliest candidate is kept; an iteration with
                // collinear samples uses up one of maxIterations without producing a candidate.
                if (inliers > maxInliers)
                {
                    maxInliers = inliers;
                    bestCx = cx;
                    bestCy = cy;
                    bestR = r;
                }
            }
        }

        // Fewer than three inliers includes the case where every sample was collinear and no
        // candidate was ever formed.
        if (maxInliers < 3)
            return null;

        // 重新拟合所有内点
        var inlierIndices = new List<int>();
        // The inlier set is rebuilt from the best candidate with the same strict threshold, and
        // the final circle is the least-squares fit of just those points, which can itself return
        // null.
        for (int i = 0; i < n; i++)
        {
            double dx = pointsX[i] - bestCx;
            double dy = pointsY[i] - bestCy;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            double error = Math.Abs(dist - bestR);
            if (error < inlierThreshold)
                inlierIndices.Add(i);
        }

        var finalPointsX = inlierIndices.Select(i => pointsX[i]).ToArray();
        var finalPointsY = inlierIndices.Select(i => pointsY[i]).ToArray();

        return FitCircle(finalPointsX, finalPointsY);
    }

    /// <summary>
    /// Solves the perpendicular-bisector equations a·cx + b·cy = e and c·cx + d·cy = f; denominator
    /// is minus their determinant and nears zero for collinear points. For (1,0), (0,1), (−1,0) it
    /// is −2, giving center (0,0) and r = 1.
    /// </summary>
    private static bool FitCircleFrom3Points(double x1, double y1, double x2, double y2, 
        double x3, double y3, out double cx, out double cy, out double r)
    {
        cx = cy = r = 0;

        double a = x1 - x2;
        double b = y1 - y2;
        double c = x1 - x3;
        double d = y1 - y3;
        double e = ((x1 * x1 - x2 * x2) + (y1 * y1 - y2 * y2)) / 2;
        double f = ((x1 * x1 - x3 * x3) + (y1 * y1 - y3 * y3)) / 2;

        double denominator = b * c - a * d;
        if (Math.Abs(denominator) < 1e-10)
            return false;

        cx = (b * f - d * e) / denominator;
        cy = (c * e - a * f) / denominator;
        
        double dx = x1 - cx;
        double dy = y1 - cy;
        r = Math.Sqrt(dx * dx + dy * dy);

        return true;
    }

    /// <summary>
    /// Root mean square of |distance to center − r| over all points; FitCircle has already required
    /// at least three points, so the division is never by zero there.
    /// </summary>
    private static double ComputeFittingError(double[] pointsX, double[] pointsY, 
        double cx, double cy, double r)
    {
        double error = 0;
        for (int i = 0; i < pointsX.Length; i++)
        {
            double dx = pointsX[i] - cx;
            double dy = pointsY[i] - cy;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            double err = Math.Abs(dist - r);
            error += err * err;
        }

        return Math.Sqrt(error / pointsX.Length);
    }
}
