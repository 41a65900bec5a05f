/*
 * Runs a set of process actions at the same time against one shared phase context, either waiting
 * for all of them or stopping at the first to finish. Both methods return Ok for an empty list.
 * Every action receives the same context instance, so actions running in parallel share its state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Process.Abstractions;

namespace BRAVANIA.Process.Services;

/// <summary>并行执行一组 IProcessAction — 按真实硬件能力选模式（对齐 Legacy ExecuteActions + ProcessHardwareCapability）。</summary>
public static class ProcessActionRunner
{
    /// <summary>WaitAll 模式 — 全部 Action 成功才返回 Ok。如有失败立即返回首个失败。</summary>
    public static async Task<ProcessActionResult> RunAllAsync(
        IReadOnlyList<IProcessAction> actions,
        ProcessPhaseContext context,
        CancellationToken ct)
    {
        if (actions.Count == 0)
            return ProcessActionResult.Ok();
        // A single action is awaited directly, without building the task array.
        if (actions.Count == 1)
            return await actions[0].ExecuteAsync(context, ct).ConfigureAwait(false);

        var tasks = new Task<ProcessActionResult>[actions.Count];
        for (var i = 0; i < actions.Count; i++)
            tasks[i] = actions[i].ExecuteAsync(context, ct);

        // WhenAll waits for every action, so results are checked only after all have finished. The
        // first failure in list order is returned, not the first in time, and an action that
        // throws makes WhenAll rethrow instead of returning Fail.
        var results = await Task.WhenAll(tasks).ConfigureAwait(false);
        foreach (var result in results)
        {
            if (!result.Success)
                return result;
        }
        return ProcessActionResult.Ok();
    }

    /// <summary>WaitAny 模式 — 第一个完成即取消剩余并返回。</summary>
    public static async Task<ProcessActionResult> RunAnyAsync(
        IReadOnlyList<IProcessAction> actions,
        ProcessPhaseContext context,
        CancellationToken ct)
    {
        if (actions.Count == 0)
            return ProcessActionResult.Ok();

        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var linkedCt = linkedCts.Token;

        var tasks = new Task<ProcessActionResult>[actions.Count];
        for (var i = 0; i < actions.Count; i++)
            tasks[i] = actions[i].ExecuteAsync(context, linkedCt);

        var completed = await Task.WhenAny(tasks).ConfigureAwait(false);
        // Cancelling the linked source signals the actions still running and leaves the caller's
        // token untouched.
        linkedCts.Cancel();

        try { await Task.WhenAll(tasks).ConfigureAwait(false);
                 } catch (OperationCanceledException) { } // 预期：取消剩余Task产生的正常异常，不属错误上报

        // The first finisher's result is returned whether it succeeded or failed; e.g. if the
        // first action to finish fails, the others are cancelled and that failure is returned.
        return await completed.ConfigureAwait(false);
    }
}
