/*
 * A named node port with a declared data type, a required flag and a settable runtime value.
 */
namespace BRAVANIA.Flow.Abstractions;

public interface IFlowPort
{
    string Name { get; }
    Type DataType { get; }
    bool IsRequired { get; }
    object? Value { get; set; }
}
