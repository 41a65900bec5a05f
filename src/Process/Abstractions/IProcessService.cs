/*
 * Declares the per-chamber process control surface: it looks up a chamber's execution context and
 * status, starts a recipe, and pauses, resumes, aborts or skips the current step. Every
 * chamber-scoped member takes an optional chamber key, and the doc comments say a null key falls
 * back to the default chamber. Control methods return a bool, so callers can tell a refused
 * request from an issued one.
 */
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Process.Models;

namespace BRAVANIA.Process.Abstractions;

public interface IProcessService
{
    /// <summary>兼容旧调用：默认腔室当前执行上下文。</summary>
    ProcessExecutionContext CurrentExecution { get; }

    /// <summary>兼容旧调用：默认腔室当前状态。</summary>
    ProcessStatus Status { get; }

    /// <summary>获取指定腔室执行上下文；chamberKey 为空则返回当前默认腔室上下文。</summary>
    ProcessExecutionContext GetExecution(string? chamberKey = null);

    /// <summary>获取指定腔室状态；chamberKey 为空则返回当前默认腔室状态。</summary>
    ProcessStatus GetStatus(string? chamberKey = null);

    /// <summary>启动流程 — 按配方名称查找配方，根据工具能力路由 Provider。</summary>
    Task<ProcessExecutionResult> StartProcessAsync(
        string recipeName,
        string? providerName = null,
        string? chamberKey = null,
        CancellationToken ct = default);

    /// <summary>暂停当前流程。</summary>
    Task<bool> PauseAsync(string? chamberKey = null, CancellationToken ct = default);

    /// <summary>继续暂停的流程。</summary>
    Task<bool> ResumeAsync(string? chamberKey = null, CancellationToken ct = default);

    /// <summary>中止流程 — 终止当前步骤并执行安全停机。返回 true=成功发出中止请求；false=无活动进程或中止已在进行中。</summary>
    Task<bool> AbortAsync(string? chamberKey = null, CancellationToken ct = default);

    /// <summary>跳过当前步骤。返回 true=成功发出跳过请求；false=由于状态不符合条件（无活动步骤/未暂停/已在跳过中）返回 false，Caller 需视为失败。</summary>
    Task<bool> SkipStepAsync(string? chamberKey = null, CancellationToken ct = default);
}
