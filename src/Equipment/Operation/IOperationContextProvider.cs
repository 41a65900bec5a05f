/*
 * Contract that builds an operation context for a given command source.
 */
namespace BRAVANIA.Equipment.Operation;

public interface IOperationContextProvider
{
    OperationContext Create(CommandSource source);
}
