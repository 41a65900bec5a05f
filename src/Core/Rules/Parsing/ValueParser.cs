/*
 * Converts loosely typed rule values into numbers, booleans and enum members, using the invariant
 * culture so that '.' is the decimal point whatever the machine locale is. TryToDouble reports
 * failure through its return value. The other methods hand back the caller's fallback when the
 * text cannot be read. The methods share no state.
 */
using System.Globalization;

namespace BRAVANIA.Core.Rules.Parsing;

/// <summary>
/// 规则短 id / 字符串数值统一解析（与 WF 旧行为对齐）。
/// </summary>
public static class ValueParser
{
    /// <summary>
    /// 从 <see cref="object"/> 解析为 double（INV 描述值等）。
    /// </summary>
    public static bool TryToDouble(object? value, out double number)
    {
        // Set before any return, so a failed conversion leaves number at 0.
        number = 0;
        if (value is null)
        {
            return false;
        }

        // The listed numeric types are widened directly, and bool maps to 1 or 0.
        switch (value)
        {
            case double d:
                number = d;
                return true;
            case float f:
                number = f;
                return true;
            case int i:
                number = i;
                return true;
            case long l:
                number = l;
                return true;
            case decimal m:
                number = (double)m;
                return true;
            case bool b:
                number = b ? 1 : 0;
                return true;
            default:
            {
                // Every other type, strings included, is turned into its invariant text and parsed
                // with NumberStyles.Float. That style accepts a sign, a decimal point and an
                // exponent but no thousands separator, so "1e3" gives 1000 while "1,000" fails.
                string? text = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return false;
                }

                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
        }
    }

    /// <summary>
    /// Null or unparsable text returns fallback; the same Float rules as TryToDouble apply.
    /// </summary>
    public static double ParseDouble(string? text, double fallback)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : fallback;

    /// <summary>
    /// Only whole numbers are accepted, so "12.0" returns fallback.
    /// </summary>
    public static int ParseInt(string? text, int fallback)
        => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : fallback;

    /// <summary>兼容 1/0、true/false、on/off、yes/no。</summary>
    public static bool ParseBool(object? value, bool fallback = false)
    {
        if (value is null)
        {
            return fallback;
        }

        if (value is bool typed)
        {
            return typed;
        }

        // The text is trimmed and compared ignoring case, so " Yes " is true, while an unlisted
        // word such as "2" returns fallback.
        string? text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return fallback;
        }

        if (string.Equals(text, "1", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "on", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(text, "0", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "no", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "off", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return fallback;
    }

    /// <summary>解析枚举：先按数字映射（经 numericFallback），再按英文名解析。</summary>
    public static T ParseEnum<T>(string? text, T fallback, Func<int, T>? numericFallback = null)
        where T : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return fallback;
        }

        // Numeric text takes priority. When numericFallback is given, its result is returned
        // unchecked. Otherwise the number must be a declared value: for ComparisonOperator "3"
        // gives Less and "9" gives fallback.
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            if (numericFallback is not null)
            {
                return numericFallback(numeric);
            }

            return Enum.IsDefined(typeof(T), numeric) ? (T)Enum.ToObject(typeof(T), numeric) : fallback;
        }

        // The name is matched ignoring case, so "greaterorequal" gives GreaterOrEqual. IsDefined
        // keeps parsed values that match no declared member from being returned.
        return Enum.TryParse(text, ignoreCase: true, out T value) && Enum.IsDefined(typeof(T), value)
            ? value
            : fallback;
    }
}
