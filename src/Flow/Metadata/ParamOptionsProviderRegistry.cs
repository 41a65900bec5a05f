/*
 * Indexes parameter options providers by Name, ignoring case, for lookup by the provider name
 * given in a parameter attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Flow.Abstractions.Metadata;

namespace BRAVANIA.Flow.Metadata;

public sealed class ParamOptionsProviderRegistry : IParamOptionsProviderRegistry
{
    private readonly Dictionary<string, IParamOptionsProvider> _byName;

    /// <summary>
    /// ToDictionary throws if two providers share a name that differs only in case.
    /// </summary>
    public ParamOptionsProviderRegistry(IEnumerable<IParamOptionsProvider> providers)
    {
        // 按 Name（大小写不敏感）字典查找 provider，用于根据 ParamAttribute.OptionsProvider 属性
        // 返回对应的下拉选项列表提供者。
        _byName = providers.ToDictionary(p => p.Name, p => p, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An unknown name returns null rather than throwing.
    /// </summary>
    public IParamOptionsProvider? Resolve(string name)
        => _byName.TryGetValue(name, out var p) ? p : null;
}
