/*
 * Describes a machine type that can supply a default flow project, a default configuration
 * dictionary and, optionally, its equipment JSON, each with an Order value.
 */
using System.Collections.Generic;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowProjectTemplateProvider
{
    string MachineTypeId { get; }

    string MachineTypeName { get; }

    string Description { get; }

    int Order { get; }

    FlowProject CreateDefaultProject();

    IReadOnlyDictionary<string, object?> GetDefaultConfig();

    /// <summary>
    /// 返回机型的默认设备配置 JSON。
    /// 默认返回 null，表示该机型不带硬件模板。
    /// </summary>
    string? GetDefaultEquipmentJson() => null;
}
