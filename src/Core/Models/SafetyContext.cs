/*
 * Describes one action submitted for a safety check as a set of nullable fields, of which each
 * factory fills only those that matter for its check type. ForIo marks subject and operation only
 * for DO; a DI or DA request gets None for both. ForAnalogOutput also uses CheckType Io, stores
 * the channel in BitNo and the value in AnalogValue. The condition-group factories trim ids, put
 * them in ConditionGroupIds and build a description text; ConditionGroupIds starts as an empty
 * list, never null, for contexts from other factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Core.Resources;

namespace BRAVANIA.Core.Models;

/// <summary>
/// 安全校验动作之上下文
/// 具体描述当前业务请求的具体属性
/// </summary>
public sealed class SafetyContext
{
    /// <summary>
    /// 被校验动作类型
    /// </summary>
    public SafetyCheckType CheckType { get; set; }

    /// <summary>
    /// 操作主务标识
    /// </summary>
    public SafetySubjectType SubjectType { get; set; }

    /// <summary>
    /// 操作种类具体标识 (启动、停止、禁用切换)
    /// </summary>
    public SafetyOperationKind OperationKind { get; set; }

    /// <summary>
    /// 目标轴编号
    /// </summary>
    public int? AxisNo { get; set; }

    /// <summary>
    /// 目标轴名称
    /// </summary>
    public string? AxisName { get; set; }

    /// <summary>
    /// 资源引用（可选，用于优先按 ID 匹配）
    /// </summary>
    public ResourceRef? HardwareRef { get; set; }

    /// <summary>
    /// 目标卡号
    /// </summary>
    public string? CardNo { get; set; }

    /// <summary>
    /// 目标位号
    /// </summary>
    public int? BitNo { get; set; }

    /// <summary>
    /// 目标 IO 类型
    /// </summary>
    public IoType? IoType { get; set; }

    /// <summary>
    /// 待切换之状态
    /// </summary>
    public bool? ExpectedState { get; set; }

    /// <summary>
    /// 模拟量生效数值
    /// </summary>
    public double? AnalogValue { get; set; }

    /// <summary>
    /// 变量 Key
    /// </summary>
    public string? VariableKey { get; set; }

    /// <summary>
    /// 变量要求提供的值
    /// </summary>
    public double? ExpectedValue { get; set; }

    /// <summary>
    /// 变量校验操作表达式 (=, !=, >, <, >=, <=)
    /// </summary>
    public string? VariableOperator { get; set; }

    /// <summary>
    /// 安全监控视图专用辨识段落标记
    /// </summary>
    public string? SectionName { get; set; }

    /// <summary>
    /// 条件组集合（引用）。
    /// 当非空时，由于该规则执行的是 OR / Any 业务校验，校验自动融合多个子组条件。
    /// </summary>
    public List<string> ConditionGroupIds { get; set; } = [];

    /// <summary>
    /// 在轨迹前置目标点
    /// </summary>
    public double? TargetPosition { get; set; }

    /// <summary>
    /// 日志文案
    /// </summary>
    public string? OperationDescription { get; set; }

    /// <summary>
    /// 按轴坐标/移动校验创建之环境
    /// </summary>
    public static SafetyContext ForAxisPosition(int axisNo, string? axisName, double targetPosition) => new()
    {
        CheckType = SafetyCheckType.AxisPosition,
        SubjectType = SafetySubjectType.Axis,
        AxisNo = axisNo,
        AxisName = axisName,
        TargetPosition = targetPosition
    };

    /// <summary>
    /// 按开关量 IO 操作校验创建之环境
    /// </summary>
    public static SafetyContext ForIo(string? cardNo, int bitNo, IoType ioType, bool expectedState) => new()
    {
        CheckType = SafetyCheckType.Io,
        SubjectType = ioType == Core.Models.IoType.DO ? SafetySubjectType.Do : SafetySubjectType.None,
        OperationKind = ioType == Core.Models.IoType.DO ? SafetyOperationKind.WriteDo : SafetyOperationKind.None,
        CardNo = cardNo,
        BitNo = bitNo,
        IoType = ioType,
        ExpectedState = expectedState
    };

    /// <summary>
    /// 按模拟量输出校验创建之环境
    /// </summary>
    public static SafetyContext ForAnalogOutput(string? cardNo, int channel, double value) => new()
    {
        CheckType = SafetyCheckType.Io,
        SubjectType = SafetySubjectType.AnalogOutput,
        OperationKind = SafetyOperationKind.WriteDa,
        CardNo = cardNo,
        BitNo = channel,
        IoType = Core.Models.IoType.DA,
        AnalogValue = value
    };

    /// <summary>
    /// 按环境变量校验创建之环境
    /// </summary>
    public static SafetyContext ForVariable(string variableKey, string variableOperator, double? expectedValue) => new()
    {
        CheckType = SafetyCheckType.Variable,
        VariableKey = variableKey,
        VariableOperator = variableOperator,
        ExpectedValue = expectedValue
    };

    /// <summary>
    /// 针对区块辨识校验之环境
    /// </summary>
    public static SafetyContext ForSection(string sectionName) => new()
    {
        CheckType = SafetyCheckType.CustomSection,
        SectionName = sectionName
    };

    /// <summary>
    /// 针对单个条件组的校验环境。
    /// </summary>
    public static SafetyContext ForConditionGroup(string groupId)
    {
        // Null, empty or whitespace-only ids throw; the trimmed id is reused for SectionName, the
        // single list entry and the description, so " G1 " becomes "G1" and "ConditionGroup.G1".
        ArgumentException.ThrowIfNullOrWhiteSpace(groupId);
        return new SafetyContext
        {
            CheckType = SafetyCheckType.ConditionGroup,
            SectionName = groupId.Trim(),
            ConditionGroupIds = [groupId.Trim()],
            OperationDescription = $"ConditionGroup.{groupId.Trim()}"
        };
    }

    /// <summary>
    /// 针对多个条件组的 OR / Any 校验环境。
    /// </summary>
    public static SafetyContext ForConditionGroups(IEnumerable<string> groupIds)
    {
        // Only a null sequence throws; an empty or all-blank sequence still produces a context
        // with no group ids.
        ArgumentNullException.ThrowIfNull(groupIds);
        // Blank entries are dropped, the rest trimmed and deduplicated ignoring case, keeping the
        // first spelling and order: ["a", " A ", "", "b"] becomes ["a", "b"].
        var ids = groupIds
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // SectionName is filled only when exactly one id remains, matching ForConditionGroup; with
        // ["a", "b"] it is null and the description is "ConditionGroup.a,b", while no ids give
        // plain "ConditionGroup".
        return new SafetyContext
        {
            CheckType = SafetyCheckType.ConditionGroup,
            SectionName = ids.Count == 1 ? ids[0] : null,
            ConditionGroupIds = ids,
            OperationDescription = ids.Count == 0
                ? "ConditionGroup"
                : $"ConditionGroup.{string.Join(",", ids)}"
        };
    }
}
