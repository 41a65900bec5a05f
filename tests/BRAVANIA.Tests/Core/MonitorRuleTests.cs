/*
 * Tests monitor rules: how conditions evaluate, how safety decisions map to alarm levels, and
 * which issue codes the catalog validator reports for a faulty catalog.
 */
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Models;
using BRAVANIA.Core.Rules.Conditions;

namespace BRAVANIA.Tests.Core;

public class MonitorRuleTests
{
    [Fact]
    public void ConditionsEvaluate()
    {
        Assert.True(MonitorConditionEvaluator.EvaluateNumber(new MonitorCondition { Operator = ComparisonOperator.Greater, Operand = 5 }, 6));
        // RangeOutside inverts the range test: 6 lies outside 1 to 5 and matches, while 3 lies
        // inside and does not.
        Assert.True(MonitorConditionEvaluator.EvaluateNumber(new MonitorCondition { UseRange = true, Min = 1, Max = 5, RangeOutside = true }, 6));
        Assert.False(MonitorConditionEvaluator.EvaluateNumber(new MonitorCondition { UseRange = true, Min = 1, Max = 5, RangeOutside = true }, 3));
        // Enum values match after trimming and ignoring case.
        Assert.True(MonitorConditionEvaluator.EvaluateEnum(new MonitorCondition { ExpectedValue = "on" }, " ON "));
        // In All mode an empty list gives false rather than a vacuous true.
        Assert.False(MonitorConditionEvaluator.Combine(SafetyConditionMatchMode.All, []));
    }

    [Fact]
    public void DecisionsMapToAlarmLevels()
    {
        Assert.Equal(AlarmLevel.Info, MonitorReactionLevels.MapDecisionToAlarmLevel(SafetyDecision.Allowed));
        // The decision a new SafetyReaction starts with must map to Warning.
        Assert.Equal(AlarmLevel.Warning, MonitorReactionLevels.MapDecisionToAlarmLevel(new SafetyReaction().Decision));
        Assert.Equal(AlarmLevel.Error, MonitorReactionLevels.MapDecisionToAlarmLevel(SafetyDecision.BlockedAndStop));
        Assert.Equal(AlarmLevel.Fatal, MonitorReactionLevels.MapDecisionToAlarmLevel(SafetyDecision.BlockedAndEmergencyStop));
    }

    [Fact]
    public void BadCatalogGivesIssueCodes()
    {
        // Min 5 above Max 1 makes this range invalid.
        var range = new MonitorCondition { ConditionId = "c1", VarType = MonitorVarType.Number, UseRange = true, Min = 5, Max = 1, VariablePath = "a/b" };
        var catalog = new MonitorRuleCatalog
        {
            Rules =
            [
                new MonitorRule { Id = "R1", Alarm = new AlarmReaction(), Conditions = [new MonitorCondition { ConditionId = "c0", VariablePath = "a/b" }] },
                new MonitorRule { Id = " r1 ", Enabled = false },
                new MonitorRule { Id = "R2", Alarm = new AlarmReaction(), Conditions = [range] },
                new MonitorRule { Id = "", Alarm = new AlarmReaction() },
            ]
        };

        // R1 and " r1 " count as the same id, so ids are compared after trimming and ignoring
        // case, and the disabled rule still counts. Rule R1's condition gives no issue, so exactly
        // three codes come back, in rule order.
        var issues = MonitorRuleCatalogValidator.Validate(catalog);

        Assert.Equal(["DuplicateId", "ConditionRangeInvalid", "IdRequired"], issues.Select(i => i.Code));
        // The message is Chinese text ending in full-width punctuation, so the suffix must match
        // those exact characters.
        Assert.EndsWith("（Min > Max）。", issues[1].Message);
    }
}
