/*
 * Lists four value source kinds, numbered zero through three.
 */
namespace BRAVANIA.SecsGem.Gem.Models;

public enum SecsGemValueSource
{
    Static = 0,
    BRAVANIAVariable = 1,
    Expression = 2,
    RuntimeProvider = 3,
}
