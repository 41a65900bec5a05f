/*
 * Mutable holder for optional value accessors and a poll interval, default 100.
 */
namespace BRAVANIA.Variable.Models;

public sealed class VariableBinding
{
    public Func<object>? Getter { get; set; }
    public Action<object>? Setter { get; set; }
    public int PollIntervalMs { get; set; } = 100;
}
