/*
 * The two access levels a variable can carry: read-only or read-write.
 */
namespace BRAVANIA.Variable.Models;

public enum VarAccess
{
    ReadOnly,
    ReadWrite
}
