namespace BRAVANIA.Flow.Models;

/// <summary>
/// 节点执行前参数校验的结果。
/// </summary>
public class FlowValidationResult
{
    public bool IsValid { get; set; }
}
