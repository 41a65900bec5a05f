namespace BRAVANIA.Variable.Models;

using System;
using Newtonsoft.Json;

/// <summary>
/// Value object for variable path addressing. Carries optional
/// "global/" prefix handling and segment extraction helpers.
/// </summary>
[JsonConverter(typeof(VariablePathJsonConverter))]
public readonly struct VariablePath : IEquatable<VariablePath>
{
    /// <summary>
    /// Gets the normalized path string value.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="VariablePath"/> struct.
    /// </summary>
    /// <param name="value">The path string value.</param>
    public VariablePath(string value)
    {
        // Only surrounding whitespace is removed here; backslashes and leading or trailing slashes
        // stay, unlike Normalize.
        Value = value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Gets a value indicating whether this path is empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(this.Value);

    /// <summary>
    /// Returns the path string.
    /// </summary>
    /// <returns>The path string.</returns>
    public override string ToString() => this.Value;

    /// <summary>
    /// Determines whether this path equals another path.
    /// </summary>
    /// <param name="other">The other path to compare.</param>
    /// <returns>True if paths are equal (case-insensitive), otherwise false.</returns>
    public bool Equals(VariablePath other)
    {
        // Equality ignores case, so "Axis/X" and "axis/x" address the same variable.
        return string.Equals(this.Value, other.Value, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether this path equals another object.
    /// </summary>
    /// <param name="obj">The object to compare.</param>
    /// <returns>True if the object is an equal VariablePath, otherwise false.</returns>
    public override bool Equals(object? obj)
    {
        return obj is VariablePath path && this.Equals(path);
    }

    /// <summary>
    /// Gets the hash code for this path.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode()
    {
        // A default(VariablePath) has a null Value, which hashes to 0; the comparer must match
        // Equals so dictionary keys stay consistent.
        return this.Value != null 
            ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.Value) 
            : 0;
    }

    /// <summary>
    /// Determines equality of two paths.
    /// </summary>
    /// <param name="left">Left path.</param>
    /// <param name="right">Right path.</param>
    /// <returns>True if equal.</returns>
    public static bool operator ==(VariablePath left, VariablePath right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Determines inequality of two paths.
    /// </summary>
    /// <param name="left">Left path.</param>
    /// <param name="right">Right path.</param>
    /// <returns>True if not equal.</returns>
    public static bool operator !=(VariablePath left, VariablePath right)
    {
        return !left.Equals(right);
    }

    /// <summary>
    /// Converts a path to string.
    /// </summary>
    /// <param name="path">Path to convert.</param>
    /// <returns>Path string value.</returns>
    public static implicit operator string(VariablePath path) => path.Value;

    /// <summary>
    /// Converts a string to a path.
    /// </summary>
    /// <param name="value">String to convert.</param>
    /// <returns>New path.</returns>
    public static explicit operator VariablePath(string value) => new VariablePath(value);

    /// <summary>
    /// Gets an empty path instance.
    /// </summary>
    public static readonly VariablePath Empty = new VariablePath(string.Empty);

    /// <summary>
    /// Creates a path from a value.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <returns>New instance.</returns>
    public static VariablePath From(string value) => new VariablePath(value);

    /// <summary>
    /// Normalizes a path by trimming and normalizing separators.
    /// </summary>
    /// <param name="path">Path to normalize.</param>
    /// <returns>Normalized path.</returns>
    public static string Normalize(string path)
    {
        // Example: " \\global\\Axis\\X/ " becomes "global/Axis/X"; repeated slashes inside stay
        // until Segments drops empty entries.
        return (path ?? string.Empty).Trim().Replace('\\', '/').Trim('/');
    }

    /// <summary>
    /// Returns path segments split by '/', optionally stripping "global/" prefix.
    /// </summary>
    /// <param name="path">Path to split.</param>
    /// <param name="stripGlobalPrefix">Whether to strip the global prefix.</param>
    /// <returns>Segments array.</returns>
    public static string[] Segments(string path, bool stripGlobalPrefix = true)
    {
        var normalized = Normalize(path);
        if (normalized.Length == 0)
            return Array.Empty<string>();

        // RemoveEmptyEntries turns "a//b" into ["a", "b"].
        var segments = normalized.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Only a first segment of "global", in any case, is removed; "Axis/global/X" keeps it.
        if (stripGlobalPrefix && segments.Length > 0 &&
            string.Equals(segments[0], "global", StringComparison.OrdinalIgnoreCase))
        {
            // A path that is just "global" yields an empty array, the same as an empty path.
            var copy = new string[segments.Length - 1];
            Array.Copy(segments, 1, copy, 0, copy.Length);
            return copy;
        }

        return segments;
    }

    /// <summary>
    /// Extracts the group path (all segments except the leaf).
    /// </summary>
    /// <param name="path">Path to extract from.</param>
    /// <returns>Group path or null if single segment.</returns>
    public static string? ExtractGroupPath(string path)
    {
        // Example: "global/Axis/X/Pos" gives "Axis/X"; "global/Pos" gives null because the prefix
        // is stripped first.
        var segments = Segments(path);
        if (segments.Length <= 1)
            return null;
        // The group is rebuilt with "/" so backslash input comes back normalised.
        return string.Join("/", segments, 0, segments.Length - 1);
    }

    /// <summary>
    /// Extracts the leaf name (last segment).
    /// </summary>
    /// <param name="path">Path to extract from.</param>
    /// <returns>Leaf name or empty if none.</returns>
    public static string ExtractLeaf(string path)
    {
        var segments = Segments(path);
        // Example: "Axis\\X\\" gives "X"; empty, slash-only or bare "global" input gives an empty
        // string.
        return segments.Length == 0 ? string.Empty : segments[^1];
    }
}

/// <summary>
/// Stores the path as a plain JSON string instead of an object with a Value property.
/// </summary>
internal sealed class VariablePathJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(VariablePath);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        // JSON null reads as Empty, never as default, so Value is non-null after reading.
        if (reader.TokenType == JsonToken.Null)
            return VariablePath.Empty;

        // Non-string tokens such as numbers are converted to their text; the constructor then
        // trims it.
        return new VariablePath(Convert.ToString(reader.Value) ?? string.Empty);
    }

    public override void WriteJson(JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        // A default instance writes an empty string, not null.
        if (value is VariablePath path)
            writer.WriteValue(path.Value ?? string.Empty);
        else
            writer.WriteNull();
    }
}
