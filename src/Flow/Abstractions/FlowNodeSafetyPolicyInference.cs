using System;
using System.Collections.Generic;
using System.Linq;

namespace BRAVANIA.Flow.Abstractions
{
    /// <summary>
    /// 节点安全分类推断器。属性标注优先于这些约定。
    /// </summary>
    public static class FlowNodeSafetyPolicyInference
    {
        /// <summary>
        /// Exact group names, case-insensitive after trimming, for which no interlock is inferred.
        /// </summary>
        private static readonly string[] NoneGroups =
        {
            "流程控制", "数据处理", "变量操作",
            "Flow Control", "Data Processing", "Variable"
        };

        private static readonly string[] OptionalGroups =
        {
            "Hardware", "硬件控制", "IO", "I/O", "机器人", "Robot"
        };

        /// <summary>
        /// These tokens are matched as substrings of the NodeType. For example, "ResetCounter"
        /// matches through both "Reset" and "Set".
        /// </summary>
        private static readonly string[] OptionalNodeTypeTokens =
        {
            "Set", "Send", "Write", "Reset", "Connect", "Link",
            "Open", "Close", "Enable", "Disable", "Start", "Run",
            "Stop", "Move", "Home", "Capture", "Pick", "Place",
            "Push", "Retract", "Cylinder", "Alarm", "Abort", "Pause"
        };

        /// <summary>
        /// Order matters here. Required is checked first, so a group that contains "Motion" wins
        /// even over an entry in NoneGroups, while "Process" inside a NoneGroups entry such as
        /// "Data Processing" does not. None groups are checked before the Optional tokens, so
        /// "SetVariable" in group "Variable" stays None. Anything unmatched gets None.
        /// </summary>
        public static FlowNodeSafetyPolicy Infer(string nodeType, string group)
        {
            // These are substring checks. A group such as "Motion Control" or a NodeType such as
            // "ProcessStep" yields Required.
            if (ContainsAny(group, "运动控制", "Motion Control", "Motion") ||
                (ContainsAny(group, "Process", "制程", "工艺") && !MatchesAny(group, NoneGroups)) ||
                ContainsAny(nodeType, "Process", "制程", "工艺"))
                return FlowNodeSafetyPolicy.Required;
            if (MatchesAny(group, NoneGroups)) return FlowNodeSafetyPolicy.None;
            if (MatchesAny(group, OptionalGroups) ||
                ContainsAny(nodeType, OptionalNodeTypeTokens))
                return FlowNodeSafetyPolicy.Optional;
            return FlowNodeSafetyPolicy.None;
        }

        /// <summary>
        /// The value is trimmed and compared in full. A null value never matches.
        /// </summary>
        private static bool MatchesAny(string value, IEnumerable<string> candidates)
            => candidates.Any(candidate =>
                string.Equals(value?.Trim(), candidate, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A null or blank value never matches, so a missing group falls through to the NodeType
        /// checks.
        /// </summary>
        private static bool ContainsAny(string value, params string[] candidates)
            => !string.IsNullOrWhiteSpace(value) &&
               candidates.Any(candidate =>
                   value.IndexOf(candidate, StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
