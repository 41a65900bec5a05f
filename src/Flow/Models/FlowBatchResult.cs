namespace BRAVANIA.Flow.Models;

/// <summary>
/// 批量运行多个流程的结果。
/// </summary>
public class FlowBatchResult
{
}
