/*
 * Defines configuration option classes that bind to configuration sections named by ConfigPath
 * attributes. The sections cover the emergency-stop input, motion cards with their axes and IO
 * channels, plugin enablement, safety monitoring, safety rule locations and the UI theme. Nested
 * types such as MotionCardOptions, MotionAxisOptions and RulePathRef carry no attribute and are
 * reached through their parent option classes. Every property has an initializer, so an instance
 * created without configuration values holds usable defaults, such as a 60-second move timeout and
 * Light colors.
 */
using BRAVANIA.Core.Config;

namespace BRAVANIA.Core.Config.Options;

[ConfigPath("IO:DI")]
public sealed class IoDiOptions
{
    /// <summary>
    /// The -1 default keeps an unset value apart from any non-negative input number.
    /// </summary>
    public int EmergencyStop { get; set; } = -1;
}

/// <summary>
/// 运动轴配置
/// </summary>
public sealed class MotionAxisOptions
{
    /// <summary>轴名称</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>轴类型：0=脉冲轴，1=伺服轴</summary>
    public int Type { get; set; } = 0;

    /// <summary>是否启用</summary>
    public bool IsEnabled { get; set; } = false;

    /// <summary>脉冲当量（脉冲/毫米）</summary>
    public double PulsePerMm { get; set; } = 1000;

    /// <summary>输入脉冲模式</summary>
    public int PulseInputMode { get; set; } = 4;

    /// <summary>输出脉冲模式</summary>
    public int PulseOutputMode { get; set; } = 4;

    /// <summary>运行模式：0=梯形速度，1=S型速度</summary>
    public int ProfileType { get; set; } = 0;

    /// <summary>起始速度（毫米/秒）</summary>
    public double StartingVelocity { get; set; } = 5;

    /// <summary>最大速度（毫米/秒）</summary>
    public double MaxVelocity { get; set; } = 100;

    /// <summary>加速度（毫米/毫秒）</summary>
    public double Acceleration { get; set; } = 0.01;

    /// <summary>减速度（毫米/毫秒）</summary>
    public double Deceleration { get; set; } = 0.01;

    /// <summary>最大加加速度（毫米/秒立方）</summary>
    public double MaxJerk { get; set; } = 10000;

    /// <summary>过渡时间（毫秒）</summary>
    public double TransitionTime { get; set; } = 100;

    /// <summary>回零方向：0=负方向，1=正方向</summary>
    public int HomeDirection { get; set; } = 0;

    /// <summary>回零模式：0=低速回零，1=高速回零</summary>
    public int HomeMode { get; set; } = 0;

    /// <summary>回零速度（毫米/秒）</summary>
    public double HomeVelocity { get; set; } = 10;

    /// <summary>回零加速度（毫米/毫秒）</summary>
    public double HomeAcceleration { get; set; } = 0;

    /// <summary>回零偏移量（毫米）</summary>
    public double HomeOffset { get; set; } = 0;

    /// <summary>硬限位开关使能</summary>
    public bool HardLimitEnable { get; set; } = true;

    /// <summary>硬限位开关逻辑：false=常开，true=常闭</summary>
    public bool HardLimitLogic { get; set; } = true;

    /// <summary>停止模式：0=立即停止，1=减速停止</summary>
    public int StopMode { get; set; } = 0;

    /// <summary>软限位开关使能</summary>
    public bool EnableSoftLimit { get; set; } = false;

    /// <summary>正软限位值（单位）</summary>
    public double SoftLimitPositive { get; set; } = 30000;

    /// <summary>负软限位值（单位）</summary>
    public double SoftLimitNegative { get; set; } = -30000;

    /// <summary>伺服报警开关使能</summary>
    public bool AlarmEnable { get; set; } = true;

    /// <summary>伺服报警逻辑：false=常开，true=常闭</summary>
    public bool AlarmLogic { get; set; } = true;

    /// <summary>是否启用到位检查</summary>
    public bool EnableInPositionCheck { get; set; } = true;

    /// <summary>到位窗口（单位）</summary>
    public double InPositionWindow { get; set; } = 0.01;

    /// <summary>到位稳定时间（毫秒）</summary>
    public int InPositionSettle { get; set; } = 20;
}

/// <summary>
/// 运动控制卡配置
/// </summary>
public sealed class MotionCardOptions
{
    /// <summary>卡ID</summary>
    public int CardId { get; set; } = 0;

    /// <summary>卡类型：Simulate=仿真卡，Adlink=ADLINK运动控制卡</summary>
    public string CardType { get; set; } = "Simulate";

    /// <summary>卡名称（用于界面显示）</summary>
    public string CardName { get; set; } = string.Empty;

