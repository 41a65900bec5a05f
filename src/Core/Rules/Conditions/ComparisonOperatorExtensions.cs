/*
 * Turns operator symbols from rule text into ComparisonOperator values and tests a current number
 * against a threshold with them. Parse maps the symbol, and Evaluate snaps a current value lying
 * within precision of the threshold onto it before comparing. Evaluate returns false for Unknown.
 */
using System;

namespace BRAVANIA.Core.Rules.Conditions;

/// <summary>
/// 各规则包 in-package 操作符枚举的共用解析与判定，避免各处 switch 重复。
/// </summary>
public static class ComparisonOperatorExtensions
{
    /// <summary>
    /// 把人类可读符号（>=、&lt;&gt;、==、`<` 等）解析为规则操作符；
    /// 不识别或空白返回 <see cref="ComparisonOperator.Unknown"/>。
    /// </summary>
    public static ComparisonOperator Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return ComparisonOperator.Unknown;
        }

        // Surrounding spaces are ignored, so " >= " gives GreaterOrEqual, while "=>" falls to
        // Unknown.
        return text.Trim() switch
        {
            ">=" => ComparisonOperator.GreaterOrEqual,
            ">" => ComparisonOperator.Greater,
            "<=" => ComparisonOperator.LessOrEqual,
            "<" => ComparisonOperator.Less,
            "==" or "=" => ComparisonOperator.Equal,
            "<>" or "!=" => ComparisonOperator.NotEqual,
            _ => ComparisonOperator.Unknown
        };
    }

    /// <summary>
    /// 用 <paramref name="precision"/> 做"双向吸附"的浮点比较：
    /// 当 |current − threshold| < precision 时把 current 直接吸附到 threshold，再做原比较。
    /// 这样可避免规则条件卡在阈值上方/下方震荡。
    /// </summary>
    public static bool Evaluate(this ComparisonOperator op, double current, double threshold, double precision = 0.001)
    {
        // With zero or negative precision no value could snap and Equal could never hold, so the
        // default is used instead.
        if (precision <= 0)
        {
            precision = 0.001;
        }

        // Example: threshold 10, current 9.9995, precision 0.001; the gap of 0.0005 is under
        // precision, so current becomes 10, making GreaterOrEqual true and Greater false.
        if (Math.Abs(current - threshold) < precision)
        {
            current = threshold;
        }

        return op switch
        {
            ComparisonOperator.Greater => current > threshold,
            ComparisonOperator.GreaterOrEqual => current >= threshold,
            ComparisonOperator.Less => current < threshold,
            ComparisonOperator.LessOrEqual => current <= threshold,
            ComparisonOperator.Equal => Math.Abs(current - threshold) < precision,
            ComparisonOperator.NotEqual => Math.Abs(current - threshold) >= precision,
            _ => false
        };
    }
}
