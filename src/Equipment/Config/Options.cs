/*
 * Configuration object model marked with ConfigPath "Equipment". Equipment holds stations.
 * Stations hold modules and flow references, modules hold components, and components hold hardware
 * and functional slots. The renamed members carry attributes for both Newtonsoft and
 * System.Text.Json, so both serializers use the same JSON names. Open-ended settings are kept as
 * JsonElement dictionaries.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using BRAVANIA.Core.Config;

namespace BRAVANIA.Equipment.Config;

[ConfigPath("Equipment")]
public sealed class EquipmentOptions
{
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public List<StationOptions> Stations { get; set; } = [];
}

public sealed class StationOptions
{
    public string Key { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public List<ModuleOptions> Modules { get; set; } = [];

    public List<FlowRefOptions> FlowRefs { get; set; } = [];
}

public sealed class ModuleOptions
{
    public string? TemplateId { get; set; }

    public Guid Id { get; set; } = Guid.Empty;

    public string Key { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// JsonElement values hold raw JSON for consumers to interpret later.
    /// </summary>
    public Dictionary<string, JsonElement> Parameters { get; set; } = [];

    /// <summary>
    /// Both serializers read and write this list under "units", not "components".
    /// </summary>
    [JsonProperty("units")]
    [JsonPropertyName("units")]
    public List<ComponentOptions> Components { get; set; } = [];
}

public sealed class ComponentOptions
{
    public string Name { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;

    public List<HardwareSlotOptions> HardwareSlots { get; set; } = [];

    public List<FunctionalSlotOptions> FunctionalSlots { get; set; } = [];

    public Dictionary<string, JsonElement> Extra { get; set; } = [];
}

public sealed class HardwareSlotOptions
{
    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    public string Key { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// This attribute only affects System.Text.Json, which writes and reads the kind as its enum
    /// name.
    /// </summary>
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter<HardwareSlotKind>))]
    public HardwareSlotKind Kind { get; set; }

    public bool Required { get; set; }

    /// <summary>
    /// ComponentHardwareSlots reads this as a name for Tcp slots and as a non-negative integer for
    /// the other kinds it handles; null or blank means unbound.
    /// </summary>
    public string? BoundValue { get; set; }
}

public sealed class FunctionalSlotOptions
{
    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    public string Key { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter<FunctionalResourceKind>))]
    public FunctionalResourceKind Kind { get; set; }

    public bool Required { get; set; }

    public string? ModelId { get; set; }

    /// <summary>
    /// Bindings and Parameters stay as raw JSON keyed by name, the same way as module Parameters
    /// and component Extra.
    /// </summary>
    public Dictionary<string, JsonElement> Bindings { get; set; } = [];

    public Dictionary<string, JsonElement> Parameters { get; set; } = [];
}

public sealed class FlowRefOptions
{
    public Guid FlowId { get; set; }

    public string Category { get; set; } = string.Empty;
}
