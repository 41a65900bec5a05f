// Stand-in for a motion card analog output (IAnalogOutput): remembers the value set.
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Simulation;

/// <summary>Simulated analog output: reads back what was set.</summary>
public sealed class SimulatedAnalogOutput(string displayName, int cardId = 0, int localIndex = 0) : IAnalogOutput
{
    private double _value;

    public ResourceRef Resource { get; } = new(ResourceKind.AnalogOut, Guid.NewGuid());

    public string DisplayName { get; } = displayName;

    public int CardId { get; } = cardId;

    public int LocalIndex { get; } = localIndex;

    public double Read() => Volatile.Read(ref _value);

    public bool Set(double value)
    {
        Volatile.Write(ref _value, value);
        return true;
    }

    public Task<bool> SetAsync(double value, CancellationToken ct = default) => Task.FromResult(Set(value));
}
