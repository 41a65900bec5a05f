/*
 * Trigger service that is given a variable service and can be started, refreshed and stopped.
 */
namespace BRAVANIA.Flow.Abstractions;

public interface IFlowTriggerService
{
    void SetVariableService(BRAVANIA.Variable.Abstractions.IVariableService variableService);
    void Start();
    void Refresh();
    void Stop();
}
