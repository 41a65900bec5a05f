namespace BRAVANIA.Core.Resources;

/// <summary>
/// 已收口的平台资源类型。
/// </summary>
public enum ResourceKind
{
    /// <summary>模块（板卡）。</summary>
    Module = 0,
    /// <summary>点位（系统/工艺）。</summary>
    Point = 1,
    /// <summary>轴。</summary>
    Axis = 2,
    /// <summary>数字输入。</summary>
    DigitalIn = 3,
    /// <summary>数字输出。</summary>
    DigitalOut = 4,
    /// <summary>模拟输入。</summary>
    AnalogIn = 5,
    /// <summary>模拟输出。</summary>
    AnalogOut = 6,
    /// <summary>网络连接。</summary>
    Tcp = 7,
    /// <summary>全局变量。</summary>
    Variable = 8,
    /// <summary>状态流局部变量。</summary>
    FlowVariable = 9,
    /// <summary>视觉模板。</summary>
    VisionTemplate = 10,
    /// <summary>运动标定。</summary>
    Calibration = 11,
    /// <summary>运动轨迹/路径。</summary>
    Trajectory = 12,
    /// <summary>状态流。</summary>
    Flow = 13,
    /// <summary>配方。</summary>
    Recipe = 14,
    /// <summary>规则。</summary>
    Rule = 15,
    /// <summary>三色灯。</summary>
    SignalTower = 16,
    /// <summary>真空计。</summary>
    VacuumGauge = 17,
    /// <summary>流量计。</summary>
    FlowMeter = 18,
    /// <summary>流量控制器 (MFC)。</summary>
    MassFlowController = 19,
    /// <summary>等离子电源 (RF)。</summary>
    PlasmaPowerSupply = 20,
    /// <summary>加热器。</summary>
    Heater = 21,
    /// <summary>阀门。</summary>
    Valve = 22,
    /// <summary>相机。</summary>
    Camera = 23,
    /// <summary>机器人。</summary>
    Robot = 24,
    /// <summary>气缸/翻板（开合两态）。</summary>
    Cylinder = 25,
    /// <summary>Slot Map（Wafer Mapping）。</summary>
    SlotMap = 26,
}
