/*
 * Holds one recipe step as a dictionary of parameters keyed by ProcessStepKey, with helpers that
 * pick out its gas and power parameters in a fixed key order. A missing key never throws:
 * GetStepParam returns null, and the gas and power getters either leave the key out or fill in a
 * zero.
 */
using System.Collections.Generic;

namespace BRAVANIA.Process.Models;

/// <summary>
/// 配方步骤 — 可包含任意数量的参数。配方存储的基本单位。
/// 多轮 PWR/Gas 自动编号、天然并行分支、Dictionary 天然查找均来自真理值表确认。
/// </summary>
public sealed class RecipeStep
{
    /// <summary>该步骤包含的参数 — Key 为 ProcessStepKey。</summary>
    public Dictionary<ProcessStepKey, StepParam> StepParams { get; set; } = [];

    /// <summary>气体参数 Key 列表。</summary>
    public static IReadOnlyList<ProcessStepKey> GasKeys { get; } =
    [
        ProcessStepKey.CDA, ProcessStepKey.H2, ProcessStepKey.O2,
        ProcessStepKey.GN2, ProcessStepKey.PN2, ProcessStepKey.Ar,
        ProcessStepKey.CF4, ProcessStepKey.ArH2
    ];

    /// <summary>功率参数 Key 列表。</summary>
    public static IReadOnlyList<ProcessStepKey> PowerKeys { get; } =
    [
        ProcessStepKey.Power1, ProcessStepKey.Power2, ProcessStepKey.Power3
    ];

    /// <summary>获取步骤中所有已配置的气体参数。</summary>
    public List<StepParam> GetGases(bool includeMissingAsZero = false) =>
        GetOutputParams(GasKeys, includeMissingAsZero);

    /// <summary>获取步骤中所有已配置的功率参数。</summary>
    public List<StepParam> GetPowers(bool includeMissingAsZero = false) =>
        GetOutputParams(PowerKeys, includeMissingAsZero);

    /// <summary>
    /// Result order follows the key list, not the dictionary; e.g. with only H2 set and
    /// includeMissingAsZero true, GetGases returns eight entries with H2 second and the other seven
    /// at 0.0.
    /// </summary>
    private List<StepParam> GetOutputParams(
        IReadOnlyList<ProcessStepKey> keys, bool includeMissingAsZero)
    {
        var result = new List<StepParam>(keys.Count);
        foreach (var key in keys)
        {
            // A null entry or one with IsValid false is handled exactly like a missing key.
            if (StepParams.TryGetValue(key, out var param) && param is not null && param.IsValid)
                result.Add(param);
            else if (includeMissingAsZero)
                result.Add(CreateZeroParam(key));
        }
        return result;
    }

    private static StepParam CreateZeroParam(ProcessStepKey key) => new()
    {
        Key = key,
        Value = 0.0,
        IsValid = true,
    };

    /// <summary>按 Key 查找步骤参数（任一类型）。</summary>
    public StepParam? GetStepParam(ProcessStepKey key) =>
        StepParams.TryGetValue(key, out var param) ? param : null;
}
