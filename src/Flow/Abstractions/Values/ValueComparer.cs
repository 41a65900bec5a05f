/*
 * Compares two values with an operator string under a VarType. It reports whether they match, or
 * gives an error message when the operator does not suit the type. Nulls are handled first. Int,
 * Long and Double are compared numerically, with a tolerance only for Double. Bool and every other
 * type allow only equality operators. Each non-null operand is converted with
 * VariableValueConverter to the requested type before the comparison.
 */
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Flow.Abstractions.Values;

/// <summary>
/// IsSuccess is true whenever no error message was given, so a plain mismatch has IsMatched false
/// and IsSuccess true.
/// </summary>
public readonly struct ValueComparisonResult
{
    public ValueComparisonResult(bool isMatched, string? errorMessage = null)
    {
        IsMatched = isMatched;
        ErrorMessage = errorMessage;
    }

    public bool IsMatched { get; }
    public string? ErrorMessage { get; }
    public bool IsSuccess => ErrorMessage is null;
}

/// <summary>
/// Shared value comparison.
/// </summary>
public static class ValueComparer
{
    public static ValueComparisonResult Compare(object? left, object? right, string op, VarType type, double tolerance = 0.0001)
    {
        // If either side is null, the type is ignored. "==" matches only when both sides are null.
        // "!=" uses ReferenceEquals, so it is true when exactly one side is null and false when
        // both are. Any other operator gives false with no error.
        if (left is null || right is null)
        {
            return op switch
            {
                "==" or "=" => new ValueComparisonResult(left is null && right is null),
                "!=" or "<>" => new ValueComparisonResult(!ReferenceEquals(left, right)),
                _ => new ValueComparisonResult(false)
            };
        }

        return type switch
        {
            VarType.Int or VarType.Long or VarType.Double => CompareNumbers(left, right, op, type, tolerance),
            VarType.Bool => CompareBool(left, right, op),
            _ => CompareString(left, right, op)
        };
    }

    private static ValueComparisonResult CompareNumbers(object left, object right, string op, VarType type, double tolerance)
    {
        // Each side goes through ConvertValue for the declared type and is then widened to double.
        var l = ToDouble(left, type);
        var r = ToDouble(right, type);
        // A double holds a long exactly only up to 2^53, so Long is compared as long: l becomes the
        // sign of the comparison and r zero.
        if (type == VarType.Long)
            (l, r) = (((long)VariableValueConverter.ConvertValue(type, left)!)
                .CompareTo((long)VariableValueConverter.ConvertValue(type, right)!), 0);
        // Tolerance applies only to Double, and a negative tolerance is clamped to 0; Int and Long
        // need exact equality. For example, Double 1.00005 against 1.0 is equal with the default
        // 0.0001, but not with tolerance 0.
        var realTolerance = type == VarType.Double ? Math.Max(tolerance, 0) : 0;

        // For Long, l holds the sign and r is 0, so 5 against 9 gives l = -1 and "<" is true.
        // Ordering operators ignore tolerance, and an unknown operator gives false without an
        // error.
        return op switch
        {
            "==" or "=" => new ValueComparisonResult(Math.Abs(l - r) <= realTolerance),
            "!=" or "<>" => new ValueComparisonResult(Math.Abs(l - r) > realTolerance),
            ">" => new ValueComparisonResult(l > r),
            "<" => new ValueComparisonResult(l < r),
            ">=" => new ValueComparisonResult(l >= r),
            "<=" => new ValueComparisonResult(l <= r),
            _ => new ValueComparisonResult(false)
        };
    }

    private static ValueComparisonResult CompareBool(object left, object right, string op)
    {
        // Operators other than equality return not matched with an error message, which makes
        // IsSuccess false.
        if (op is not ("==" or "=" or "!=" or "<>"))
            return new ValueComparisonResult(false, "布尔变量仅支持 = 和 != 比较");

        var l = (bool)VariableValueConverter.ConvertValue(VarType.Bool, left)!;
        var r = (bool)VariableValueConverter.ConvertValue(VarType.Bool, right)!;
        return new ValueComparisonResult(op is "==" or "=" ? l == r : l != r);
    }

    private static ValueComparisonResult CompareString(object left, object right, string op)
    {
        if (op is not ("==" or "=" or "!=" or "<>"))
            return new ValueComparisonResult(false, "字符串仅支持 = 和 != 比较");

        // A null conversion becomes the empty string. C# string == is ordinal and case-sensitive,
        // so "A" does not equal "a".
        var l = VariableValueConverter.ConvertValue(VarType.String, left)?.ToString() ?? string.Empty;
        var r = VariableValueConverter.ConvertValue(VarType.String, right)?.ToString() ?? string.Empty;
        return new ValueComparisonResult(op is "==" or "=" ? l == r : l != r);
    }

    /// <summary>
    /// Other VarTypes give 0, but CompareNumbers is only reached for Int, Long and Double, and for
    /// Long its exact comparison replaces these doubles.
    /// </summary>
    private static double ToDouble(object value, VarType type)
    {
        return type switch
        {
            VarType.Int => (int)VariableValueConverter.ConvertValue(type, value)!,
            VarType.Long => (long)VariableValueConverter.ConvertValue(type, value)!,
            VarType.Double => (double)VariableValueConverter.ConvertValue(type, value)!,
            _ => 0
        };
    }
}
