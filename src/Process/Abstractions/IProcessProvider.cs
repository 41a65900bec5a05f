/*
 * Describes a provider that runs one recipe step at a time against a shared execution context,
 * with separate hooks for preparation, orderly cleanup and emergency abort. PrepareAsync returns a
 * bool, so a caller can decline to run steps when preparation fails.
 */
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Process.Models;

namespace BRAVANIA.Process.Abstractions;

/// <summary>流程执行器接口 — 各工具/工况的执行逻辑。参考 SpeedSpinStart/SpeedSpinLoop/DryEtchLoop。</summary>
public interface IProcessProvider
{
    string ProviderName { get; }
    string Description { get; }

    /// <summary>执行配方中的单个步骤。</summary>
    Task<ProcessStepResult> ExecuteStepAsync(
        RecipeStep step,
        ProcessExecutionContext context,
        CancellationToken ct = default);

    /// <summary>执行前准备。</summary>
    Task<bool> PrepareAsync(ProcessExecutionContext context, CancellationToken ct = default);

    /// <summary>安全关闭 — 按配置顺序关闭所有输出。</summary>
    Task CleanupAsync(ProcessExecutionContext context, CancellationToken ct = default);

    /// <summary>异常中止 — 复位硬件，执行安全停机。</summary>
    Task AbortAsync(ProcessExecutionContext context, CancellationToken ct = default);
}
