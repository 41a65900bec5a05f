// Stand-in for the motion hardware registry (IHardwareHandleProvider): finds the simulated handles by resource.
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Simulation;

/// <summary>Simulated handle provider over a fixed set of handles; an unknown resource gives null.</summary>
public sealed class SimulatedHardwareHandleProvider(params IHardwareHandle[] handles) : IHardwareHandleProvider
{
    public IReadOnlyList<IMotionAxis> Axes { get; } = handles.OfType<IMotionAxis>().ToList();

    public IReadOnlyList<IDigitalInput> DigitalInputs { get; } = handles.OfType<IDigitalInput>().ToList();

    public IReadOnlyList<IDigitalOutput> DigitalOutputs { get; } = handles.OfType<IDigitalOutput>().ToList();

    public IReadOnlyList<IAnalogInput> AnalogInputs { get; } = handles.OfType<IAnalogInput>().ToList();

    public IReadOnlyList<IAnalogOutput> AnalogOutputs { get; } = handles.OfType<IAnalogOutput>().ToList();

    public IMotionAxis? GetAxis(ResourceRef axisRef) => Axes.FirstOrDefault(h => h.Resource == axisRef);

    public IDigitalInput? GetDigitalInput(ResourceRef inputRef) => DigitalInputs.FirstOrDefault(h => h.Resource == inputRef);

    public IDigitalOutput? GetDigitalOutput(ResourceRef outputRef) => DigitalOutputs.FirstOrDefault(h => h.Resource == outputRef);

    public IAnalogInput? GetAnalogInput(ResourceRef inputRef) => AnalogInputs.FirstOrDefault(h => h.Resource == inputRef);

    public IAnalogOutput? GetAnalogOutput(ResourceRef outputRef) => AnalogOutputs.FirstOrDefault(h => h.Resource == outputRef);
}
