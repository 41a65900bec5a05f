/*
 * Finds where a grayscale template occurs in a larger grayscale image. It slides the template over
 * every position and scores each one by the sum of absolute pixel differences, turned into a value
 * between 0 and 1 where 1 is an exact match. CreateTemplate must run first; it stores a copy of
 * the template and its size in fields that Match and MatchMultiple read. Match keeps the single
 * best position, while MatchMultiple builds a full score map, repeatedly takes its peak and blanks
 * a box around each hit. SubPixelRefinement can then shift a reported centre using NCC scores at
 * the four neighbouring offsets.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.TemplateMatching
{
    /// <summary>
    /// SAD模板匹配算法
    /// SAD是一种快速、实时性高的匹配算法
    ///
    /// 【算法原理】
    /// 基于绝对差和(Sum of Absolute Differences)的相似度度量
    ///
    /// Score(i,j) = Σ|Template(x,y) - Search(i+x, j+y)|
    ///
    /// 寻找sum(|I1-I2|)最小的区域
    ///
    /// 【特点】
    /// - 计算速度快
    /// - 对噪声敏感
    /// - 适合实时检测
    /// </summary>
    public class SadTemplateMatching : ITemplateMatchingAlgorithm
    {
        /// <summary>
        /// Template pixels as one byte each in row-major order, together with the size given to
        /// CreateTemplate; the array stays null until CreateTemplate runs.
        /// </summary>
        private byte[]? _templateData;
        private int _templateWidth;
        private int _templateHeight;

        /// <summary>
        /// 创建模板
        /// </summary>
        public void CreateTemplate(byte[] templateImage, int width, int height)
        {
            _templateData = new byte[templateImage.Length];
            Array.Copy(templateImage, _templateData, templateImage.Length);
            _templateWidth = width;
            _templateHeight = height;
        }

        /// <summary>
        /// 在图像中搜索最佳匹配
        /// </summary>
        public MatchResult? Match(byte[] searchImage, int width, int height, double minScore = 0.5)
        {
            if (_templateData == null)
            {
                throw new InvalidOperationException("模板未创建，请先调用CreateTemplate");
            }

            var result = FindBestMatch(searchImage, width, height);

            if (result != null && result.Score >= minScore)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// 多目标搜索
        /// </summary>
        public MultiMatchResult MatchMultiple(byte[] searchImage, int width, int height,
            double minScore = 0.5, int maxCount = 10, double maxOverlap = 0.5)
        {
            if (_templateData == null)
            {
                throw new InvalidOperationException("模板未创建，请先调用CreateTemplate");
            }

            var matches = new List<MatchResult>();
            var scoreMap = ComputeScoreMap(searchImage, width, height);

            // Each pass takes the highest remaining cell, and suppression only lowers cells, so
            // matches come out in non-increasing score order. The loop stops at maxCount matches,
            // at a peak under minScore, or when no unsuppressed cell remains.
            for (int i = 0; i < maxCount; i++)
            {
                var match = FindPeakInScoreMap(scoreMap, width, height);

                if (match == null || match.Score < minScore)
                {
                    break;
                }

                matches.Add(match);

                // 抑制已检测区域
                SuppressOverlappingRegion(scoreMap, width, height, match, maxOverlap);
            }

            return new MultiMatchResult { Matches = matches };
        }

        /// <summary>
        /// 找到最佳匹配位置
        /// </summary>
        private MatchResult? FindBestMatch(byte[] searchImage, int width, int height)
        {
            // The lowest SAD wins, and ties keep the first position in row-major order. If the
            // template is larger than the image, no position is tried and bestSad stays at
            // MaxValue.
            double bestSad = double.MaxValue;
            int bestX = 0, bestY = 0;

            for (int y = 0; y <= height - _templateHeight; y++)
            {
                for (int x = 0; x <= width - _templateWidth; x++)
                {
                    double sad = ComputeSad(searchImage, width, x, y);

                    if (sad < bestSad)
                    {
                        bestSad = sad;
                        bestX = x;
                        bestY = y;
                    }
                }
            }

            // 归一化SAD分数
            double maxSad = _templateWidth * _templateHeight * 255.0;
            double normalizedScore = 1.0 - (bestSad / maxSad);

            // X and Y give the template centre, not its corner; a top-left of (3, 4) with an 8x6
            // template reports (7, 7).
            return new MatchResult
            {
                X = bestX + _templateWidth / 2.0,
                Y = bestY + _templateHeight / 2.0,
                Angle = 0,
                Scale = 1.0,
                Score = normalizedScore
            };
        }

        /// <summary>
        /// 计算SAD
        /// </summary>
        private double ComputeSad(byte[] searchImage, int searchWidth, int offsetX, int offsetY)
        {
            if (_templateData == null)
                return double.MaxValue;

            double sad = 0;

            for (int y = 0; y < _templateHeight; y++)
            {
                for (int x = 0; x < _templateWidth; x++)
                {
                    int templateIdx = y * _templateWidth + x;
                    int searchIdx = (offsetY + y) * searchWidth + (offsetX + x);

                    sad += Math.Abs(_templateData[templateIdx] - searchImage[searchIdx]);
                }
            }

            return sad;
        }

        /// <summary>
        /// 计算整个图像的SAD分数图
        /// </summary>
        private double[,] ComputeScoreMap(byte[] searchImage, int width, int height)
        {
            var scoreMap = new double[height - _templateHeight + 1, width - _templateWidth + 1];
            double maxSad = _templateWidth * _templateHeight * 255.0;

            for (int y = 0; y <= height - _templateHeight; y++)
            {
                for (int x = 0; x <= width - _templateWidth; x++)
                {
                    double sad = ComputeSad(searchImage, width, x, y);
                    scoreMap[y, x] = 1.0 - (sad / maxSad);
                }
            }

            return scoreMap;
        }

        /// <summary>
        /// 在分数图中找到峰值
        /// </summary>
        private MatchResult? FindPeakInScoreMap(double[,] scoreMap, int width, int height)
        {
            double bestScore = -1.0;
            int bestX = 0, bestY = 0;
            int mapHeight = scoreMap.GetLength(0);
            int mapWidth = scoreMap.GetLength(1);

            for (int y = 0; y < mapHeight; y++)
            {
                for (int x = 0; x < mapWidth; x++)
                {
                    if (scoreMap[y, x] > bestScore)
                    {
                        bestScore = scoreMap[y, x];
                        bestX = x;
                        bestY = y;
                    }
                }
            }

            if (bestScore < 0)
                return null;

            return new MatchResult
            {
                X = bestX + _templateWidth / 2.0,
                Y = bestY + _templateHeight / 2.0,
                Angle = 0,
                Scale = 1.0,
                Score = bestScore
            };
        }

        /// <summary>
        /// 抑制重叠区域
        /// </summary>
        private void SuppressOverlappingRegion(double[,] scoreMap, int width, int height,
            MatchResult match, double maxOverlap)
        {
            // Subtracting half the template size turns the reported centre back into the integer
            // map cell of its top-left corner.
            int peakX = (int)(match.X - _templateWidth / 2.0);
            int peakY = (int)(match.Y - _templateHeight / 2.0);

            // The blanked box is (1 - maxOverlap) of the template size, centred on the match.
            // Example: a 40-pixel template with maxOverlap 0.5 clears 21 cells, from peakX-10 to
            // peakX+10. Up to maxOverlap 1 the peak cell itself is cleared, so it is not found again.
            int suppressW = (int)(_templateWidth * (1 - maxOverlap));
            int suppressH = (int)(_templateHeight * (1 - maxOverlap));

            // The box is clipped to the map, so a peak near an edge clears only the part that lies
            // inside it.
            int startX = Math.Max(0, peakX - suppressW / 2);
            int endX = Math.Min(scoreMap.GetLength(1), peakX + suppressW / 2 + 1);
            int startY = Math.Max(0, peakY - suppressH / 2);
            int endY = Math.Min(scoreMap.GetLength(0), peakY + suppressH / 2 + 1);

            for (int y = startY; y < endY; y++)
            {
                for (int x = startX; x < endX; x++)
                {
                    scoreMap[y, x] = -1.0;
                }
            }
        }
    }

    /// <summary>
    /// 亚像素精度定位增强
    /// </summary>
    public static class SubPixelRefinement
    {
        /// <summary>
        /// 使用二次插值精确定位匹配位置
        /// </summary>
        public static MatchResult? RefineMatchPosition(byte[] searchImage, int width, int height,
            MatchResult coarseMatch, byte[] templateData, int templateWidth, int templateHeight)
        {
            // This is the top-left corner of the coarse match, not the centre.
            int topLeftX = (int)(coarseMatch.X - templateWidth / 2.0);
            int topLeftY = (int)(coarseMatch.Y - templateHeight / 2.0);

            if (topLeftX <= 0 || topLeftX >= width - templateWidth - 1 ||
                topLeftY <= 0 || topLeftY >= height - templateHeight - 1)
            {
                return coarseMatch;
            }

            // 计算中心及上下左右相邻位置的NCC分数
            double scoreCenter = ComputeNccScore(searchImage, width, templateData, templateWidth, templateHeight, topLeftX, topLeftY);
            // Left and right are the cells at -1 and +1 in x, while up and down are the cells at -1
            // and +1 in y.
            double scoreLeft = ComputeNccScore(searchImage, width, templateData, templateWidth, templateHeight, topLeftX - 1, topLeftY);
            double scoreRight = ComputeNccScore(searchImage, width, templateData, templateWidth, templateHeight, topLeftX + 1, topLeftY);
            double scoreUp = ComputeNccScore(searchImage, width, templateData, templateWidth, templateHeight, topLeftX, topLeftY - 1);
            double scoreDown = ComputeNccScore(searchImage, width, templateData, templateWidth, templateHeight, topLeftX, topLeftY + 1);

            // 二次插值求偏移
            double dx = ParabolicInterpolation(scoreLeft, scoreCenter, scoreRight);
            double dy = ParabolicInterpolation(scoreUp, scoreCenter, scoreDown);

            return new MatchResult
            {
                X = topLeftX + templateWidth / 2.0 + dx,
                Y = topLeftY + templateHeight / 2.0 + dy,
                Angle = coarseMatch.Angle,
                Scale = coarseMatch.Scale,
                Score = coarseMatch.Score
            };
        }

        private static double ParabolicInterpolation(double left, double center, double right)
        {
            // This is the vertex of the parabola through (-1, left), (0, center), (1, right).
            // Example: 0.8, 1.0, 0.9 gives (0.9 - 0.8) / (2 * 0.3) ≈ 0.167, toward the higher right.
            double denominator = 2.0 * (2.0 * center - left - right);
            // When the curvature is near zero, as in a flat neighbourhood, no shift is applied,
            // which avoids dividing by almost nothing.
            if (Math.Abs(denominator) < 1e-6)
                return 0;
            return (right - left) / denominator;
        }

        /// <summary>
        /// Zero-mean normalised cross-correlation in the range -1 to 1: the covariance divided by n
        /// times the two population standard deviations, where n is the template length and must
        /// equal templateWidth*templateHeight. A flat template or window returns 0, since the
        /// correlation has no value there. Example: a window equal to twice the template plus 10
        /// scores 1.
        /// </summary>
        private static double ComputeNccScore(byte[] searchImage, int searchWidth,
            byte[] templateData, int templateWidth, int templateHeight, int offsetX, int offsetY)
        {
            double meanT = 0, meanS = 0;
            foreach (var t in templateData) meanT += t;
            for (int y = 0; y < templateHeight; y++)
            {
                for (int x = 0; x < templateWidth; x++)
                {
                    int searchIdx = (offsetY + y) * searchWidth + (offsetX + x);
                    meanS += searchImage[searchIdx];
                }
            }
            meanT /= templateData.Length;
            meanS /= templateData.Length;

            double covTS = 0, varT = 0, varS = 0;
            for (int y = 0; y < templateHeight; y++)
            {
                for (int x = 0; x < templateWidth; x++)
                {
                    int tIdx = y * templateWidth + x;
                    int sIdx = (offsetY + y) * searchWidth + (offsetX + x);
                    double t = templateData[tIdx] - meanT;
                    double s = searchImage[sIdx] - meanS;
                    covTS += t * s;
                    varT += t * t;
                    varS += s * s;
                }
            }

            double stdT = Math.Sqrt(varT / templateData.Length);
            double stdS = Math.Sqrt(varS / templateData.Length);

            if (stdT < 1e-6 || stdS < 1e-6)
                return 0;

            return covTS / (templateData.Length * stdT * stdS);
        }
    }
}
