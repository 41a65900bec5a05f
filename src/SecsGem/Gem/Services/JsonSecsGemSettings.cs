/*
 * Reads the settings once in the constructor into one in-memory SettingsFile and serves every Load
 * call from it. Save and TryUpdate methods change that object and rewrite the file under the same
 * lock. When a section name is given, only that top-level property is read. Each write reads the
 * file again so that properties outside the section are kept. LoadOptions returns the held object
 * itself, so the lock covers only reading the reference.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// SECS/GEM settings kept in a JSON file, or in one section of it: { "Options": SecsGemOptions, "Connections": [...] }.
/// The definitions are the lists inside Options. A missing file reads as defaults with no
/// connection; every change is written back at once (other sections of the file are kept).
/// </summary>
public sealed class JsonSecsGemSettings : ISecsGemSettings
{
    /// <summary>
    /// Case-insensitive names and skipped comments let hand-edited files load. Enums are read and
    /// written as their names, and the output is indented.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly object _sync = new();
    private readonly string _path;
    private readonly string? _section;
    /// <summary>
    /// The single copy that every read and write goes through; it is never replaced after
    /// construction.
    /// </summary>
    private readonly SettingsFile _file;

    /// <param name="path">The JSON file.</param>
    /// <param name="section">The top-level section holding the settings; null for the whole file.</param>
    public JsonSecsGemSettings(string path, string? section = null)
    {
        // Stored as a full path, so later writes and GetDirectoryName work on the same location
        // even if the current directory changes.
        _path = Path.GetFullPath(path);
        _section = section;
        JsonNode? node = ReadFile();
        // A missing file, a missing section or a JSON null all give a new SettingsFile with
        // default Options and no connections. Unparsable JSON throws here from JsonNode.Parse.
        _file = (section is null ? node : node?[section])?.Deserialize<SettingsFile>(JsonOptions) ?? new SettingsFile();
    }

    public SecsGemOptions LoadOptions()
    {
        lock (_sync) return _file.Options;
    }

    public IReadOnlyList<SecsGemConnectionOptions> LoadConnectionOptions()
    {
        lock (_sync) return _file.Connections;
    }

    /// <summary>
    /// Ids match ignoring case; if two connections share an id the first one wins, and null means
    /// no match.
    /// </summary>
    public SecsGemConnectionOptions? LoadConnectionOptions(string connectionId)
        => LoadConnectionOptions().FirstOrDefault(connection => string.Equals(connection.ConnectionId, connectionId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Replaces the whole Options object, including every definition list, so the Load methods
    /// below return the new lists from then on.
    /// </summary>
    public void Save(SecsGemOptions options) => Change(file => file.Options = options);

    public void SaveConnectionOptions(IEnumerable<SecsGemConnectionOptions> connections)
        => Change(file => file.Connections = connections.ToList());

    /// <summary>
    /// Each of these reads through LoadOptions, so it always reflects the Options object that was
    /// last saved.
    /// </summary>
    public IReadOnlyList<SecsGemEventDefinition> LoadEventDefinitions() => LoadOptions().Events;

    public IReadOnlyList<SecsGemAlarmDefinition> LoadAlarmDefinitions() => LoadOptions().Alarms;

    public IReadOnlyList<SecsGemVariableDefinition> LoadVariableDefinitions() => LoadOptions().Variables;

    public IReadOnlyList<SecsGemReportDefinition> LoadReportDefinitions() => LoadOptions().Reports;

    public IReadOnlyList<SecsGemDataVariableDefinition> LoadDataVariableDefinitions() => LoadOptions().DataVariables;

    public IReadOnlyList<SecsGemEquipmentConstantDefinition> LoadEquipmentConstantDefinitions() => LoadOptions().EquipmentConstants;

    public IReadOnlyList<SecsGemBusinessEventMapping> LoadBusinessEventMappings() => LoadOptions().BusinessEventMappings;

    /// <summary>
    /// Returns false and writes nothing when the ecid is unknown or the value is null. Only the
    /// first definition with that id is changed, and the text is not checked against its type or
    /// bounds.
    /// </summary>
    public bool TryUpdateEquipmentConstantCurrentValue(uint ecid, string? currentValue)
    {
        lock (_sync)
        {
            var definition = _file.Options.EquipmentConstants.FirstOrDefault(item => item.EcId == ecid);
            if (definition is null || currentValue is null)
            {
                return false;
            }

            definition.CurrentValue = currentValue;
            Write();
            return true;
        }
    }

    /// <summary>
    /// Works like the equipment constant update but is keyed by Svid, and it writes the Value
    /// field.
    /// </summary>
    public bool TryUpdateVariableValue(uint svid, string? value)
    {
        lock (_sync)
        {
            var definition = _file.Options.Variables.FirstOrDefault(item => item.Svid == svid);
            if (definition is null || value is null)
            {
                return false;
            }

            definition.Value = value;
            Write();
            return true;
        }
    }

    /// <summary>
    /// Replaces the list wholesale; ToList runs inside the lock, so the caller's sequence is read
    /// while no other change can interleave.
    /// </summary>
    public void SaveAlarmDefinitions(IEnumerable<SecsGemAlarmDefinition> alarms) => Change(file => file.Options.Alarms = alarms.ToList());

    public void SaveReportDefinitions(IEnumerable<SecsGemReportDefinition> reports) => Change(file => file.Options.Reports = reports.ToList());

    public void SaveEventDefinitions(IEnumerable<SecsGemEventDefinition> events) => Change(file => file.Options.Events = events.ToList());

    public void SaveBusinessEventMappings(IEnumerable<SecsGemBusinessEventMapping> mappings)
        => Change(file => file.Options.BusinessEventMappings = mappings.ToList());

    /// <summary>
    /// Each overload replaces only the lists it takes; the other parts of Options keep their
    /// values.
    /// </summary>
    public void SaveDefinitions(
        IEnumerable<SecsGemVariableDefinition> variables,
        IEnumerable<SecsGemReportDefinition> reports,
        IEnumerable<SecsGemEventDefinition> events,
        IEnumerable<SecsGemAlarmDefinition> alarms)
        => Change(file =>
        {
            file.Options.Variables = variables.ToList();
            file.Options.Reports = reports.ToList();
            file.Options.Events = events.ToList();
            file.Options.Alarms = alarms.ToList();
        });

    public void SaveDefinitions(
        IEnumerable<SecsGemVariableDefinition> variables,
        IEnumerable<SecsGemReportDefinition> reports,
        IEnumerable<SecsGemEventDefinition> events,
        IEnumerable<SecsGemAlarmDefinition> alarms,
        IEnumerable<SecsGemDataVariableDefinition> dataVariables,
        IEnumerable<SecsGemEquipmentConstantDefinition> equipmentConstants)
        => Change(file =>
        {
            file.Options.Variables = variables.ToList();
            file.Options.Reports = reports.ToList();
            file.Options.Events = events.ToList();
            file.Options.Alarms = alarms.ToList();
            file.Options.DataVariables = dataVariables.ToList();
            file.Options.EquipmentConstants = equipmentConstants.ToList();
        });

    public void SaveDefinitions(IEnumerable<SecsGemEventDefinition> events, IEnumerable<SecsGemAlarmDefinition> alarms)
        => Change(file =>
        {
            file.Options.Events = events.ToList();
            file.Options.Alarms = alarms.ToList();
        });

    /// <summary>
    /// The change and the write happen under one lock, so no other change can land between them. If
    /// Write throws, the in-memory change stays while the file keeps its old content.
    /// </summary>
    private void Change(Action<SettingsFile> change)
    {
        lock (_sync)
        {
            change(_file);
            Write();
        }
    }

    /// <summary>
    /// Written to a temporary file first and moved over, so a reader never sees half a file.
    /// </summary>
    private void Write()
    {
        // Creates the folder, which may not exist yet, when the file is written for the first
        // time.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        JsonNode content = JsonSerializer.SerializeToNode(_file, JsonOptions)!;
        if (_section is not null)
        {
            // Reads the file again so other top-level sections are kept; if the file is gone, a
            // new root holding only this section is written.
            JsonNode root = ReadFile() ?? new JsonObject();
            root[_section] = content;
            content = root;
        }

        // The temporary file sits next to the target, so the move stays inside one directory.
        File.WriteAllText(_path + ".tmp", content.ToJsonString(JsonOptions));
        File.Move(_path + ".tmp", _path, overwrite: true);
    }

    private JsonNode? ReadFile()
        => File.Exists(_path)
            ? JsonNode.Parse(File.ReadAllText(_path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })
            : null;

    /// <summary>
    /// The JSON shape this class reads and writes: Options plus the list of connections.
    /// </summary>
    private sealed class SettingsFile
    {
        public SecsGemOptions Options { get; set; } = new();

        public List<SecsGemConnectionOptions> Connections { get; set; } = [];
    }
}
