/*
 * Signal part of the runtime state publisher: it publishes event and barrier states and clears the
 * barriers or everything.
 */
namespace BRAVANIA.Flow.Abstractions;

public partial interface IFlowRuntimeStatePublisher
{
    void PublishEventState(string eventName, bool signaled, object? data);
    void PublishBarrierState(string barrierName, int arrived, int required, bool released);
    void ClearBarriers();
    void ClearAll();
}
