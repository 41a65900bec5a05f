/*
 * Enums that choose where a communication read stores its result and where a write's value comes
 * from.
 */
namespace BRAVANIA.Flow.Abstractions;

public enum CommReadTargetType
{
    FlowVariable = 0,
    GlobalVariable = 1
}

public enum CommWriteSourceType
{
    Constant = 0,
    FlowVariable = 1,
    GlobalVariable = 2
}
