/*
 * Declares status variable lookup, value reads, and writes done in two calls. ValidateWrite yields
 * an ack byte and an optional value. TryCommitWrite stores a string.
 */
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public readonly record struct SecsGemVariableWriteResult(byte Ack, string? Value = null);

public interface ISecsGemVariableRegistry
{
    IReadOnlyList<SecsGemVariableDefinition> GetStatusVariables();
    bool TryGetStatusVariable(uint svid, out SecsGemVariableDefinition? definition);
    SecsItem GetValue(SecsGemVariableDefinition definition);
    SecsGemVariableWriteResult ValidateWrite(uint svid, SecsItem value);
    bool TryCommitWrite(uint svid, string? value);
}
