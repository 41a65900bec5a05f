/*
 * Configuration rows for PLC bindings. A read item gives a function code, address, data type and
 * length, plus a target value and the flow or global variable to receive it. A write item gives
 * the same addressing and a single source value.
 */
namespace BRAVANIA.Flow.Abstractions;

public enum PlcReadTargetType
{
    FlowVariable = 0,
    GlobalVariable = 1
}

public enum PlcWriteSourceType
{
    Constant = 0,
    FlowVariable = 1,
    GlobalVariable = 2
}

public sealed class PlcReadBindingItem
{
    public PlcReadTargetType TargetType { get; set; }
    /// <summary>
    /// FunctionCode 3 is the Modbus code for reading holding registers; the write item's default of
    /// 6 writes a single register.
    /// </summary>
    public int FunctionCode { get; set; } = 3;
    public string Address { get; set; } = string.Empty;
    public string DataType { get; set; } = "Int";
    public int Length { get; set; } = 1;
    public string TargetValue { get; set; } = string.Empty;
    public string FlowVariable { get; set; } = string.Empty;
    public string GlobalVariable { get; set; } = string.Empty;
}

public sealed class PlcWriteBindingItem
{
    public PlcWriteSourceType SourceType { get; set; }
    public int FunctionCode { get; set; } = 6;
    public string Address { get; set; } = string.Empty;
    public string DataType { get; set; } = "Int";
    public int Length { get; set; } = 1;
    /// <summary>
    /// A single string whatever SourceType is, unlike the read item's separate FlowVariable and
    /// GlobalVariable fields.
    /// </summary>
    public string SourceValue { get; set; } = string.Empty;
}
