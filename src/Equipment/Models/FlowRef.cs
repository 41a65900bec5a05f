/*
 * Refers to a flow by its id together with a category string.
 */
namespace BRAVANIA.Equipment.Models;

/// <summary>工位引用的流程。</summary>
public sealed class FlowRef
{
    public Guid FlowId { get; set; }

    public string Category { get; set; } = string.Empty;
}
