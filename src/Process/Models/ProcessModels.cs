/*
 * Holds the result types for a single step and for a whole run, and the ProcessStepKey enum that
 * names every step parameter. The keys sit in numeric blocks of one hundred per category, so the
 * hundreds digit shows the group; e.g. Ar is 105, in the gas block 100 to 199.
 */
using System;
using System.Collections.Generic;

namespace BRAVANIA.Process.Models;

/// <summary>单步执行结果。</summary>
public sealed class ProcessStepResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// Free-form per-step output values keyed by name; the dictionary starts empty rather than
    /// null, so callers can add to it without a check.
    /// </summary>
    public Dictionary<string, object?> OutputData { get; set; } = [];

    /// <summary>
    /// Duration defaults to zero when omitted, so a result built without a measured time reports
    /// TimeSpan.Zero.
    /// </summary>
    public static ProcessStepResult Ok(TimeSpan duration = default) =>
        new() { Success = true, Duration = duration };

    public static ProcessStepResult Fail(string error, TimeSpan duration = default) =>
        new() { Success = false, ErrorMessage = error, Duration = duration };
}

/// <summary>整体流程执行结果。</summary>
public sealed class ProcessExecutionResult
{
    public Guid ExecutionId { get; set; }
    public string RecipeName { get; set; } = string.Empty;
    public bool Success { get; set; }
    public TimeSpan TotalDuration { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Starts as an empty list, so a run with no collected step results still has a usable
    /// collection.
    /// </summary>
    public List<ProcessStepResult> StepResults { get; set; } = [];
}

/// <summary>参数键枚举 — Process:Step/Name/Vacuum、Gas:CDA~ArH2、Power:Power1~Power3。详见《工艺参数模型完整规范》§参数键命名规范。</summary>
public enum ProcessStepKey
{
    // ── Process（模块控制类）
    Step = 0,
    Name = 1,
    Vacuum = 2,

    // ── Gas（气体类）
    CDA = 100,
    H2 = 101,
    O2 = 102,
    GN2 = 103,
    PN2 = 104,
    Ar = 105,
    CF4 = 106,
    ArH2 = 107,

    // ── Power（功率类）
    Power1 = 200,
    Power2 = 201,
    Power3 = 202,
    Power1Offset = 203,
    Power2Offset = 204,
    Power3Offset = 205,

    // ── Parameter（动态参数类）
    Rps = 300,
    PWRTime = 301,
    GasTime = 302,
    Speed = 303,
    Angle = 304,
    Enable = 305,
    Pin = 306,
    Ahead = 307,
    N2Breaking = 308,
    IsPressure = 309,
    Remarks = 310,
    StepTime = 311,

    // ── 配方元数据
    RecipeType = 400,
    AssignedCodes = 401,

    // ── 安全关闭 / 超时控制
    VacuumTimeOut = 500,
    BreakVacuumTimeOut = 501,

    // ── RTP 温度类（详见《RTP工艺模块需求文档》）
    TargetTemp = 600,
    RampRate = 601,
    HoldTime = 602,
    TempTolerance = 603,
    CoolTarget = 604,
    CoolTime = 605,
    RtpPower = 606,
    TempKp = 607,
    TempKi = 608,
    TempFeedforward = 609,
    ThermocoupleTemp = 610,
    PyrometerTemp = 611,
    TcWaferTemp = 612
}
