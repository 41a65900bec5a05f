/*
 * Holds a named list of flow variables; the list starts empty.
 */
namespace BRAVANIA.Flow.Models;

/// <summary>
/// 变量组：全局变量组或工站局部变量组。
/// </summary>
public class FlowLocalVariable
{
    public string? Name { get; set; }
    public List<FlowVariable> Variables { get; set; } = new();
}