    /// <summary>IP地址（仅用于支持的卡类型）</summary>
    public string IpAddress { get; set; } = string.Empty;

    /// <summary>轴数量</summary>
    public int AxisCount { get; set; } = 0;

    /// <summary>数字输入通道数量</summary>
    public int DiCount { get; set; } = 0;

    /// <summary>数字输出通道数量</summary>
    public int DoCount { get; set; } = 0;

    /// <summary>模拟输入通道数量</summary>
    public int AdCount { get; set; } = 0;

    /// <summary>模拟输出通道数量</summary>
    public int DaCount { get; set; } = 0;

    /// <summary>轴配置列表</summary>
    public List<MotionAxisOptions> Axis { get; set; } = new();

    /// <summary>数字输入配置列表</summary>
    public List<MotionIoChannelOptions> Di { get; set; } = new();

    /// <summary>数字输出配置列表</summary>
    public List<MotionIoChannelOptions> Do { get; set; } = new();

    /// <summary>模拟输入配置列表</summary>
    public List<MotionAnalogChannelOptions> Ai { get; set; } = new();

    /// <summary>模拟输出配置列表</summary>
    public List<MotionAnalogChannelOptions> Ao { get; set; } = new();
}

/// <summary>
/// 运动控制系统配置
/// </summary>
[ConfigPath("Motion")]
public sealed class MotionOptions
{
    /// <summary>
    /// Holds one entry per motion card, each with its own axis, digital and analog channel lists;
    /// the default is an empty list, not null.
    /// </summary>
    public List<MotionCardOptions> Cards { get; set; } = new();

    /// <summary>默认移动超时时间（秒）</summary>
    public int MoveTimeout { get; set; } = 60;
}


/// <summary>
/// The dictionary below starts empty, so before any configuration is loaded no plugin has an entry.
/// </summary>
[ConfigPath("Plugins")]
public sealed class PluginEnablementOptions
{
    /// <summary>
    /// 插件 ID 到启用状态映射的配置。
    /// 字典键即插件的逻辑 Id（由 AssemblyName 推导），值为是否启用。
    /// 下次加载配置时将自动补全缺失的条目（默认启用）。
    /// </summary>
    public Dictionary<string, bool> EnabledById { get; set; } = new();
}

/// <summary>
/// Wraps a single configuration path string, so that each safety rule category in
/// SafetyRulesOptions can point at its own location.
/// </summary>
public sealed class RulePathRef
{
    /// <summary>
    /// An empty string by default, so a new reference names no path.
    /// </summary>
    public string ConfigPath { get; set; } = string.Empty;
}

/// <summary>
/// 安全管理配置
/// </summary>
[ConfigPath("Safety")]
public sealed class SafetyOptions
{
    /// <summary>系统安全状态监控的时间间隔（毫秒）</summary>
    public int MonitorIntervalMs { get; set; } = 500;

    /// <summary>
    /// 急停输入位的监测扫描间隔（毫秒）。<br/>
    /// 抗误触发推荐使用 <b>200 – 500 ms</b>：AC/DC 继电器常开触点接触抖动约 5–30 ms，
    /// 扫描间隔足够长可自动滤除抖动尖峰，无需额外硬件电路。<br/>
    /// 过小（&lt;100 ms）会因瞬时接触不良导致误触发；
    /// 过大（&gt;1000 ms）则会显著延迟真实急停的响应。
    /// </summary>
    public int EmergencyStopMonitorIntervalMs { get; set; } = 200;

    /// <summary>强制检查是否允许执行硬件指令（Safety Gate）</summary>
    public bool EnforceCommandSafetyChecks { get; set; } = true;

    /// <summary>调试时，允许对安全指令进行旁路（较低执行要求）</summary>
    public bool ShowDebugSafetyCheckPrompt { get; set; } = true;
}

/// <summary>
/// 安全规则配置（条件组）
/// </summary>
[ConfigPath("SafetyRules")]
public sealed class SafetyRulesOptions
{
    /// <summary>
    /// Each of the four rule categories gets its own RulePathRef instance. The references can
    /// therefore be set independently, and none of them is null by default.
    /// </summary>
    public RulePathRef Var { get; set; } = new();
    public RulePathRef Io { get; set; } = new();
    public RulePathRef Axis { get; set; } = new();
    public RulePathRef ConditionGroups { get; set; } = new();
}

/// <summary>
/// 主题配置
/// </summary>
[ConfigPath("Theme")]
public sealed class ThemeOptions
{
    /// <summary>
    /// UI 配色模式。
    /// 当前支持: Dark, Light。
    /// </summary>
    public string ColorMode { get; set; } = "Light";
}
