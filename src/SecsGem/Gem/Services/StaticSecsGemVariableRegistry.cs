/*
 * Keeps a fixed list of status variable definitions, with one per SVID, sorted by SVID, and finds
 * them by linear search. Writes take two steps: ValidateWrite checks that the SVID exists, that it
 * is writable, and that the value fits its type, then returns normalized text. TryCommitWrite then
 * stores a string without checking it again.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// <see cref="ISecsGemVariableRegistry"/> 내부 등록형 구현입니다.
/// </summary>
/// <remarks>
/// 애플리케이션이 직접 관리하는 고정 SVID 집합에 사용하며, 외부 동기화나 MQTT 같은 통신 정책은 포함하지 않습니다.
/// </remarks>
public sealed class StaticSecsGemVariableRegistry : ISecsGemVariableRegistry
{
    private readonly List<SecsGemVariableDefinition> _definitions;

    public StaticSecsGemVariableRegistry(
        IEnumerable<SecsGemVariableDefinition>? definitions = null)
    {
        // A null input gives an empty registry, and for duplicate SVIDs the first in input order
        // wins; for example, SVIDs 5, 2, 5 become 2, 5 with the first 5.
        _definitions = (definitions ?? [])
            .GroupBy(definition => definition.Svid)
            .Select(group => group.First())
            .OrderBy(definition => definition.Svid)
            .ToList();
    }

    /// <inheritdoc />
    public IReadOnlyList<SecsGemVariableDefinition> GetStatusVariables()
    {
        // Returns the internal list itself, so Value changes made by TryCommitWrite show through
        // it.
        return _definitions;
    }

    /// <inheritdoc />
    public bool TryGetStatusVariable(
        uint svid,
        out SecsGemVariableDefinition definition)
    {
        var found = _definitions.FirstOrDefault(variable => variable.Svid == svid);
        // A miss yields a new default definition instead of null, so only the return value tells
        // whether it was found.
        definition = found
            ?? new SecsGemVariableDefinition();
        return found is not null;
    }

    /// <inheritdoc />
    public SecsItem GetValue(
        SecsGemVariableDefinition definition)
    {
        return SecsGemVariableValueConverter.ToSecsItem(definition);
    }

    /// <inheritdoc />
    public SecsGemVariableWriteResult ValidateWrite(
        uint svid,
        SecsItem value)
    {
        if (!TryGetStatusVariable(svid, out var definition))
            return new SecsGemVariableWriteResult(
                GemStandard.VariableWriteAck.UnknownSvid);

        if (!definition.Writable)
            return new SecsGemVariableWriteResult(
                GemStandard.VariableWriteAck.Denied);

        try
        {
            // Round-tripping through text checks the item against the variable's type; format or
            // overflow failures become InvalidValue.
            var text = SecsGemVariableValueConverter.ToText(
                definition.Type,
                value);
            _ = SecsGemVariableValueConverter.ToSecsItem(
                definition.Type,
                text);
            return new SecsGemVariableWriteResult(
                GemStandard.VariableWriteAck.Accepted,
                text);
        }
        catch (FormatException)
        {
            return new SecsGemVariableWriteResult(
                GemStandard.VariableWriteAck.InvalidValue);
        }
        catch (OverflowException)
        {
            return new SecsGemVariableWriteResult(
                GemStandard.VariableWriteAck.InvalidValue);
        }
    }

    /// <inheritdoc />
    public bool TryCommitWrite(
        uint svid,
        string value)
    {
        if (!TryGetStatusVariable(svid, out var definition))
            return false;

        // Changes the shared definition in place, so GetValue reflects it afterwards.
        definition.Value = value;
        return true;
    }
}
