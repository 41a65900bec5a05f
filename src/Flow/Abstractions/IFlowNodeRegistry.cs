/*
 * Registry linking node type strings to node CLR types. Nodes can be registered one by one,
 * discovered in bulk, and created by type name through TryCreateNode.
 */
namespace BRAVANIA.Flow.Abstractions;

public interface IFlowNodeRegistry
{
    IReadOnlyCollection<FlowNodeRegistration> Registrations { get; }
    void RegisterNode<T>() where T : class, IFlowNode;
    void RegisterNode(Type nodeClrType);
    bool TryCreateNode(string nodeType, out IFlowNode? node);
    int DiscoverNodes();
}
