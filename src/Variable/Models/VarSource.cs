/*
 * Where a variable's value comes from: local, a device, a formula, or an I/O channel.
 */
namespace BRAVANIA.Variable.Models;

public enum VarSource
{
    Local,
    Device,
    Formula,
    AnalogInput,
    DigitalInput,
    DigitalOutput,
    AnalogOutput
}
