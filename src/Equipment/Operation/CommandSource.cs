/*
 * Origin of an operation command, passed in when an operation context is built.
 */
namespace BRAVANIA.Equipment.Operation;

public enum CommandSource
{
    Hmi,
    RemoteApi,
    SecsGem,
    Script,
    System
}
