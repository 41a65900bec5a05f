/*
 * Catalogue of variable type descriptors grouped into categories. It lists types per category,
 * resolves a type id to its category, and converts between string type ids and the VarType enum.
 */
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Abstractions;

public interface IVariableTypeRegistry
{
    void RegisterCategory(VariableTypeCategoryInfo category);

    void Register(VariableTypeDescriptor descriptor);

    IReadOnlyList<VariableTypeCategoryInfo> GetCategories();

    IReadOnlyList<VariableTypeListItem> GetTypeItemsByCategory(string categoryId);

    string? ResolveCategoryId(string typeId);

    IReadOnlyList<VariableTypeDescriptor> GetAll();

    IReadOnlyList<string> GetTypeIds();

    IReadOnlyList<VarType> GetRegisteredVarTypes();

    bool TryGet(string typeId, out VariableTypeDescriptor? descriptor);

    VarType ToVarType(string typeId);

    string FromVarType(VarType varType);
}
