/*
 * A named, typed flow variable; each new instance gets a fresh Id.
 */
namespace BRAVANIA.Flow.Models;

/// <summary>
/// 流程变量：DataType 为 "bool"、"int"、"long"、"double" 或 "string"。
/// </summary>
public class FlowVariable
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string DataType { get; set; } = "string";
    /// <summary>
    /// Untyped; nothing here checks it against DataType.
    /// </summary>
    public object? Value { get; set; }
    public string? Description { get; set; }
}
