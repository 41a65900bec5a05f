/*
 * Gives a process phase one object through which it reads its recipe step parameters, writes
 * setpoints, reads or watches process values by step key, and drives digital and analog outputs.
 * Step keys become variable paths through the field definition map passed in. When the variable
 * service is missing or a key has no mapped path, writes are skipped with a debug log, and reads
 * and subscriptions return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Process.Models;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Variable.Models;
using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Process.Abstractions;

public sealed class ProcessPhaseContext
{
    private readonly IVariableService? _variableService;
    /// <summary>
    /// Maps each step key to its field definition; only the definition's Variable path is used
    /// here, to find the variable a key reads or writes.
    /// </summary>
    private readonly IReadOnlyDictionary<ProcessStepKey, RspCfgDefinition> _fieldDefs;

    public ProcessPhaseContext(
        RecipeStep recipeStep,
        ProcessExecutionContext executionContext,
        IVariableService? variableService,
        ILogService logger,
        IReadOnlyDictionary<ProcessStepKey, RspCfgDefinition> fieldDefs)
    {
        RecipeStep = recipeStep;
        ExecutionContext = executionContext;
        _variableService = variableService;
        Logger = logger;
        _fieldDefs = fieldDefs;
    }

    public RecipeStep RecipeStep { get; }
    public ProcessExecutionContext ExecutionContext { get; }
    public ILogService Logger { get; }

    public void WriteSv(ProcessStepKey key, double value)
    {
        if (_variableService is null)
        {
            Logger.Debug($"[ProcessPhaseCtx] WriteSv({key}={value}) — 变量服务不可用，跳过");
            return;
        }
        var varPath = ResolveVariablePath(key);
        if (varPath is null)
        {
            Logger.Debug($"[ProcessPhaseCtx] WriteSv({key}={value}) — 未找到变量映射，跳过");
            return;
        }
        _variableService.Set(varPath, value, new WriteOrigin("Process:WriteSv"));
        Logger.Debug($"[ProcessPhaseCtx] WriteSv({key}={value}) → {varPath}");
    }

    public double? ReadPv(ProcessStepKey key)
    {
        if (_variableService is null) return null;
        var varPath = ResolveVariablePath(key);
        if (varPath is null) return null;
        var snap = _variableService.Get(varPath);
        if (snap is null) return null;
        // A Bad-quality snapshot counts as no reading, so callers cannot tell it from an unmapped
        // or missing value.
        if (snap.Value.Quality == VarQuality.Bad) return null;
        try
        {
            // A value that is not IConvertible yields null; a string that cannot be parsed throws
            // FormatException, which is caught below and also turned into null.
            return snap.Value.Value is IConvertible convertible ? convertible.ToDouble(null) : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    public IDisposable? SubscribePv(ProcessStepKey key, Action<double> onChange)
    {
        if (_variableService is null) return null;
        var varPath = ResolveVariablePath(key);
        if (varPath is null) return null;
        // The returned handle is the variable service's subscription, and disposing it is up to
        // the caller. Edge values that are not IConvertible are dropped without calling onChange.
        return _variableService.SubscribeEdges(varPath, edge =>
        {
            if (edge.Value is IConvertible convertible)
                onChange(convertible.ToDouble(null));
        });
    }

    public void SetDigitalOutput(IDigitalOutput output, bool value)
    {
        // A null output throws at once; it is not skipped the way a missing variable mapping is.
        ArgumentNullException.ThrowIfNull(output);
        output.Set(value);
        Logger.Debug($"[ProcessPhaseCtx] DO {output.DisplayName}={value}");
    }

    public void SetAnalogOutput(IAnalogOutput output, double value)
    {
        ArgumentNullException.ThrowIfNull(output);
        output.Set(value);
        Logger.Debug($"[ProcessPhaseCtx] AO {output.DisplayName}={value}");
    }

    public double GetParamDouble(ProcessStepKey key, double defaultValue = 0)
    {
        var param = RecipeStep.GetStepParam(key);
        // A missing parameter, a null value or a value flagged invalid all fall back to
        // defaultValue, as does text that does not parse; e.g. the value "abc" with default 5
        // returns 5.
        if (param?.Value is null || !param.IsValid) return defaultValue;
        // Text and parse both use the invariant culture, so a dot is the decimal separator on
        // every machine.
        return double.TryParse(Convert.ToString(param.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, out var parsed) ? parsed : defaultValue;
    }

    public bool HasValidParam(ProcessStepKey key)
    {
        var param = RecipeStep.GetStepParam(key);
        // Unlike GetParamDouble, this does not check that the value is numeric, so a valid "abc"
        // still counts.
        return param is { IsValid: true, Value: not null };
    }

    private string? ResolveVariablePath(ProcessStepKey key)
    {
        if (!_fieldDefs.TryGetValue(key, out var def))
            return null;
        // An empty path is treated like a missing definition, so a key that has a definition but
        // no variable is skipped too.
        return !def.Variable.IsEmpty ? def.Variable.Value : null;
    }
}
