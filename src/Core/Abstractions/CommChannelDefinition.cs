/*
 * Channel definition holding only a name, which defaults to empty.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 通讯通道定义。
/// </summary>
public sealed class CommChannelDefinition
{
    public string Name { get; set; } = string.Empty;
}
