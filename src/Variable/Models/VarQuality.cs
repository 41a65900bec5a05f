/*
 * Quality flag for a value: good, bad or uncertain; SetRaw takes one explicitly.
 */
namespace BRAVANIA.Variable.Models;

public enum VarQuality
{
    Good,
    Bad,
    Uncertain
}
