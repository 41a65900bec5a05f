/*
 * Result carriers for running flows: FlowResult summarizes a whole run with named outputs,
 * FlowNodeResult tells the runner which output port a node leaves by together with control flags
 * such as end, restart, loop break and parallel branching, and FlowNodeProgressArgs reports a
 * node's progress and timing.
 */
namespace BRAVANIA.Flow.Models;

public class FlowResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public string? Error { get; set; }
    public Dictionary<string, object?> Outputs { get; set; } = new();
    public double ElapsedMs { get; set; }

    public static FlowResult Ok(string? message = null) => new() { Success = true, Message = message ?? FlowUiDefaults.SuccessMessage };
    /// <summary>
    /// Error holds the given text while Message is set to a fixed failure text, so callers showing
    /// the cause must read Error.
    /// </summary>
    public static FlowResult Fail(string error) => new() { Success = false, Error = error, Message = FlowUiDefaults.FailureMessage };
}

public class FlowNodeResult
{
    public bool Success { get; set; }
    /// <summary>
    /// Defaults to "Out"; Fail leaves it at "Out" too, so a failed node still names that port with
    /// Success false.
    /// </summary>
    public string NextPortName { get; set; } = "Out";
    public string Message { get; set; } = string.Empty;
    public object? Output { get; set; }
    public string? ErrorMessage { get; set; }
    public double ElapsedMs { get; set; }

    public bool IsFlowEnd { get; set; }
    public bool IsRestart { get; set; }
    public bool IsLoopBreak { get; set; }
    public bool IsLoopContinue { get; set; }
    public bool IsWaiting { get; set; }
    public bool IsParallel { get; set; }
    /// <summary>
    /// Null unless a node sets it.
    /// </summary>
    public List<string>? ParallelPorts { get; set; }

    public static FlowNodeResult Ok(string outputPort = "Out") => new() { Success = true, NextPortName = outputPort };
    public static FlowNodeResult Fail(string error) => new() { Success = false, ErrorMessage = error };
}

public class FlowNodeProgressArgs
{
    public Guid NodeId { get; set; }
    public string FlowName { get; set; } = string.Empty;
    public string NodeName { get; set; } = string.Empty;
    public double Progress { get; set; }
    public long ElapsedMs { get; set; }
    public long TotalMs { get; set; }
    public string? Message { get; set; }
}
