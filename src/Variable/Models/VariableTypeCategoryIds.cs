/*
 * Category id strings for the type registry's category lookups. Each constant's value equals its
 * name, so ids compare as plain strings.
 */
namespace BRAVANIA.Variable.Models;

public static class VariableTypeCategoryIds
{
    public const string Basic = "Basic";
    public const string Vision = "Vision";
    public const string Motion = "Motion";
    public const string FlowControl = "FlowControl";
    public const string Other = "Other";
}
