/*
 * Carries one variable's new value, timestamp and quality, keyed by path, as a change
 * notification.
 */
namespace BRAVANIA.Variable.Models;

public sealed class VariableValueChanged
{
    public string Path { get; set; } = string.Empty;
    public object? Value { get; set; }
    public DateTime Timestamp { get; set; }
    public VarQuality Quality { get; set; } = VarQuality.Uncertain;
}
