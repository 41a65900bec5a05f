/*
 * Lets System.Text.Json read enum values written either as numbers or as names in any letter case,
 * and writes them back as text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRAVANIA.Json;

/// <summary>
/// 枚举 JSON 转换：读取时忽略大小写（也接受数字），写出枚举名。
/// </summary>
public sealed class CaseInsensitiveEnumConverter<T> : JsonConverter<T> where T : struct, Enum
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A numeric token is converted without checking that it names a defined member, so 7
        // becomes (T)7.
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt64(out var number))
        {
            return (T)Enum.ToObject(typeof(T), number);
        }

        var text = reader.GetString();
        if (Enum.TryParse<T>(text, ignoreCase: true, out var value))
        {
            return value;
        }

        throw new JsonException($"'{text}' is not a value of {typeof(T).Name}.");
    }

    /// <summary>
    /// value.ToString() gives the member name, the number for an undefined value, or
    /// comma-separated names for a flags combination.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString());
}
