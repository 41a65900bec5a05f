/*
 * Declares a single operation pairing a variable path with a VariableBinding.
 */
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Abstractions;

public interface IVariableBindingEditor
{
    void Bind(string path, VariableBinding binding);
}
