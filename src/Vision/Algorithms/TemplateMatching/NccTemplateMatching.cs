/*
 * Locates a grayscale template inside a larger 8-bit, row-major image using normalized
 * cross-correlation. CreateTemplate must run first: it copies the template bytes and caches their
 * mean and standard deviation, which every score reuses. Match scans every placement for the
 * single best score. MatchMultiple builds a full score map, then repeatedly takes the highest peak
 * and overwrites a window around it with -1, so that later peaks come from elsewhere. It stops at
 * maxCount or when the next peak is below minScore. Results give the template's centre, with angle
 * 0 and scale 1.
 */
using System;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.TemplateMatching;

/// <summary>
/// NCC (Normalized Cross-Correlation) 归一化互相关模板匹配算法。
///
/// 原理：
/// 通过计算模板图像与相同大小的局部图像块之间的归一化互相关值，
/// 寻找互相关最大且 > 阈值的位置，从而实现寻找特征物的功能。
///
/// 特点：
/// 1. 大面积相同颜色会导致匹配率降低
/// 2. 匹配精度高
/// </summary>
public class NccTemplateMatching : ITemplateMatchingAlgorithm
{
    /// <summary>
    /// 模板图像数据
    /// </summary>
    private byte[]? _templateData;

    /// <summary>
    /// 模板图像宽度
    /// </summary>
    private int _templateWidth;

    /// <summary>
    /// 模板图像高度
    /// </summary>
    private int _templateHeight;

    /// <summary>
    /// 模板图像的平均值
    /// </summary>
    private double _templateMean;

    /// <summary>
    /// 模板图像的标准差
    /// </summary>
    private double _templateStdDev;

    /// <summary>
    /// 从图像中创建模板。
    /// </summary>
    /// <param name="templateImage">模板图像数据。通常这个图像是比较小的</param>
    /// <param name="width">模板宽度</param>
    /// <param name="height">模板高度</param>
    /// <remarks>
    /// 该方法会复制模板数据并计算其平均值和标准差，供 NCC 计算使用。
    /// </remarks>
    public void CreateTemplate(byte[] templateImage, int width, int height)
    {
        // The bytes are copied so that later changes to the caller's array cannot desync the
        // template from its cached statistics. The scoring loops index the copy as width-by-height
        // row-major data and divide by its Length, so the length is expected to equal width times
        // height.
        _templateData = new byte[templateImage.Length];
        Array.Copy(templateImage, _templateData, templateImage.Length);
        _templateWidth = width;
        _templateHeight = height;

        // 计算统计信息
        ComputeTemplateStatistics();
    }

    /// <summary>
    /// 计算模板的统计信息（用于 NCC）。
    /// </summary>
    private void ComputeTemplateStatistics()
    {
        if (_templateData == null) return;

        double sum = 0;
        foreach (byte val in _templateData)
        {
            sum += val;
        }
        _templateMean = sum / _templateData.Length;

        double variance = 0;
        foreach (byte val in _templateData)
        {
            double diff = (val - _templateMean);
            variance += diff * diff;
        }
        // This is the population deviation, dividing by N. It matches how the patch deviation is
        // computed, so the NCC denominator lines up. For pixels 0 and 10, the mean is 5 and the
        // deviation is 5.
        _templateStdDev = Math.Sqrt(variance / _templateData.Length);
    }

    /// <summary>
    /// 使用 NCC 算法查找最佳匹配位置。
    /// </summary>
    /// <param name="searchImage">搜索图像</param>
    /// <param name="width">搜索图像宽度</param>
    /// <param name="height">搜索图像高度</param>
    /// <param name="minScore">最小匹配分数阈值</param>
    /// <returns>匹配结果，如果未找到则返回 null</returns>
    /// <remarks>
    /// 实现逻辑：
    /// 1. 遍历搜索图像的所有可能位置
    /// 2. 计算每个位置的 NCC 值
    /// 3. 返回 NCC 值最大的位置作为最佳匹配
    /// </remarks>
    public MatchResult? Match(byte[] searchImage, int width, int height, double minScore = 0.5)
    {
        if (_templateData == null)
            throw new InvalidOperationException("模板未创建，请先调用CreateTemplate");

        var result = FindBestMatch(searchImage, width, height);
        if (result != null && result.Score >= minScore)
        {
            return result;
        }

        return null;
    }

