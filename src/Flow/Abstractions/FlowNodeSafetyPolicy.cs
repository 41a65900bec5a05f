namespace BRAVANIA.Flow.Abstractions
{
    /// <summary>
    /// 流程节点与运动控制联锁的安全策略。
    /// </summary>
    public enum FlowNodeSafetyPolicy
    {
        /// <summary>
        /// 不参与运动控制联锁。适用于纯流程控制、IO、等待、计数、日志等节点。
        /// </summary>
        None = 0,

        /// <summary>
        /// 建议参与联锁。适用于机器人取放、工艺步骤等默认安全策略。
        /// </summary>
        Optional = 1,

        /// <summary>
        /// 必须参与联锁。适用于直接调用 MC 主动控制 API 的节点，如绝对运动、寸动、原点、清警。
        /// </summary>
        Required = 2
    }
}
