namespace BRAVANIA.Core.Security;

/// <summary>
/// 审计策略。
/// </summary>
public enum AuditPolicy
{
    /// <summary>兼容历史枚举值，不应用于新的安全审计事件。</summary>
    None = 0,

    /// <summary>
    /// 控制面动作，只携带元数据。
    /// </summary>
    Default = 1,

    /// <summary>参数变更事件。附参数快照。</summary>
    WithParameters = 2,

    /// <summary>
    /// 需要强证据的事件。始终写入完整快照。
    /// </summary>
    AlwaysWithFullSnapshot = 3,

    /// <summary>
    /// 必须有理由的事件。要求填写审计理由，始终写入完整快照。
    /// </summary>
    AlwaysWithFullSnapshotAndJustification = 4
}
