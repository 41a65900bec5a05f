/*
 * Fits a straight line to parallel X and Y arrays, either by least squares over all points or by a
 * random two-point search that picks the inliers before that same least-squares fit. Lines are
 * held internally as y = k·x + b, with k set to positive infinity and b holding the shared x when
 * the line is vertical; the distance helper reads that convention. Results are a segment spanning
 * the data with the RMS perpendicular distance as Error, and null is returned for too few or
 * mismatched points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.GeometryMeasurement;

/// <summary>
/// 直线拟合算法
/// 使用最小二乘法拟合直线
/// </summary>
public static class LineFitting
{
    /// <summary>
    /// 使用最小二乘法拟合直线
    /// </summary>
    public static LineResult? FitLine(double[] pointsX, double[] pointsY)
    {
        if (pointsX.Length < 2 || pointsX.Length != pointsY.Length)
            return null;

        int n = pointsX.Length;
        
        // 计算重心
        double sumX = 0, sumY = 0, sumXY = 0, sumX2 = 0;
        // The slope comes from regressing y on x, so the fit minimises vertical residuals while
        // the reported Error measures perpendicular ones.
        for (int i = 0; i < n; i++)
        {
            sumX += pointsX[i];
            sumY += pointsY[i];
            sumXY += pointsX[i] * pointsY[i];
            sumX2 += pointsX[i] * pointsX[i];
        }

        double meanX = sumX / n;
        double meanY = sumY / n;

        // 计算斜率和截距
        double numerator = sumXY - n * meanX * meanY;
        // denominator is the sum of squared x deviations; near zero every x is the same and the
        // line is taken as vertical. For (0,1), (1,3), (2,5): numerator 4, denominator 2, so k = 2
        // and b = 1.
        double denominator = sumX2 - n * meanX * meanX;

        double k, b;
        if (Math.Abs(denominator) < 1e-10)
        {
            k = double.PositiveInfinity; // 垂直线
            // For a vertical line b carries the shared x, not an intercept.
            b = meanX;
        }
        else
        {
            k = numerator / denominator;
            b = meanY - k * meanX;
        }

        // 计算端点
        double minX = pointsX.Min(), maxX = pointsX.Max();
        double minY = pointsY.Min(), maxY = pointsY.Max();
        
        double startX, startY, endX, endY;
        if (double.IsInfinity(k))
        {
            // 垂直线
            startX = endX = b;
            startY = minY;
            endY = maxY;
        }
        else
        {
            // The ends lie on the fitted line at the smallest and largest x rather than at input
            // points; the example above gives (0,1) to (2,5).
            startX = minX;
            startY = k * startX + b;
            endX = maxX;
            endY = k * endX + b;
        }

        double fittingError = ComputeFittingError(pointsX, pointsY, k, b);

        // 计算角度和长度
        double angle = Math.Atan2(endY - startY, endX - startX);
        // Starting at the minimum x keeps the angle above within (−π/2, π/2) for sloped fits and
        // at π/2 for vertical ones; if all points coincide, the length is 0.
        double length = Math.Sqrt((endX - startX) * (endX - startX) + (endY - startY) * (endY - startY));

        return new LineResult
        {
            StartX = startX,
            StartY = startY,
            EndX = endX,
            EndY = endY,
            Angle = angle,
            Length = length,
            Error = fittingError,
            PointCount = n
        };
    }

    /// <summary>
    /// RANSAC 直线拟合（处理噪声点）
    /// </summary>
    public static LineResult? FitLineRansac(double[] pointsX, double[] pointsY, 
        int maxIterations = 100, double inlierThreshold = 2.0)
    {
        if (pointsX.Length < 2 || pointsX.Length != pointsY.Length)
            return null;

        int n = pointsX.Length;
        int maxInliers = 0;
        double bestK = 0, bestB = 0;

        // Unseeded, so repeated calls on the same points can give different lines.
        var random = new Random();

        for (int iter = 0; iter < maxIterations; iter++)
        {
            // 随机选择2个点
            int i1 = random.Next(n);
            int i2 = random.Next(n);
            
            // A repeated index skips the iteration but still uses up one of maxIterations.
            if (i1 == i2) continue;

            double x1 = pointsX[i1], y1 = pointsY[i1];
            double x2 = pointsX[i2], y2 = pointsY[i2];

            // 计算直线参数
            double k, b;
            // Same vertical convention as FitLine: infinite k with b holding the x.
            if (Math.Abs(x2 - x1) < 1e-10)
            {
                k = double.PositiveInfinity;
                b = x1;
            }
            else
            {
                k = (y2 - y1) / (x2 - x1);
                b = y1 - k * x1;
            }

            // 计算内点
            int inliers = 0;
            for (int i = 0; i < n; i++)
            {
                double distance = ComputePointToLineDistance(pointsX[i], pointsY[i], k, b);
                if (distance < inlierThreshold)
                    inliers++;
            }

            // Strictly greater, so on a tie the earliest candidate is kept.
            if (inliers > maxInliers)
            {
                maxInliers = inliers;
                bestK = k;
                bestB = b;
            }
        }

        // The count stays below two when no candidate was formed, for example when every draw
        // repeated an index.
        if (maxInliers < 2)
            return null;

        // 重新拟合所有内点
        var inlierIndices = new List<int>();
        // Inliers are recollected from the best candidate with the same strict threshold and
        // refitted by least squares, so the returned line is not the sampled two-point line.
        for (int i = 0; i < n; i++)
        {
            double distance = ComputePointToLineDistance(pointsX[i], pointsY[i], bestK, bestB);
            if (distance < inlierThreshold)
                inlierIndices.Add(i);
        }

        var finalPointsX = inlierIndices.Select(i => pointsX[i]).ToArray();
        var finalPointsY = inlierIndices.Select(i => pointsY[i]).ToArray();

        return FitLine(finalPointsX, finalPointsY);
    }

    /// <summary>
    /// Root mean square of perpendicular distances; FitLine has already required at least two
    /// points, so the division is never by zero there.
    /// </summary>
    private static double ComputeFittingError(double[] pointsX, double[] pointsY, double k, double b)
    {
        double error = 0;
        for (int i = 0; i < pointsX.Length; i++)
        {
            double distance = ComputePointToLineDistance(pointsX[i], pointsY[i], k, b);
            error += distance * distance;
        }

        return Math.Sqrt(error / pointsX.Length);
    }

    /// <summary>
    /// Distance from (x, y) to k·x − y + b = 0; for k = 2, b = 1 and point (1, 0) it is 3/√5 ≈
    /// 1.34. An infinite k reads b as the x of a vertical line.
    /// </summary>
    private static double ComputePointToLineDistance(double x, double y, double k, double b)
    {
        if (double.IsInfinity(k))
            return Math.Abs(x - b);
        
        return Math.Abs(k * x - y + b) / Math.Sqrt(k * k + 1);
    }
}
