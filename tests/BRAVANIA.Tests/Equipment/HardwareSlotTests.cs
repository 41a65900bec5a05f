/*
 * Checks how ComponentHardwareSlots turns a component's slots into bindings. ResolveBindings sorts
 * each slot's value into a list by kind, and CountBindings counts the slots that carry a value.
 */
using BRAVANIA.Equipment.Config;

namespace BRAVANIA.Tests.Equipment;

public class HardwareSlotTests
{
    [Fact]
    public void BindingsResolvePerKind()
    {
        static HardwareSlotOptions Slot(HardwareSlotKind kind, string? value) => new() { Kind = kind, BoundValue = value };
        var component = new ComponentOptions
        {
            HardwareSlots =
            [
                Slot(HardwareSlotKind.Axis, "3"), Slot(HardwareSlotKind.Axis, " 3"), Slot(HardwareSlotKind.Di, "12"),
                Slot(HardwareSlotKind.Do, "-1"), Slot(HardwareSlotKind.Tcp, "Cam1"), Slot(HardwareSlotKind.Tcp, "cam1"),
                Slot(HardwareSlotKind.Ai, "abc"), Slot(HardwareSlotKind.Ao, null),
            ]
        };

        // Axis values "3" and " 3" both give axis 3, which is kept once. "-1" on an output and
        // "abc" on an analog input are dropped. "cam1" collapses into the first spelling "Cam1".
        // Only the null slot goes uncounted, so the count is 7 of 8.
        var bindings = ComponentHardwareSlots.ResolveBindings(component);

        Assert.Equal([3], bindings.AxisNumbers);
        Assert.Equal([12], bindings.InputPoints);
        Assert.Empty(bindings.OutputPoints);
        Assert.Equal(["Cam1"], bindings.TcpNames);
        Assert.Empty(bindings.AnalogInputChannels);
        Assert.Empty(bindings.AnalogOutputChannels);
        Assert.Equal(7, ComponentHardwareSlots.CountBindings(component));
    }
}
