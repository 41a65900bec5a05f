/*
 * Plain snapshot of one variable's path, value, timestamp and quality, without its type
 * definition.
 */
namespace BRAVANIA.Variable.Models;

public sealed class VariableRuntimeState
{
    public string Path { get; set; } = string.Empty;
    public object? Value { get; set; }
    public DateTime Timestamp { get; set; }
    public VarQuality Quality { get; set; } = VarQuality.Uncertain;
}
