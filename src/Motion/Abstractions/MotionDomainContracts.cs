/*
 * Defines the domain-level hardware contracts that sit above the raw card interface and work in
 * millimetres and async calls. Every axis and I/O handle implements IHardwareHandle, so it can be
 * addressed by a ResourceRef and located on a card by CardId and LocalIndex.
 * IHardwareHandleProvider returns a typed handle for a ResourceRef, or null through its nullable
 * results, and also lists all handles by kind. IMotionAxis handles single-axis moves, homing,
 * servo, torque and speed override, with optional velocity and ramp values, and
 * IMotionAxisCoordinator issues moves across several axes. MotionAxisHomeOptions holds the homing
 * settings; passing null to HomeAsync uses the axis defaults.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Resources;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 回零选项。
/// </summary>
public sealed class MotionAxisHomeOptions
{
    /// <summary>回零模式。</summary>
    public int Mode { get; set; }

    /// <summary>回零方向。</summary>
    public int Direction { get; set; }

    /// <summary>回零速度（mm/s）。</summary>
    public double VelocityMmPerSec { get; set; }

    /// <summary>加速度（mm/s²）。</summary>
    public double AccelerationMmPerSec2 { get; set; }

    /// <summary>减速度（mm/s²）。</summary>
    public double DecelerationMmPerSec2 { get; set; }

    /// <summary>回零偏移（mm）。</summary>
    public double OffsetMm { get; set; }
}

/// <summary>
/// 硬件句柄统一抽象。
/// 所有硬件实例（轴、DI、DO、AI、AO）共享基接口。
///
/// 所有继承此接口的句柄必须提供：
/// - Resource：标准资源引用
/// - DisplayName：显示名称
/// - CardId/LocalIndex：卡内定位信息
/// </summary>
public interface IHardwareHandle
{
    /// <summary>资源引用，用于统一寻址。</summary>
    ResourceRef Resource { get; }

    /// <summary>显示名称。</summary>
    string DisplayName { get; }

    /// <summary>所属卡索引。</summary>
    int CardId { get; }

    /// <summary>卡内局部索引。</summary>
    int LocalIndex { get; }
}

/// <summary>
/// 硬件句柄提供者。
/// 提供按资源引用查找硬件句柄的能力。
/// </summary>
public interface IHardwareHandleProvider
{
    // ── 按资源引用查找 ────────────────────────────────────────────────────

    /// <summary>根据资源引用获取运动轴句柄。</summary>
    IMotionAxis? GetAxis(ResourceRef axisRef);

    /// <summary>根据资源引用获取数字输入句柄。</summary>
    IDigitalInput? GetDigitalInput(ResourceRef inputRef);

    /// <summary>根据资源引用获取数字输出句柄。</summary>
    IDigitalOutput? GetDigitalOutput(ResourceRef outputRef);

    /// <summary>根据资源引用获取模拟输入句柄。</summary>
    IAnalogInput? GetAnalogInput(ResourceRef inputRef);

    /// <summary>根据资源引用获取模拟输出句柄。</summary>
    IAnalogOutput? GetAnalogOutput(ResourceRef outputRef);

    // ── 批量枚举 ──────────────────────────────────────────────────────────
    IReadOnlyList<IMotionAxis> Axes { get; }
    /// <summary>
    /// Each entry is an IHardwareHandle, so its Resource, CardId and LocalIndex identify it. Read
    /// returns the current level, and WaitAsync returns false if the expected level is not reached
    /// within timeoutMs.
    /// </summary>
    IReadOnlyList<IDigitalInput> DigitalInputs { get; }
    /// <summary>
    /// Output handles can be read back, and they are written with Set or SetAsync, which return a
    /// bool result.
    /// </summary>
    IReadOnlyList<IDigitalOutput> DigitalOutputs { get; }
    /// <summary>
    /// Analog input handles are read-only and return a double value.
    /// </summary>
    IReadOnlyList<IAnalogInput> AnalogInputs { get; }
    /// <summary>
    /// Analog output handles offer Read, Set and SetAsync, with a double value and a bool write
    /// result.
    /// </summary>
    IReadOnlyList<IAnalogOutput> AnalogOutputs { get; }
}

/// <summary>
/// 单轴运动句柄抽象。
/// </summary>
public interface IMotionAxis : IHardwareHandle
{
    /// <summary>轴参数。</summary>
    AxisParam Parameters { get; }

    /// <summary>轴状态标志（Enabled/Moving/InPosition/Homed/Limit/Alarm 等）。</summary>
    MotionStatus Status { get; }

    /// <summary>当前位置（mm）。</summary>
    double PositionMm { get; }

    /// <summary>轴是否空闲（未移动）。</summary>
    bool IsIdle { get; }

    /// <summary>轴是否已回零。</summary>
    bool IsHomed { get; }

    /// <summary>轴是否已使能。</summary>
    bool IsEnabled { get; }

    /// <summary>从底层卡刷新轴状态。</summary>
    void Refresh();

    /// <summary>异步绝对位置运动。</summary>
    Task<bool> MoveAbsAsync(double positionMm, double? velocityMmPerSec = null,
        double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default);

    /// <summary>异步相对增量运动。</summary>
    Task<bool> MoveRelAsync(double distanceMm, double? velocityMmPerSec = null,
        double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default);

    /// <summary>异步持续点动运动。</summary>
    Task<bool> JogAsync(double velocityMmPerSec,
        double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        CancellationToken ct = default);

    /// <summary>异步回零。</summary>
    Task<bool> StartHomeAsync(MotionAxisHomeOptions? options = null, CancellationToken ct = default);

    /// <summary>详细回零接口，选项为 null 时使用轴默认参数。</summary>
    Task<bool> HomeAsync(MotionAxisHomeOptions? options = null, CancellationToken ct = default);

    /// <summary>异步停止（减速停止）。</summary>
    Task StopAsync(CancellationToken ct = default);

    /// <summary>异步立即停止。</summary>
    Task ImmediateStopAsync(CancellationToken ct = default);

    /// <summary>使能轴伺服。</summary>
    Task<bool> EnableAsync(CancellationToken ct = default);

    /// <summary>关闭轴伺服使能。</summary>
    Task<bool> DisableAsync(CancellationToken ct = default);

    /// <summary>异步清除轴报警。</summary>
    Task<bool> ClearErrorAsync(CancellationToken ct = default);

    /// <summary>异步设置当前坐标位置。</summary>
    Task<bool> SetPositionAsync(double positionMm, CancellationToken ct = default);

    /// <summary>异步设置控制模式。</summary>
    Task<bool> SetControlModeAsync(MotionControlMode mode, CancellationToken ct = default);

    /// <summary>异步启动转矩控制模式。</summary>
    Task<bool> StartTorqueControlAsync(int torqueRaw, CancellationToken ct = default);

    /// <summary>异步修改转矩（不停止运动，只变化转矩值）。</summary>
    Task<bool> ChangeTorqueAsync(int torqueRaw, CancellationToken ct = default);

    /// <summary>读取当前转矩。null 表示读取失败或卡未初始化。</summary>
    int? GetTorque();

    /// <summary>读取当前控制模式。null 表示读取失败或卡未初始化。</summary>
    MotionControlMode? GetControlMode();

    /// <summary>设置轴速度倍率（0~100）。</summary>
    void SetSpeedOverride(int percent);
}

/// <summary>
/// 轴协调接口。
/// 屏蔽具体运动卡插值指令差异，提供统一的协调运动能力。
///
/// 适用场景：
/// - 多轴直线插补
/// - 圆弧插补
/// - 多轴无关轴运动
/// - 多轴点位运动
/// </summary>
public interface IMotionAxisCoordinator
{
    /// <summary>异步多轴直线插补运动。positions.Length 必须等于 axes.Length。</summary>
    Task<bool> LineMoveAsync(IReadOnlyList<IMotionAxis> axes, IReadOnlyList<double> positions,
        double velocityMmPerSec, double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default);

    /// <summary>异步圆弧运动。</summary>
    Task<bool> ArcMoveAsync(IMotionAxis axisX, IMotionAxis axisY,
        double endX, double endY, double centerX, double centerY, bool clockwise,
        double velocityMmPerSec, double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default);

    /// <summary>异步多轴无关轴运动。</summary>
    Task<bool> MultiAxisMoveAsync(IReadOnlyList<IMotionAxis> axes, IReadOnlyList<double> positionsOrDistances,
        MultiAxisMoveMode mode, double velocityMmPerSec,
        double? accelerationMmPerSec2 = null, double? decelerationMmPerSec2 = null,
        bool waitForCompletion = true, CancellationToken ct = default);

    /// <summary>异步点位运动。</summary>
    Task<bool> MoveToPointAsync(IReadOnlyList<IMotionAxis> axes, IReadOnlyList<double> positions,
        double velocityMmPerSec, CancellationToken ct = default);

    /// <summary>异步全部轴使能。</summary>
    Task<bool> EnableAllAsync(CancellationToken ct = default);

    /// <summary>异步全部轴关闭使能。</summary>
    Task<bool> DisableAllAsync(CancellationToken ct = default);

    /// <summary>急停。</summary>
    Task EmergencyStopAsync();

    /// <summary>全局轴速度倍率（0~100）。</summary>
    int GlobalSpeedOverride { get; }

    /// <summary>设置全局轴速度倍率。</summary>
    void SetGlobalSpeedOverride(int percent);
}

/// <summary>
/// 数字输入端口抽象。
/// </summary>
public interface IDigitalInput : IHardwareHandle
{
    /// <summary>读取当前值（true = 高/on，false = 低/off）。</summary>
    bool Read();

    /// <summary>异步等待输入到达预期值，超时返回 false。</summary>
    Task<bool> WaitAsync(bool expectedValue, int timeoutMs, CancellationToken ct = default);
}

/// <summary>
/// 数字输出端口抽象。
/// </summary>
public interface IDigitalOutput : IHardwareHandle
{
    /// <summary>读取当前值（true = 高/on，false = 低/off）。</summary>
    bool Read();

    /// <summary>写入值。</summary>
    bool Set(bool value);

    /// <summary>异步写入值。</summary>
    Task<bool> SetAsync(bool value, CancellationToken ct = default);
}

/// <summary>
/// 模拟输入端口抽象。
/// </summary>
public interface IAnalogInput : IHardwareHandle
{
    /// <summary>读取当前值。</summary>
    double Read();
}

/// <summary>
/// 模拟输出端口抽象。
/// </summary>
public interface IAnalogOutput : IHardwareHandle
{
    /// <summary>读取当前值。</summary>
    double Read();

    /// <summary>写入值。</summary>
    bool Set(double value);

    /// <summary>异步写入值。</summary>
    Task<bool> SetAsync(double value, CancellationToken ct = default);
}

/// <summary>
/// 模块硬件快照提供者。
/// </summary>
public interface IModuleHardwareProvider
{
    /// <summary>尝试获取指定模块的实时硬件快照。</summary>
    bool TryGetSnapshot(Guid moduleId, out ModuleHardwareSnapshot snapshot);
}

/// <summary>
/// 运动配置重新加载服务。
/// </summary>
public interface IMotionConfigurationReloadService
{
    /// <summary>从配置重新加载。</summary>
    void ReloadFromConfig();

    /// <summary>从配置重新加载轴参数。</summary>
    void ReloadAxisParamsFromConfig();
}
