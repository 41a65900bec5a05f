namespace BRAVANIA.Core.Enums;

/// <summary>
/// 系统状态。
/// </summary>
public enum BRAVANIASystemState
{
    /// <summary>未初始化</summary>
    NotInitialized,

    /// <summary>初始化中</summary>
    Initializing,

    /// <summary>待机（Idle）</summary>
    Idle,

    /// <summary>运行中（Running）</summary>
    Running,

    /// <summary>暂停（Paused）</summary>
    Paused,

    /// <summary>停止中</summary>
    Stopping,

    /// <summary>已停止</summary>
    Stopped,

    /// <summary>报警中</summary>
    Alarmed,

    /// <summary>急停中</summary>
    EmergencyStopped,

    /// <summary>故障</summary>
    Faulted
}
