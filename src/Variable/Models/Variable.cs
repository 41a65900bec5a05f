/*
 * Holds a variable's current value, timestamp and quality, and converts loosely typed input into
 * the CLR value its VarType expects. ConvertValue is the entry point. Null input goes to
 * GetDefaultValue. Scalar types go to private To* helpers, which try direct type matches before
 * parsing text and fall back to zero or false. Vision types go to ToVisionValue, which accepts an
 * instance, a JSON token or JSON text. Types it does not recognize pass through unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace BRAVANIA.Variable.Models
{
    /// <summary>
    /// Adds runtime state to the inherited definition; the Path and Type used by ToString are not
    /// declared here and come from that base.
    /// </summary>
    public sealed class Variable : VariableDefinition
    {
        public object? Value { get; set; }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Starts as Uncertain until a caller assigns a quality; Timestamp likewise stays at
        /// DateTime's default until it is set.
        /// </summary>
        public VarQuality Quality { get; set; } = VarQuality.Uncertain;

        /// <summary>
        /// Gives the zero value for numeric types, false for Bool and an empty string for String;
        /// every vision type and any other type yields null.
        /// </summary>
        public static object? GetDefaultValue(VarType type)
        {
            return type switch
            {
                VarType.Bool => false,
                VarType.Int => 0,
                VarType.Long => 0L,
                VarType.Double => 0d,
                VarType.String => string.Empty,
                _ when IsVisionType(type) => null,
                _ => null
            };
        }

        /// <summary>
        /// Null input skips conversion and returns the type's default, so ConvertValue(VarType.Int,
        /// null) gives 0. Non-null input is dispatched by type, and a type not listed is returned
        /// as given, without conversion.
        /// </summary>
        public static object? ConvertValue(VarType type, object? value)
        {
            if (value == null)
                return GetDefaultValue(type);

            return type switch
            {
                VarType.Bool => ToBool(value),
                VarType.Int => ToInt(value),
                VarType.Long => ToLong(value),
                VarType.Double => ToDouble(value),
                VarType.String => value.ToString() ?? string.Empty,

                VarType.Image => ToVisionValue<Vision.Models.CapturedImage>(value),
                VarType.Region => ToVisionValue<Vision.Models.VisionRegion>(value),
                VarType.VisionPoint => ToVisionValue<Vision.Models.VisionPoint>(value),
                VarType.VisionRect => ToVisionValue<Vision.Models.VisionRect>(value),
                VarType.VisionCircle => ToVisionValue<Vision.Models.VisionCircle>(value),
                VarType.VisionRotatedRect => ToVisionValue<Vision.Models.VisionRotatedRect>(value),
                VarType.MatchResult => ToVisionValue<Vision.Models.MatchResult>(value),
                VarType.MultiMatchResult => ToVisionValue<Vision.Models.MultiMatchResult>(value),
                VarType.LineResult => ToVisionValue<Vision.Models.LineResult>(value),
                VarType.CircleResult => ToVisionValue<Vision.Models.CircleResult>(value),
                VarType.EllipseResult => ToVisionValue<Vision.Models.EllipseResult>(value),
                VarType.DistanceResult => ToVisionValue<Vision.Models.DistanceResult>(value),
                VarType.OcrResult => ToVisionValue<Vision.Models.OcrResult>(value),
                VarType.BarcodeResult => ToVisionValue<Vision.Models.BarcodeResult>(value),
                VarType.MultiBarcodeResult => ToVisionValue<Vision.Models.MultiBarcodeResult>(value),
                _ => value
            };
        }

        /// <summary>
        /// Lists the same fifteen types that ConvertValue routes through ToVisionValue.
        /// </summary>
        public static bool IsVisionType(VarType type)
        {
            return type is VarType.Image
                or VarType.Region
                or VarType.VisionPoint
                or VarType.VisionRect
                or VarType.VisionCircle
                or VarType.VisionRotatedRect
                or VarType.MatchResult
                or VarType.MultiMatchResult
                or VarType.LineResult
                or VarType.CircleResult
                or VarType.EllipseResult
                or VarType.DistanceResult
                or VarType.OcrResult
                or VarType.BarcodeResult
                or VarType.MultiBarcodeResult;
        }

        private static bool ToBool(object value)
        {
            if (value is bool b)
                return b;

            string s = value.ToString()!;
            if (bool.TryParse(s, out bool result))
                return result;

            // Numeric text counts as true when nonzero, so "1" and "2.5" give true and "0" gives
            // false; this parse uses the current culture. Text that is neither, such as "yes",
            // gives false.
            if (double.TryParse(s, out double d))
                return d != 0d;

            return false;
        }

        private static int ToInt(object value)
        {
            if (value is int i)
                return i;

            if (value is short sh)
                return sh;

            // The cast drops the fraction toward zero: 3.9 becomes 3 and -3.9 becomes -3.
            if (value is double d)
                return (int)d;

            if (value is float f)
                return (int)f;

            if (value is long l)
                return (int)l;

            // Other types are parsed from their text, so "3.5" fails integer parsing and yields 0,
            // not 3.
            if (int.TryParse(value.ToString(), out int result))
                return result;

            return 0;
        }

        private static long ToLong(object value)
        {
            if (value is long l)
                return l;

            if (value is int i)
                return i;

            if (value is double d)
                return (long)d;

            if (value is float f)
                return (long)f;

            // As in ToInt, text with a fraction or other non-integer text falls through to 0.
            if (long.TryParse(value.ToString(), out long result))
                return result;

            return 0;
        }

        private static double ToDouble(object value)
        {
            if (value is double d)
                return d;

            if (value is float f)
                return f;

            if (value is int i)
                return i;

            if (value is long l)
                return l;

            string text = value.ToString()?.Trim() ?? string.Empty;

            // Invariant culture is tried first, so "1.5" always reads as 1.5. NumberStyles.Float
            // allows no group separators, so "1,5" fails here and falls to the current culture,
            // where a comma-decimal culture reads it as 1.5.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                return result;

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
                return result;

            return 0d;
        }

        private static object? ToVisionValue<T>(object value)
        {
            // An instance that is already of type T is returned as is.
            if (value is T typed)
                return typed;

            // A JToken is mapped onto T, and a null result falls back to T's default.
            if (value is JToken json)
            {
                T? result = json.ToObject<T>();
                return result ?? GetDefaultValueForVision<T>();
            }

            if (value is string s)
            {
                string text = s.Trim();

                if (string.IsNullOrEmpty(text))
                    return GetDefaultValueForVision<T>();

                // Only text that looks like a JSON object or array is deserialized; any other
                // text, like any other unmatched input, yields the default.
                if (text.StartsWith("{", StringComparison.Ordinal)
                    || text.StartsWith("[", StringComparison.Ordinal))
                {
                    T? result = JsonConvert.DeserializeObject<T>(text);
                    return result ?? GetDefaultValueForVision<T>();
                }
            }

            return GetDefaultValueForVision<T>();
        }

        private static object? GetDefaultValueForVision<T>()
        {
            // Returns null for reference types and a boxed zero value when T is a struct.
            return default(T) != null ? default(T) : null;
        }

        /// <summary>
        /// Renders as path, value and type, for example "A.B = 12 (Int)".
        /// </summary>
        public override string ToString() => $"{Path} = {Value} ({Type})";
    }
}
