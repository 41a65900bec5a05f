/*
 * Categories a variable can belong to: user, system, project or flow.
 */
namespace BRAVANIA.Variable.Models;

public enum VariableKind
{
    User,
    System,
    Project,
    Flow
}
