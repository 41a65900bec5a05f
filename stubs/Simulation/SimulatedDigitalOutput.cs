// Stand-in for a motion card digital output (IDigitalOutput): remembers the value set.
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Simulation;

/// <summary>Simulated digital output: reads back what was set.</summary>
public sealed class SimulatedDigitalOutput(string displayName, int cardId = 0, int localIndex = 0) : IDigitalOutput
{
    private volatile bool _value;

    public ResourceRef Resource { get; } = new(ResourceKind.DigitalOut, Guid.NewGuid());

    public string DisplayName { get; } = displayName;

    public int CardId { get; } = cardId;

    public int LocalIndex { get; } = localIndex;

    public bool Read() => _value;

    public bool Set(bool value)
    {
        _value = value;
        return true;
    }

    public Task<bool> SetAsync(bool value, CancellationToken ct = default) => Task.FromResult(Set(value));
}
