/*
 * Builds status-variable definitions by merging model-repository variables (name, type, units,
 * current value) with the writable flag kept in settings, and checks and applies host writes.
 * ValidateWrite returns the normalised text to store, which the caller then passes to
 * TryCommitWrite; the commit does not re-check the value. Value conversion for reads and writes
 * goes through SecsGemVariableValueConverter.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Secs2;
using System;
using System.Collections.Generic;
using System.Linq;
namespace BRAVANIA.SecsGem.Gem.Services;
/// <summary>
/// GEM 变量注册表。
/// </summary>
public sealed class SecsGemVariableRegistry : ISecsGemVariableRegistry
{
    private readonly ISecsGemModelRepository _modelRepository;
    private readonly ISecsGemSettings _settingsService;
    public SecsGemVariableRegistry(ISecsGemModelRepository modelRepository, ISecsGemSettings settingsService)
    {
        _modelRepository = modelRepository;
        _settingsService = settingsService;
    }
    /// <summary>
    /// 返回 SVID Request 使用的只读状态变量快照。
    /// </summary>
    public IReadOnlyList<SecsGemVariableDefinition> GetStatusVariables()
        => [.. _modelRepository.GetVariables().Select(variable => new SecsGemVariableDefinition
        {
            Svid = variable.Vid,
            Name = variable.Name,
            Value = _modelRepository.GetVariableValue(variable).Value,
            Type = variable.Type,
            Units = variable.Units,
            Writable = GetConfiguredWritable(variable.Vid)
        })];
    /// <summary>
    /// 获取指定 SVID 的状态变量定义。
    /// </summary>
    public bool TryGetStatusVariable(uint svid, out SecsGemVariableDefinition definition)
    {
        if (_modelRepository.TryGetVariable(svid, out var variable))
        {
            definition = new SecsGemVariableDefinition
            {
                Svid = variable.Vid,
                Name = variable.Name,
                Value = _modelRepository.GetVariableValue(variable).Value,
                Type = variable.Type,
                Units = variable.Units,
                Writable = GetConfiguredWritable(variable.Vid)
            };
            return true;
        }

        // On a miss the out value is an empty definition, not null.
        definition = new SecsGemVariableDefinition();
        return false;
    }
    /// <summary>
    /// 转换为 SECS 数据项。
    /// </summary>
    public SecsItem GetValue(SecsGemVariableDefinition definition) => SecsGemVariableValueConverter.ToSecsItem(definition);
    /// <summary>
    /// 校验 S2F15 写入。
    /// </summary>
    public SecsGemVariableWriteResult ValidateWrite(uint svid, SecsItem value)
    {
        // A write needs the SVID both in the settings definitions and in the model repository;
        // missing from either gives UnknownSvid.
        var definition = _settingsService.LoadVariableDefinitions().FirstOrDefault(item => item.Svid == svid);
        if (definition is null || !_modelRepository.TryGetVariable(svid, out var variable))
        {
            return new SecsGemVariableWriteResult(GemStandard.VariableWriteAck.UnknownSvid, null);
        }

        // The writable flag comes from settings and is checked before the value is looked at.
        if (!definition.Writable)
        {
            return new SecsGemVariableWriteResult(GemStandard.VariableWriteAck.Denied, null);
        }

        try
        {
            // Round trip: the item is read as the variable's declared type, which throws
            // FormatException on a wrong data type or length, then the text is parsed back to
            // prove it can be stored; a U1 variable sent a U2 item ends up as InvalidValue.
            var text = SecsGemVariableValueConverter.ToText(variable.Type, value);
            SecsGemVariableValueConverter.ToSecsItem(variable.Type, text);
            return new SecsGemVariableWriteResult(GemStandard.VariableWriteAck.Accepted, text);
        }
        catch (FormatException)
        {
            // Only format and overflow errors become InvalidValue; any other exception reaches the
            // caller.
            return new SecsGemVariableWriteResult(GemStandard.VariableWriteAck.InvalidValue, null);
        }
        catch (OverflowException)
        {
            return new SecsGemVariableWriteResult(GemStandard.VariableWriteAck.InvalidValue, null);
        }
    }
    /// <summary>
    /// 执行已接受的写入。
    /// </summary>
    public bool TryCommitWrite(uint svid, string value) => _settingsService.TryUpdateVariableValue(svid, value);
    /// <summary>
    /// A missing settings entry counts as not writable; settings are loaded on every call, so
    /// GetStatusVariables loads them once per variable.
    /// </summary>
    private bool GetConfiguredWritable(uint svid)
        => _settingsService.LoadVariableDefinitions().FirstOrDefault(item => item.Svid == svid)?.Writable == true;
}
