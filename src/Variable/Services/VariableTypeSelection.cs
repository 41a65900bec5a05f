/*
 * Turns a blank or mismatched category/type pair into one the registry can show. It falls back
 * first to a category that has types and then to that category's first type.
 */
using System;
using System.Linq;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Services;

/// <summary>分类 → 变量类型两级选择的综合状态服务（设计器 & 变量编辑器复用）。</summary>
public static class VariableTypeSelection
{
    /// <summary>根据当前 (categoryId, typeId) 解析一个合法组合：
    /// 如果 categoryId 为空，则从 typeId 反推；typeId 不在某分类下时，回退到该分类第一个。</summary>
    public static (string ResolvedCategoryId, string ResolvedTypeId) Normalize(
        IVariableTypeRegistry registry,
        string? categoryId,
        string? typeId)
    {
        string resolvedCategoryId = !string.IsNullOrWhiteSpace(categoryId)
            ? categoryId.Trim()
            : registry.ResolveCategoryId(typeId ?? string.Empty);

        var items = registry.GetTypeItemsByCategory(resolvedCategoryId);
        // An empty or unknown category switches to the first category, in GetCategories order,
        // that has any types.
        if (items.Count == 0)
        {
            var anyCategory = registry.GetCategories().FirstOrDefault(c => registry.GetTypeItemsByCategory(c.CategoryId).Count > 0);
            if (anyCategory is null)
            {
                // With no types registered at all, the caller's type id, trimmed, or "string" is
                // passed through unchecked.
                return (VariableTypeCategoryIds.Basic, typeId?.Trim() ?? "string");
            }
            resolvedCategoryId = anyCategory.CategoryId;
            items = registry.GetTypeItemsByCategory(resolvedCategoryId);
        }

        string resolvedTypeId = typeId?.Trim() ?? string.Empty;
        // A type outside the category is replaced: for example, Vision with "int" yields "image",
        // which has sort order 100.
        if (string.IsNullOrWhiteSpace(resolvedTypeId) || items.All(i => !string.Equals(i.TypeId, resolvedTypeId, StringComparison.OrdinalIgnoreCase)))
        {
            resolvedTypeId = items[0].TypeId;
        }

        return (resolvedCategoryId, resolvedTypeId);
    }
}
