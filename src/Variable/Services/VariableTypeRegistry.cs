/*
 * Keeps type descriptors and category infos in case-insensitive concurrent maps, plus a map from
 * each VarType to the type id that last claimed it. Register and RegisterCategory trim ids, fill
 * defaults and clear the read caches. The list getters rebuild their cached arrays on the next
 * read from the current map contents. Lookup helpers turn type ids into categories or VarTypes and
 * back, and fall back to Other, String or the enum name when nothing matches. A new instance
 * already holds the built-in types and categories.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Services;

/// <summary>线程安全的变量类型注册表（读缓存失效）。</summary>
public sealed class VariableTypeRegistry : IVariableTypeRegistry
{
    private readonly ConcurrentDictionary<string, VariableTypeDescriptor> _types =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly ConcurrentDictionary<string, VariableTypeCategoryInfo> _categories =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The last Register with a given VarType wins: registering "text" with VarType.String makes
    /// FromVarType(String) return "text", while "string" stays listed.
    /// </summary>
    private readonly ConcurrentDictionary<VarType, string> _varTypeToTypeId = new();

    /// <summary>
    /// Null marks a stale cache that the getter rebuilds on its next read. Volatile makes a clear
    /// done in Register visible to readers on other threads.
    /// </summary>
    private volatile IReadOnlyList<VariableTypeDescriptor>? _cachedAll;
    private volatile IReadOnlyList<string>? _cachedTypeIds;
    private volatile IReadOnlyList<VarType>? _cachedVarTypes;
    private volatile IReadOnlyList<VariableTypeCategoryInfo>? _cachedCategories;

    public VariableTypeRegistry()
    {
        BuiltinVariableTypes.RegisterAll(this);
    }

    public void RegisterCategory(VariableTypeCategoryInfo category)
    {
        ArgumentNullException.ThrowIfNull(category);
        if (string.IsNullOrWhiteSpace(category.CategoryId))
        {
            throw new ArgumentException("CategoryId 不能为空。", nameof(category));
        }

        // The id is trimmed in the key and in the stored copy, as Register trims the categories
        // that types use.
        var categoryId = category.CategoryId.Trim();
        _categories[categoryId] = category with { CategoryId = categoryId };
        // Only the category list depends on categories, so only that cache is cleared.
        _cachedCategories = null;
    }

    public void Register(VariableTypeDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        if (string.IsNullOrWhiteSpace(descriptor.TypeId))
        {
            throw new ArgumentException("TypeId 不能为空。", nameof(descriptor));
        }

        var typeId = descriptor.TypeId.Trim();
        // A blank category becomes Other, so every descriptor stored by Register has a non-empty,
        // trimmed category.
        var category = string.IsNullOrWhiteSpace(descriptor.Category) ? VariableTypeCategoryIds.Other : descriptor.Category.Trim();
        var normalized = descriptor with { TypeId = typeId, Category = category };
        // An id registered again gives up the VarType it no longer has, unless another id took
        // that VarType since.
        if (_types.TryGetValue(typeId, out var previous) && previous.VarType is { } oldVarType
            && oldVarType != descriptor.VarType)
        {
            _varTypeToTypeId.TryRemove(new KeyValuePair<VarType, string>(oldVarType, previous.TypeId));
        }
        _types[typeId] = normalized;
        if (descriptor.VarType is { } varType)
        {
            // A descriptor without a VarType leaves the reverse map untouched.
            _varTypeToTypeId[varType] = typeId;
        }

        // All caches are cleared because the type list, the VarType list and the set of used
        // categories may all change.
        InvalidateCache();
    }

    public IReadOnlyList<VariableTypeCategoryInfo> GetCategories()
    {
        var cached = _cachedCategories;
        if (cached is not null)
        {
            return cached;
        }

        // Categories that types use but that were never registered are made up below, with the id
        // as display name and sort order 50. Among the built-ins, that places them after
        // FlowControl (30) and before Other (100).
        var usedCategoryIds = _types.Values
            .Select(d => d.Category ?? VariableTypeCategoryIds.Other)
            .Distinct(StringComparer.OrdinalIgnoreCase);

        var byId = new Dictionary<string, VariableTypeCategoryInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var category in _categories.Values)
        {
            byId[category.CategoryId] = category;
        }

        foreach (var usedId in usedCategoryIds)
        {
            if (!byId.ContainsKey(usedId))
            {
                byId[usedId] = new VariableTypeCategoryInfo
                {
                    CategoryId = usedId,
                    DisplayName = usedId,
                    SortOrder = 50
                };
            }
        }

        // Ties in sort order fall back to display name. Categories with no types, such as Motion,
        // are still included.
        return _cachedCategories = byId.Values
            .OrderBy(c => c.SortOrder)
            .ThenBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public IReadOnlyList<VariableTypeListItem> GetTypeItemsByCategory(string categoryId)
    {
        if (string.IsNullOrWhiteSpace(categoryId))
        {
            return Array.Empty<VariableTypeListItem>();
        }

        // Filtering the sorted cached list keeps items in SortOrder and then TypeId order, so the
        // first item is the lowest-ordered type in that category.
        return GetAll()
            .Where(d => string.Equals(d.Category, categoryId.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(d => new VariableTypeListItem
            {
                TypeId = d.TypeId,
                DisplayName = d.ResolveDisplayName(),
                VarType = d.VarType
            })
            .ToArray();
    }

    public string ResolveCategoryId(string typeId)
    {
        // Unknown or blank ids, and descriptors with no category, map to Other.
        if (TryGet(typeId, out var descriptor) && !string.IsNullOrWhiteSpace(descriptor!.Category))
        {
            return descriptor.Category!;
        }

        return VariableTypeCategoryIds.Other;
    }

    public IReadOnlyList<VariableTypeDescriptor> GetAll()
        => _cachedAll ??= BuildSortedDescriptors();

    public IReadOnlyList<string> GetTypeIds()
        => _cachedTypeIds ??= GetAll().Select(d => d.TypeId).ToArray();

    /// <summary>
    /// Distinct, because several ids may carry the same VarType.
    /// </summary>
    public IReadOnlyList<VarType> GetRegisteredVarTypes()
        => _cachedVarTypes ??= GetAll()
            .Where(d => d.VarType.HasValue)
            .Select(d => d.VarType!.Value)
            .Distinct()
            .ToArray();

    public bool TryGet(string typeId, out VariableTypeDescriptor? descriptor)
    {
        if (string.IsNullOrWhiteSpace(typeId))
        {
            descriptor = null;
            return false;
        }

        // Trimmed to match how Register stores its keys.
        return _types.TryGetValue(typeId.Trim(), out descriptor);
    }

    public VarType ToVarType(string typeId)
    {
        if (TryGet(typeId, out var descriptor) && descriptor!.VarType.HasValue)
        {
            return descriptor.VarType.Value;
        }

        // Unknown ids and types with no VarType both read as String.
        return VarType.String;
    }

    public string FromVarType(VarType varType)
    {
        if (_varTypeToTypeId.TryGetValue(varType, out var typeId))
        {
            return typeId;
        }

        // Fallback for a VarType that no descriptor claims: the lowercased enum name. For example,
        // VisionPoint gives "visionpoint", which TryGet still matches to "visionPoint" because
        // lookups ignore case.
        return varType.ToString().ToLowerInvariant();
    }

    private IReadOnlyList<VariableTypeDescriptor> BuildSortedDescriptors()
        => _types.Values
            .OrderBy(d => d.SortOrder)
            .ThenBy(d => d.TypeId, StringComparer.OrdinalIgnoreCase)
            .ToArray();

    private void InvalidateCache()
    {
        _cachedAll = null;
        _cachedTypeIds = null;
        _cachedVarTypes = null;
        _cachedCategories = null;
    }
}
