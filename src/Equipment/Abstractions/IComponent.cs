/*
 * Contract for a component within a module. It exposes the axis numbers, the input and output
 * points, the analog channels and the TCP names listed for it, along with its owning module.
 */
namespace BRAVANIA.Equipment.Abstractions;

public interface IComponent
{
    string Id { get; }
    string Name { get; }
    string Type { get; }

    IReadOnlyList<int> AxisNumbers { get; }
    IReadOnlyList<int> InputPoints { get; }
    IReadOnlyList<int> OutputPoints { get; }
    IReadOnlyList<int> AnalogInputChannels { get; }
    IReadOnlyList<int> AnalogOutputChannels { get; }
    IReadOnlyList<string> TcpNames { get; }

    IModule Module { get; }
}
