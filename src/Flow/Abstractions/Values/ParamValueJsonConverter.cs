/*
 * Serializes flow parameter values and ResourceRef to JSON objects tagged with "$kind" and reads
 * them back. WriteJson picks one object shape per runtime type. ReadJson switches on the tag and
 * uses a default for each missing field. Resources use lowercase "kind" and "id" keys in both
 * directions, also when nested as a variable reference's Ref. Unrecognized values are written as
 * None, and an unknown or missing tag reads back as ParamValue.None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRAVANIA.Core.Resources;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Flow.Abstractions.Values;

/// <summary>
/// 节点参数值的 JSON 形式：带 "$kind" 标记，保存再加载后仍是同一种参数值。
/// 资源写为 {"$kind":"Resource","kind":"&lt;ResourceKind&gt;","id":"&lt;guid&gt;"}，即 FlowResourceReferenceScanner 读取的形式；
/// <see cref="ResourceRef"/> 本身也写读为这一形式。
/// </summary>
public sealed class ParamValueJsonConverter : JsonConverter
{
    /// <summary>
    /// Nullable&lt;ResourceRef&gt; is unwrapped, so ResourceRef? properties also use this
    /// converter.
    /// </summary>
    public override bool CanConvert(Type objectType)
        => typeof(ParamValue).IsAssignableFrom(objectType) || (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(ResourceRef);

    /// <summary>
    /// Enum fields are written by name, and ReadJson parses them case-insensitively; a literal's
    /// value goes through the caller's serializer so its settings apply.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // Other property names follow the C# properties, so the scanner reports the same locations
        // for a loaded value as for the object itself.
        JObject obj = value switch
        {
            ResourceValue r => WriteResource(r.Ref),
            ResourceRef r => WriteResource(r),
            VarRef v => new JObject
            {
                ["$kind"] = "Var", ["Ref"] = WriteResource(v.Ref), ["Path"] = v.Path, ["VarType"] = v.VarType.ToString()
            },
            LiteralValue l => new JObject
            {
                ["$kind"] = "Literal", ["Type"] = l.Type.ToString(),
                ["Value"] = l.Value is null ? JValue.CreateNull() : JToken.FromObject(l.Value, serializer)
            },
            NodeOutRef n => new JObject { ["$kind"] = "NodeOut", ["NodeId"] = n.NodeId, ["PortName"] = n.PortName },
            ExpressionValue e => new JObject { ["$kind"] = "Expression", ["Text"] = e.Text },
            _ => new JObject { ["$kind"] = "None" }
        };
        obj.WriteTo(writer);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A JSON null reads as null, whether the target is a ParamValue or a nullable ResourceRef.
        if (reader.TokenType == JsonToken.Null) return null;

        var obj = JObject.Load(reader);
        switch ((string?)obj["$kind"])
        {
            case "Resource":
                // The same Resource object becomes a ResourceValue when a ParamValue is requested
                // and a bare ResourceRef otherwise.
                return typeof(ParamValue).IsAssignableFrom(objectType) ? ResourceValue.Of(ReadResource(obj)) : ReadResource(obj);
            case "Var":
                // A missing Ref reads as default, whose Guid.Empty id makes IsEmpty true; a
                // missing VarType falls back to String.
                return new VarRef
                {
                    Ref = obj["Ref"] is JObject r ? ReadResource(r) : default,
                    Path = (string?)obj["Path"] ?? string.Empty,
                    VarType = Enum.Parse<VarType>((string?)obj["VarType"] ?? nameof(VarType.String), true)
                };
            case "Literal":
                // A missing Type means String, and a JSON null value stays null without
                // conversion.
                var type = Enum.Parse<VarType>((string?)obj["Type"] ?? nameof(VarType.String), true);
                var raw = obj["Value"]?.ToObject<object?>(serializer);
                // Numbers come back as long or double; the literal's own type restores int and the like.
                return LiteralValue.Of(type, raw is null ? null : VariableValueConverter.ConvertValue(type, raw));
            case "NodeOut":
                // A missing NodeId reads as Guid.Empty and a missing PortName as "Out".
                return new NodeOutRef { NodeId = (Guid?)obj["NodeId"] ?? Guid.Empty, PortName = (string?)obj["PortName"] ?? "Out" };
            case "Expression":
                return new ExpressionValue { Text = (string?)obj["Text"] ?? string.Empty };
            default:
                // An unknown or missing "$kind", including "None", reads back as ParamValue.None.
                return ParamValue.None;
        }
    }

    private static JObject WriteResource(ResourceRef resource)
        => new() { ["$kind"] = "Resource", ["kind"] = resource.Kind.ToString(), ["id"] = resource.Id };

    /// <summary>
    /// A missing kind reads as Module and a missing id as Guid.Empty. A kind name that matches no
    /// ResourceKind member makes Enum.Parse throw.
    /// </summary>
    private static ResourceRef ReadResource(JObject obj)
        => new(Enum.Parse<ResourceKind>((string?)obj["kind"] ?? nameof(ResourceKind.Module), true), (Guid?)obj["id"] ?? Guid.Empty);
}
