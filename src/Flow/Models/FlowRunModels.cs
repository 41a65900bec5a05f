/*
 * Models for starting a run. A request names one flow by FlowId or several by FlowIds, and
 * BatchMode decides whether the first failure stops the batch.
 */
using System;
using System.Collections.Generic;

namespace BRAVANIA.Flow.Models;

public enum FlowBatchExecutionMode
{
    StopOnFirstFailure = 0,
    ContinueOnError = 1
}

public enum FlowRunMode
{
    Sync = 0,
    Async = 1,
    Cycle = 2
}

public class FlowCycleRestartEventArgs
{
    public Guid FlowId { get; set; }

    public string FlowName { get; set; } = string.Empty;

    public Guid StartNodeId { get; set; }
}

public sealed record FlowRunRequest
{
    public Guid FlowId { get; init; }

    public IReadOnlyList<Guid>? FlowIds { get; init; }

    public FlowBatchExecutionMode BatchMode { get; init; }

    public Guid? StartNodeId { get; init; }

    public FlowRunMode Mode { get; init; }

    /// <summary>
    /// Null or empty FlowIds means a single-flow run, while FlowIds with two entries gives true.
    /// </summary>
    public bool IsBatch => FlowIds is { Count: > 0 };
}
