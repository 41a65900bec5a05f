/*
 * Defines the models for variable values, edges and structure changes, and converts raw values
 * into the shape each VarType expects. ConvertValue is the entry point. A null input becomes the
 * type's default. The primitive types go through lenient parsers that fall back to zero or false
 * instead of throwing. Vision values are taken as they are, read from a JToken, or deserialized
 * from JSON text. IsVisionType names the same fifteen types that ConvertValue routes to
 * ToVisionValue, and the descriptor and list-item records carry display data for type pickers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRAVANIA.Vision.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRAVANIA.Variable.Models
{
    /// <summary>
    /// Wraps the name of a write source, and ToString returns that name unchanged so it can be
    /// logged or compared as text.
    /// </summary>
    public readonly record struct WriteOrigin(string Source)
    {
        public override string ToString() => Source;
    }

    /// <summary>
    /// 路径级变量事件；Path 为 Root.Definition 点路径
    /// </summary>
    public readonly record struct VariableEdge(string Path, object? Value, VarQuality Quality, DateTime Timestamp, long Version);

    public sealed class VariableBatch
    {
        /// <summary>
        /// Defaults to an empty array, so a batch built without changes can be enumerated without a
        /// null check.
        /// </summary>
        public IReadOnlyList<VariableEdge> Changes { get; init; } = Array.Empty<VariableEdge>();

        public long Version { get; init; }
    }

    /// <summary>
    /// 变量结构变更
    /// </summary>
    public sealed class VariableStructureChange
    {
        public VariableStructureChangeKind Kind { get; set; }

        public string Path { get; set; } = string.Empty;

        public VariableDefinition? Definition { get; set; }
    }

    public sealed class VariableStructureChangeSet
    {
        public long Version { get; set; }

        public IReadOnlyList<VariableStructureChange> Changes { get; set; } = Array.Empty<VariableStructureChange>();

        /// <summary>
        /// Computed on each read: a set counts as a reset if any one of its changes has the Reset
        /// kind, whatever other changes it also holds.
        /// </summary>
        public bool IsReset => Changes.Any(change => change.Kind == VariableStructureChangeKind.Reset);
    }

    public static class VariableValueConverter
    {
        /// <summary>
        /// Only the five primitive types have a non-null default; vision types and any other value
        /// give null.
        /// </summary>
        public static object? GetDefaultValue(VarType type) => type switch
        {
            VarType.Bool => false,
            VarType.Int => 0,
            VarType.Long => 0L,
            VarType.Double => 0.0,
            VarType.String => string.Empty,
            _ => null
        };

        public static object? ConvertValue(VarType type, object? value)
        {
            if (value is null)
            {
                // Because of this early return, the converters below are never called with null
                // and can assume a non-null value.
                return GetDefaultValue(type);
            }

            // A type with no arm here passes the value through unconverted. String uses ToString,
            // so the number 3 becomes "3".
            return type switch
            {
                VarType.Bool => ToBool(value),
                VarType.Int => ToInt(value),
                VarType.Long => ToLong(value),
                VarType.Double => ToDouble(value),
                VarType.String => value.ToString() ?? string.Empty,
                VarType.Image => ToVisionValue<CapturedImage>(value),
                VarType.Region => ToVisionValue<VisionRegion>(value),
                VarType.VisionPoint => ToVisionValue<VisionPoint>(value),
                VarType.VisionRect => ToVisionValue<VisionRect>(value),
                VarType.VisionCircle => ToVisionValue<VisionCircle>(value),
                VarType.VisionRotatedRect => ToVisionValue<VisionRotatedRect>(value),
                VarType.MatchResult => ToVisionValue<MatchResult>(value),
                VarType.MultiMatchResult => ToVisionValue<MultiMatchResult>(value),
                VarType.LineResult => ToVisionValue<LineResult>(value),
                VarType.CircleResult => ToVisionValue<CircleResult>(value),
                VarType.EllipseResult => ToVisionValue<EllipseResult>(value),
                VarType.DistanceResult => ToVisionValue<DistanceResult>(value),
                VarType.OcrResult => ToVisionValue<OcrResult>(value),
                VarType.BarcodeResult => ToVisionValue<BarcodeResult>(value),
                VarType.MultiBarcodeResult => ToVisionValue<MultiBarcodeResult>(value),
                _ => value
            };
        }

        /// <summary>
        /// Must stay in step with the vision arms of ConvertValue; both list the same fifteen
        /// types.
        /// </summary>
        public static bool IsVisionType(VarType type) => type switch
        {
            VarType.Image or VarType.Region or VarType.VisionPoint or VarType.VisionRect or VarType.VisionCircle or VarType.VisionRotatedRect or VarType.MatchResult or VarType.MultiMatchResult or VarType.LineResult or VarType.CircleResult or VarType.EllipseResult or VarType.DistanceResult or VarType.OcrResult or VarType.BarcodeResult or VarType.MultiBarcodeResult => true,
            _ => false
        };

        private static bool ToBool(object value)
        {
            if (value is bool b) return b;
            var s = value.ToString();
            if (bool.TryParse(s, out var parsed)) return parsed;
            // Numeric text counts as true when it is non-zero, so "1" gives true and "0.0" gives
            // false; this parse uses the current culture. Any other text gives false.
            if (double.TryParse(s, out var d)) return d != 0;
            return false;
        }

        /// <summary>
        /// Casts are unchecked: a long outside the int range wraps, and a double or float is
        /// truncated toward zero, e.g. 2.9 gives 2. Text that does not parse gives 0.
        /// </summary>
        private static int ToInt(object value)
        {
            if (value is int i) return i;
            if (value is long l) return (int)l;
            if (value is double d) return (int)d;
            if (value is float f) return (int)f;
            if (value is short s) return s;
            return int.TryParse(value.ToString(), out var parsed) ? parsed : 0;
        }

        private static long ToLong(object value)
        {
            if (value is long l) return l;
            if (value is int i) return i;
            // Double and float are truncated toward zero, so -2.7 gives -2. Other types, such as
            // short, go through text parsing, where text with a fraction like "2.5" fails and
            // gives 0.
            if (value is double d) return (long)d;
            if (value is float f) return (long)f;
            return long.TryParse(value.ToString(), out var parsed) ? parsed : 0L;
        }

        private static double ToDouble(object value)
        {
            if (value is double d) return d;
            if (value is float f) return f;
            if (value is int i) return i;
            if (value is long l) return l;
            var s = value.ToString()?.Trim() ?? string.Empty;
            // Invariant culture is tried first, so "1.5" always reads as 1.5. NumberStyles.Float
            // allows no thousands separator, so "1,5" fails here and falls to the current culture.
            // There it reads as 1.5 only if that culture uses a comma as decimal separator, and
            // otherwise gives 0.0.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var invariant)) return invariant;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var current) ? current : 0.0;
        }

        private static object? ToVisionValue<T>(object value)
        {
            // A value that already has the target type is returned as it is, with no validation.
            if (value is T direct)
            {
                return direct;
            }

            if (value is JToken token)
            {
                // A JToken is mapped with Json.NET's default serializer, and a null result, such
                // as one from a JSON null token, falls back to the type default.
                var objectValue = token.ToObject<T>();
                return objectValue is null ? GetDefaultValueForVision<T>() : objectValue;
            }

            if (value is string text)
            {
                var trimmed = text.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    return GetDefaultValueForVision<T>();
                }

                // Only text that starts like a JSON object or array is deserialized. Invalid JSON
                // is not caught here, so the parser's exception reaches the caller.
                if (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal))
                {
                    var deserialized = JsonConvert.DeserializeObject<T>(trimmed);
                    return deserialized is null ? GetDefaultValueForVision<T>() : deserialized;
                }
            }

            // Every other input, including non-JSON text and values of an unrelated type, yields
            // the type default rather than an error.
            return GetDefaultValueForVision<T>();
        }

        private static object? GetDefaultValueForVision<T>()
        {
            // For a reference type this is null; for a value type it is the boxed default
            // instance, so the result is not always null.
            T? value = default;
            return value is null ? null : value;
        }
    }

    /// <summary>
    /// 变量类型展示分类信息
    /// </summary>
    public sealed record VariableTypeCategoryInfo
    {
        public required string CategoryId { get; init; }
        public required string DisplayName { get; init; }
        public int SortOrder { get; init; }
    }

    /// <summary>
    /// 变量类型描述符
    /// </summary>
    public sealed record VariableTypeDescriptor
    {
        public required string TypeId { get; init; }

        public VarType? VarType { get; init; }

        public string DisplayName { get; init; }

        public string Category { get; init; }

        public int SortOrder { get; init; }

        public string OwnerPluginId { get; init; }

        public string ResolveDisplayName()
        {
            // A blank or whitespace-only display name falls back to TypeId; otherwise the trimmed
            // name is used, so " Camera " gives "Camera".
            return !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName.Trim() : TypeId;
        }
    }

    /// <summary>
    /// 变量类型列表项（用于下拉展示）
    /// </summary>
    public sealed record VariableTypeListItem
    {
        /// <summary>
        /// 类型标识（与 <see cref="VariableTypeDescriptor.TypeId"/> 对齐）
        /// </summary>
        public required string TypeId { get; init; }

        /// <summary>
        /// 展示名称
        /// </summary>
        public required string DisplayName { get; init; }

        /// <summary>
        /// VarType 枚举（可为 null）
        /// </summary>
        public VarType? VarType { get; init; }
    }
}
