using System;
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Process.Models;

/// <summary>工艺执行上下文 — 运行时状态快照。对齐 Legacy ProcessExecutionContext。</summary>
public sealed class ProcessExecutionContext
{
    /// <summary>执行唯一标识。</summary>
    public Guid ExecutionId { get; } = Guid.NewGuid();

    /// <summary>所属腔室。</summary>
    public string ChamberKey { get; set; } = "default";

    /// <summary>配方名称。</summary>
    public string RecipeName { get; set; } = string.Empty;

    /// <summary>执行状态。</summary>
    public ProcessStatus Status { get; set; } = ProcessStatus.Idle;

    /// <summary>步骤列表及执行结果。</summary>
    public List<StepExecutionInfo> Steps { get; set; } = [];

    /// <summary>当前步骤索引（-1 = 未开始）。</summary>
    public int CurrentStepIndex { get; set; } = -1;

    /// <summary>当前步骤信息（null 表示无步骤）。</summary>
    public StepExecutionInfo? CurrentStep =>
        CurrentStepIndex >= 0 && CurrentStepIndex < Steps.Count
        ? Steps[CurrentStepIndex] : null;

    /// <summary>开始时间。</summary>
    public DateTime? StartTime { get; set; }

    /// <summary>结束时间。</summary>
    public DateTime? EndTime { get; set; }

    /// <summary>已经过时间。</summary>
    public TimeSpan Elapsed => StartTime is null ? TimeSpan.Zero
        : (EndTime ?? DateTime.Now) - StartTime.Value;

    /// <summary>关闭配置（异常停机）。</summary>
    public SafeShutdownConfig? SafeShutdownConfig { get; set; }

    /// <summary>错误信息。</summary>
    public string? ErrorMessage { get; set; }

    /// <summary>已完成轮次（预留多轮工艺支持）。</summary>
    public int CycleCount { get; set; }
}

/// <summary>单步执行信息。</summary>
public sealed class StepExecutionInfo
{
    /// <summary>步骤在配方中的索引。</summary>
    public int StepIndex { get; set; }

    /// <summary>步骤名称。</summary>
    public string StepName { get; set; } = string.Empty;

    /// <summary>执行状态。</summary>
    public StepExecutionStatus Status { get; set; } = StepExecutionStatus.Pending;

    /// <summary>配方步骤定义（引用）。</summary>
    public RecipeStep RecipeStep { get; set; } = null!;

    /// <summary>步骤开始时间。</summary>
    public DateTime? StartTime { get; set; }

    /// <summary>步骤结束时间。</summary>
    public DateTime? EndTime { get; set; }

    /// <summary>步骤已执行时间。</summary>
    public TimeSpan Elapsed => StartTime is null ? TimeSpan.Zero
        : (EndTime ?? DateTime.Now) - StartTime.Value;

    /// <summary>步骤错误信息。</summary>
    public string? ErrorMessage { get; set; }
}
