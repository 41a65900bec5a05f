/*
 * Contract that decides whether an operation command may run in a given context.
 */
namespace BRAVANIA.Equipment.Operation;

public interface IOperationPolicyService
{
    OperationDecision CanExecute(OperationCommand command, OperationContext context);

    void EnsureCanExecute(OperationCommand command, OperationContext context);
}