    /// <summary>
    /// 多目标匹配。
    /// </summary>
    /// <param name="searchImage">搜索图像</param>
    /// <param name="width">搜索图像宽度</param>
    /// <param name="height">搜索图像高度</param>
    /// <param name="minScore">最小匹配分数阈值</param>
    /// <param name="maxCount">最大匹配数量</param>
    /// <param name="maxOverlap">最大重叠率（0-1），超过此值将被抑制</param>
    /// <returns>多个匹配结果</returns>
    public MultiMatchResult MatchMultiple(byte[] searchImage, int width, int height,
        double minScore = 0.5, int maxCount = 10, double maxOverlap = 0.5)
    {
        if (_templateData == null)
            throw new InvalidOperationException("模板未创建，请先调用CreateTemplate");

        var matches = new List<MatchResult>();

        // 获取 NCC 得分图
        var scoreMap = ComputeScoreMap(searchImage, width, height);

        // 非极大值抑制（NMS）
        for (int count = 0; count < maxCount; count++)
        {
            // 查找当前最高分
            var peak = FindPeakInScoreMap(scoreMap, width, height);
            // FindPeakInScoreMap returns null once the best remaining cell is negative, which
            // includes the case where every cell has been suppressed. Either that or a peak below
            // minScore ends the loop, so fewer than maxCount matches can come back.
            if (peak == null || peak.Score < minScore)
                break;

            matches.Add(peak);

            // 抑制该峰值附近的重叠区域
            SuppressOverlappingRegion(scoreMap, width, height, peak, maxOverlap);
        }

        return new MultiMatchResult { Matches = matches };
    }

    /// <summary>
    /// 查找最佳匹配的位置。
    /// </summary>
    private MatchResult? FindBestMatch(byte[] searchImage, int width, int height)
    {
        double maxScore = -1;
        int bestX = 0, bestY = 0;

        // 遍历所有可能的匹配位置
        for (int y = 0; y <= height - _templateHeight; y++)
        {
            // Positions run up to the image size minus the template size, inclusive, so the
            // template always lies fully inside the image. The strict greater-than below keeps the
            // first placement in row-major order when scores tie.
            for (int x = 0; x <= width - _templateWidth; x++)
            {
                double score = ComputeNccScore(searchImage, width, x, y);
                if (score > maxScore)
                {
                    maxScore = score;
                    bestX = x;
                    bestY = y;
                }
            }
        }

        // Scores lie between -1 and 1. A negative best means no placement correlates positively,
        // and that is reported as no match.
        if (maxScore < 0)
            return null;

        // The reported point is the template centre, not its top-left corner. A 20 by 10 template
        // placed at (30, 40) gives (40, 45).
        return new MatchResult
        {
            X = bestX + _templateWidth / 2.0,
            Y = bestY + _templateHeight / 2.0,
            Angle = 0,
            Scale = 1.0,
            Score = maxScore
        };
    }

    /// <summary>
    /// 计算指定位置的 NCC（归一化互相关）值。
    /// </summary>
    /// <remarks>
    /// NCC 公式：
    /// NCC(x,y) = Σ(T(x,y) - E_T)(I(x+i,y+j) - E_I) / (√(Σ(T-E_T)²) × √(Σ(I-E_I)²))
    ///
    /// 其中：T = 模板，I = 搜索图像，E = 期望值（平均值）
    /// </remarks>
    private double ComputeNccScore(byte[] searchImage, int searchWidth, int offsetX, int offsetY)
    {
        if (_templateData == null)
            return -1;

        // 计算搜索图像块的平均值
        double searchMean = 0;
        for (int ty = 0; ty < _templateHeight; ty++)
        {
            for (int tx = 0; tx < _templateWidth; tx++)
            {
                int searchIndex = (offsetY + ty) * searchWidth + (offsetX + tx);
                searchMean += searchImage[searchIndex];
            }
        }
        searchMean /= _templateData.Length;

        // 计算归一化互相关
        double numerator = 0;
        double searchVariance = 0;

        for (int ty = 0; ty < _templateHeight; ty++)
        {
            for (int tx = 0; tx < _templateWidth; tx++)
            {
                int templateIndex = ty * _templateWidth + tx;
                int searchIndex = (offsetY + ty) * searchWidth + (offsetX + tx);

                double templateVal = _templateData[templateIndex] - _templateMean;
                double searchVal = searchImage[searchIndex] - searchMean;

                searchVariance += searchVal * searchVal;
                numerator += templateVal * searchVal;
            }
        }

        // A flat template or a flat patch has zero deviation. The check below scores it 0 instead
        // of dividing by zero.
        double searchStdDev = Math.Sqrt(searchVariance / _templateData.Length);

        // 防止除零
        if (_templateStdDev < 0.000001 || searchStdDev < 0.000001)
            return 0;

        // The sum of squared deviations equals N times the variance, so N·σT·σI is the formula's
        // denominator. Example: a template of 0,10 against a patch of 5,15 gives deviations -5,5
        // and -5,5. That makes the numerator 50, N equal to 2 and both σ equal to 5, so the score
        // is 50/(2·5·5) = 1.
        return numerator / (_templateData.Length * _templateStdDev * searchStdDev);
    }

