/*
 * Kinds of change to the variable set, with a full reset alongside add, update and remove.
 */
namespace BRAVANIA.Variable.Models;

public enum VariableStructureChangeKind
{
    Add,
    Update,
    Remove,
    Reset
}
