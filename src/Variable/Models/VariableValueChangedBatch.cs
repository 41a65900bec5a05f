/*
 * Groups value changes under one version number; Changes starts empty rather than null.
 */
namespace BRAVANIA.Variable.Models;

public sealed class VariableValueChangedBatch
{
    public long Version { get; set; }
    public IReadOnlyList<VariableValueChanged> Changes { get; set; } = Array.Empty<VariableValueChanged>();
}
