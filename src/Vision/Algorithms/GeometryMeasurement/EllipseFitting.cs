using System;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.GeometryMeasurement;

/// <summary>
/// 椭圆拟合算法
/// </summary>
public static class EllipseFitting
{
    /// <summary>
    /// 使用最小二乘法拟合椭圆
    /// 椭圆方程: ax² + bxy + cy² + dx + ey + f = 0
    /// </summary>
    public static EllipseResult? FitEllipse(double[] pointsX, double[] pointsY)
    {
        // Five points are the fewest that fix the five free conic parameters.
        if (pointsX.Length < 5 || pointsX.Length != pointsY.Length)
            return null;

        int n = pointsX.Length;

        // 构建设计矩阵 D
        double[,] D = new double[n, 6];
        for (int i = 0; i < n; i++)
        {
            double x = pointsX[i];
            double y = pointsY[i];
            D[i, 0] = x * x;
            D[i, 1] = x * y;
            D[i, 2] = y * y;
            D[i, 3] = x;
            D[i, 4] = y;
            D[i, 5] = 1;
        }

        // DTD
        double[,] DTD = new double[6, 6];
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                double sum = 0;
                for (int k = 0; k < n; k++)
                    sum += D[k, i] * D[k, j];
                DTD[i, j] = sum;
            }
        }

        // 约束矩阵 C
        double[,] C = new double[6, 6];
        // This is the ellipse constraint matrix, and coeffsᵀ·C·coeffs equals 4ac − b². It is built
        // here but the solver below never reads it.
        C[0, 2] = 2;
        C[1, 1] = -1;
        C[2, 0] = 2;

        // 求解最小化问题
        double[]? coeffs = SolveEllipseCoefficients(DTD, C);

        if (coeffs == null)
            return null;

        // 提取椭圆参数
        if (!ExtractEllipseParameters(coeffs, out double cx, out double cy, 
            out double a, out double b, out double angle))
            return null;

        // 计算拟合误差
        double fittingError = ComputeFittingError(pointsX, pointsY, coeffs);

        return new EllipseResult
        {
            CenterX = cx,
            CenterY = cy,
            MajorAxis = a,
            MinorAxis = b,
            Angle = angle,
            Error = fittingError,
            PointCount = n
        };
    }

    /// <summary>
    /// 求解椭圆系数 (简化的求解过程)
    /// </summary>
    private static double[]? SolveEllipseCoefficients(double[,] DTD, double[,] C)
    {
        // The loop repeatedly solves DTD·d = coeffs and normalises, which is inverse iteration:
        // it converges to the eigenvector of the smallest eigenvalue, the conic with the least
        // algebraic residual. It starts from the pure x² term and runs a fixed 100 steps with no
        // convergence test.
        double[] coeffs = new double[6];
        coeffs[0] = 1;

        // 迭代求解
        for (int iter = 0; iter < 100; iter++)
        {
            // 计算 d
            double[] d = Solve(DTD, coeffs);

            // 归一化
            double norm = 0;
            for (int i = 0; i < 6; i++)
                norm += d[i] * d[i];
            norm = Math.Sqrt(norm);

            // A zero vector here means the current coefficients lie in the null space of DTD, and
            // then no direction can be normalised.
            if (norm < 1e-10)
                return null;

            for (int i = 0; i < 6; i++)
                coeffs[i] = d[i] / norm;
        }

        return coeffs;
    }

    /// <summary>
    /// Gaussian elimination with partial pivoting. A zero pivot (exact fit) is replaced by a tiny
    /// value, which inverse iteration tolerates.
    /// </summary>
    private static double[] Solve(double[,] matrix, double[] rhs)
    {
        int n = rhs.Length;
        var m = (double[,])matrix.Clone();
        var x = (double[])rhs.Clone();
        for (int col = 0; col < n; col++)
        {
            int pivot = col;
            for (int row = col + 1; row < n; row++)
                if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col]))
                    pivot = row;
            for (int k = 0; k < n; k++)
                (m[col, k], m[pivot, k]) = (m[pivot, k], m[col, k]);
            (x[col], x[pivot]) = (x[pivot], x[col]);
            if (m[col, col] == 0)
                m[col, col] = 1e-300;
            for (int row = col + 1; row < n; row++)
            {
                double factor = m[row, col] / m[col, col];
                for (int k = col; k < n; k++)
                    m[row, k] -= factor * m[col, k];
                x[row] -= factor * x[col];
            }
        }

        for (int row = n - 1; row >= 0; row--)
        {
            double sum = x[row];
            for (int k = row + 1; k < n; k++)
                sum -= m[row, k] * x[k];
            x[row] = sum / m[row, row];
        }

        return x;
    }

    /// <summary>
    /// 从椭圆系数提取参数
    /// </summary>
    private static bool ExtractEllipseParameters(double[] coeffs, 
        out double cx, out double cy, out double a, out double b, out double angle)
    {
        cx = cy = a = b = angle = 0;

        double A = coeffs[0];
        double B = coeffs[1];
        double C = coeffs[2];
        double D = coeffs[3];
        double E = coeffs[4];
        double F = coeffs[5];

        // det is b² − 4ac, which is negative for an ellipse. Values near zero, measured against the
        // size of A, B and C so that the coordinates' scale does not matter, are rejected because
        // the center formula divides by det.
        double det = B * B - 4 * A * C;
        if (Math.Abs(det) < 1e-10 * (A * A + B * B + C * C))
            return false;

        cx = (2 * C * D - B * E) / det;
        cy = (2 * A * E - B * D) / det;

        double numerator = 2 * (A * E * E + C * D * D - B * D * E + det * F);
        double p1 = A + C;
        double p2 = Math.Sqrt((A - C) * (A - C) + B * B);

        double aTerm = -Math.Sqrt(numerator * (p1 + p2)) / det;
        double bTerm = -Math.Sqrt(numerator * (p1 - p2)) / det;

        // A NaN means the conic is not a real ellipse, for example a hyperbola or an imaginary
        // one, so the square root had a negative argument.
        if (double.IsNaN(aTerm) || double.IsNaN(bTerm))
            return false;

        // The larger magnitude is always reported as MajorAxis, whichever term it came from.
        a = Math.Max(Math.Abs(aTerm), Math.Abs(bTerm));
        b = Math.Min(Math.Abs(aTerm), Math.Abs(bTerm));

        angle = Math.Abs(B) < 1e-10 * (Math.Abs(A) + Math.Abs(C)) ? (A <= C ? 0 : -Math.PI / 2) : 
                Math.Atan2(C - A - Math.Sqrt((A - C) * (A - C) + B * B), B);

        return true;
    }

    /// <summary>
    /// 计算拟合误差
    /// </summary>
    private static double ComputeFittingError(double[] pointsX, double[] pointsY, double[] coeffs)
    {
        double error = 0;
        for (int i = 0; i < pointsX.Length; i++)
        {
            double x = pointsX[i];
            double y = pointsY[i];

            // 计算 ax² + bxy + cy² + dx + ey + f
            double value = coeffs[0] * x * x + coeffs[1] * x * y + coeffs[2] * y * y +
                          coeffs[3] * x + coeffs[4] * y + coeffs[5];

            error += value * value;
        }

        // This is the RMS of the algebraic residual, not a geometric distance. Its scale depends
        // on how the coefficients are normalised.
        return Math.Sqrt(error / pointsX.Length);
    }
}
