using BRAVANIA.Process.Models;

namespace BRAVANIA.Recipe.Abstractions;

/// <summary>配方字段字典服务接口。</summary>
public interface IRecipeFieldDictionaryService
{
    /// <summary>读取字段字典。</summary>
    Task<Dictionary<ProcessStepKey, RspCfgDefinition>> GetFieldDictionaryAsync(CancellationToken cancellationToken = default);

    /// <summary>保存字段字典。</summary>
    Task SaveFieldDictionaryAsync(IReadOnlyCollection<RspCfgDefinition> definitions, CancellationToken cancellationToken = default);

    /// <summary>读取工具能力。</summary>
    Task<ToolCapability> GetToolCapabilityAsync(string toolModel, string chamber, List<string> options, CancellationToken cancellationToken = default);

    /// <summary>获取 KeyMapping 列表。</summary>
    Task<List<KeyMapping>> GetKeyMappingsAsync(CancellationToken cancellationToken = default);

    /// <summary>获取 GroupDefinition 列表。</summary>
    Task<List<GroupDefinition>> GetGroupDefinitionsAsync(CancellationToken cancellationToken = default);
}
