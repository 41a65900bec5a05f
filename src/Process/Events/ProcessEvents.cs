/*
 * Event payloads published for process progress: a status change, the start of a step, the
 * completion of a step with its result, and the completion of the whole run. Each class wraps one
 * or two model objects. The step info and result objects are stored by reference and not copied,
 * so later changes to them show through the event.
 */
using BRAVANIA.Core.Events;
using BRAVANIA.Process.Models;

namespace BRAVANIA.Process.Events;

public sealed class ProcessStatusChangedEvent : BRAVANIAEventBase
{
    public ProcessStatusChangedEvent(ProcessStatus status) { Status = status; }
    public ProcessStatus Status { get; }
}

public sealed class ProcessStepStartedEvent : BRAVANIAEventBase
{
    public ProcessStepStartedEvent(StepExecutionInfo step) { Step = step; }
    public StepExecutionInfo Step { get; }
}

public sealed class ProcessStepCompletedEvent : BRAVANIAEventBase
{
    public ProcessStepCompletedEvent(StepExecutionInfo step, ProcessStepResult result) { Step = step; Result = result; }
    public StepExecutionInfo Step { get; }
    public ProcessStepResult Result { get; }
}

public sealed class ProcessCompletedEvent : BRAVANIAEventBase
{
    public ProcessCompletedEvent(ProcessExecutionResult result) { Result = result; }
    public ProcessExecutionResult Result { get; }
}
