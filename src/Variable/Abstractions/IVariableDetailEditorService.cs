/*
 * Declares one call that takes a variable path and returns a bool result.
 */
namespace BRAVANIA.Variable.Abstractions;

public interface IVariableDetailEditorService
{
    bool EditGlobalVariable(string path);
}
