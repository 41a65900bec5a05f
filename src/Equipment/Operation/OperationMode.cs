/*
 * Operation modes; a command can be denied for the current mode through DeniedByOperationMode.
 */
namespace BRAVANIA.Equipment.Operation;

public enum OperationMode
{
    Production,
    Maintenance,
    Engineering
}
