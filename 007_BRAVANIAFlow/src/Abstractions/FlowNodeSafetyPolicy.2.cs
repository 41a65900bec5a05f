namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// None is 0, so a node descriptor that never sets a policy reports None.
/// </summary>
public enum FlowNodeSafetyPolicy
{
    None = 0,
    Optional = 1,
    Required = 2
}