    /// <summary>
    /// 计算 NCC 得分图（用于 NMS）。
    /// </summary>
    private double[,] ComputeScoreMap(byte[] searchImage, int width, int height)
    {
        // Cell (x, y) holds the score with the template's top-left corner at (x, y). A 100 by 80
        // image with a 20 by 10 template gives 71 rows by 81 columns.
        var resultWidth = width - _templateWidth + 1;
        var resultHeight = height - _templateHeight + 1;
        var scoreMap = new double[resultHeight, resultWidth];

        for (int y = 0; y <= height - _templateHeight; y++)
        {
            for (int x = 0; x <= width - _templateWidth; x++)
            {
                scoreMap[y, x] = ComputeNccScore(searchImage, width, x, y);
            }
        }

        return scoreMap;
    }

    /// <summary>
    /// 在得分图中查找峰值（最高分）。
    /// </summary>
    private MatchResult? FindPeakInScoreMap(double[,] scoreMap, int width, int height)
    {
        double maxScore = -1;
        int peakX = 0, peakY = 0;

        int resultHeight = scoreMap.GetLength(0);
        int resultWidth = scoreMap.GetLength(1);

        for (int y = 0; y < resultHeight; y++)
        {
            for (int x = 0; x < resultWidth; x++)
            {
                // Starting at -1 with a strict comparison means suppressed cells are never picked.
                // Ties resolve to the first cell in row-major order.
                if (scoreMap[y, x] > maxScore)
                {
                    maxScore = scoreMap[y, x];
                    peakX = x;
                    peakY = y;
                }
            }
        }

        if (maxScore < 0)
            return null;

        return new MatchResult
        {
            X = peakX + _templateWidth / 2.0,
            Y = peakY + _templateHeight / 2.0,
            Angle = 0,
            Scale = 1.0,
            Score = maxScore
        };
    }

    /// <summary>
    /// 抑制峰值附近的重叠区域（用于 NMS）。
    /// </summary>
    private void SuppressOverlappingRegion(double[,] scoreMap, int width, int height,
        MatchResult match, double maxOverlap)
    {
        // Subtracting half the template size turns the centre coordinates made by
        // FindPeakInScoreMap back into the peak's map cell.
        int peakX = (int)(match.X - _templateWidth / 2.0);
        int peakY = (int)(match.Y - _templateHeight / 2.0);

        // 抑制区域（按模板尺寸的 (1 - maxOverlap) 比例抑制）
        int suppressWidth = (int)(_templateWidth * (1 - maxOverlap));
        // The window shrinks as maxOverlap grows. With maxOverlap 0.5, a 20 by 10 template gives a
        // 10 by 5 window. With maxOverlap 1, the window is 0 by 0 and only the peak cell itself is
        // cleared.
        int suppressHeight = (int)(_templateHeight * (1 - maxOverlap));

        int startX = Math.Max(0, peakX - suppressWidth / 2);
        int endX = Math.Min(scoreMap.GetLength(1), peakX + suppressWidth / 2 + 1);
        int startY = Math.Max(0, peakY - suppressHeight / 2);
        // Halving with integer division centres the window on the peak. A 10 by 5 window at cell
        // (30, 40) clears columns 25 to 35 and rows 38 to 42, clamped to the map edges.
        int endY = Math.Min(scoreMap.GetLength(0), peakY + suppressHeight / 2 + 1);

        for (int y = startY; y < endY; y++)
        {
            for (int x = startX; x < endX; x++)
            {
                // -1 is the lowest possible score. Under the strict comparison in
                // FindPeakInScoreMap it never wins, so these cells drop out of later rounds.
                scoreMap[y, x] = -1;
            }
        }
    }
}
