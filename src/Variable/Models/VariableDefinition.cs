namespace BRAVANIA.Variable.Models;

using System;
using Newtonsoft.Json;

/// <summary>
/// Persisted description of one named variable; GroupPath is derived from Path and never written to
/// JSON.
/// </summary>
public class VariableDefinition
{
    public Guid Id { get; set; }
    public string Path { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public VarType Type { get; set; } = VarType.Double;
    public VarAccess Access { get; set; } = VarAccess.ReadWrite;
    public VarSource Source { get; set; }
    public object? DefaultValue { get; set; }
    public string Formula { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public double Deadband { get; set; }
    public string ScaleForward { get; set; } = string.Empty;
    public string ScaleInverse { get; set; } = string.Empty;
    /// <summary>
    /// -1 means no I/O channel is assigned; valid channels are zero or greater.
    /// </summary>
    public int IoChannel { get; set; } = -1;
    public int PollIntervalMs { get; set; } = 100;
    public VariableKind Kind { get; set; }
    public string Remarks { get; set; } = string.Empty;
    /// <summary>
    /// -1 marks an unordered variable; callers sorting by Order see these first.
    /// </summary>
    public int Order { get; set; } = -1;
    public string Owner { get; set; } = string.Empty;

    /// <summary>
    /// Convenience projection: all path segments except the leaf, or null when
    /// the path has at most one segment (ungrouped top-level variables). Computed
    /// from <see cref="Path"/> and not independently persisted.
    /// </summary>
    [JsonIgnore]
    public string? GroupPath => VariablePath.ExtractGroupPath(this.Path);
}
