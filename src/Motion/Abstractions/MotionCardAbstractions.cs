/*
 * Defines the motion-card contract: IMotionCard reports most operations as integer codes, where
 * the refresher here and DefaultMotionErrorMapper treat 0 as success, and separate capability
 * interfaces describe extra features a card class may also implement. The default RefreshAxes and
 * RefreshAxis members pass the card to MotionCardAxisStateRefresher. The refresher reads position,
 * speed, servo, status and done values from the card and writes them into the AxisState objects
 * held in Axes. If the card also implements IAxisStatusNormalizer, the refresher finds it by a
 * type test and uses it to translate the raw status. The default ErrorMapper is one shared
 * DefaultMotionErrorMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 轴错误清除卡能力。
/// </summary>
public interface IAxisErrorClearMotionCard
{
    /// <summary>
    /// Returns the card's raw code for the clear request, which ErrorMapper can translate into a
    /// MotionErrorCode.
    /// </summary>
    int ClearAxisError(int axisNo);
}

/// <summary>
/// 多轴点位运动能力。
/// </summary>
public interface IMultiAxisPointMotionCard
{
    /// <summary>
    /// Takes an axis-number array and a position array plus one set of velocity and ramp values for
    /// all listed axes, and returns the card's raw code.
    /// </summary>
    int MultiAxisAbsMove(int[] axisNos, double[] positions, double minVelocity, double maxVelocity, double acceleration, double deceleration);
    /// <summary>
    /// Relative form of MultiAxisAbsMove: it takes the same parameters, but with distances in place
    /// of absolute positions.
    /// </summary>
    int MultiAxisRelMove(int[] axisNos, double[] distances, double minVelocity, double maxVelocity, double acceleration, double deceleration);
}

/// <summary>
/// 轴回零状态查询能力。
/// </summary>
public interface IHomeStatusMotionCard
{
    /// <summary>
    /// The bool result tells whether the query itself worked, so a failed read is kept apart from
    /// an axis that reports it is not homed.
    /// </summary>
    bool TryGetHomeCompleted(int axisNo, out bool homed);
}

/// <summary>
/// 轴状态语义归一化。
/// 将供应商原始状态值转换为统一的 <see cref="MotionStatus"/> 标志。
/// </summary>
public interface IAxisStatusNormalizer
{
    /// <summary>
    /// 将供应商原始轴状态值归一化为正式语义。
    /// </summary>
    MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus);
}

/// <summary>
/// 轴控制模式显式读写能力。
/// </summary>
public interface IControlModeMotionCard
{
    /// <summary>
    /// Writes the mode for one axis and returns the card's raw code.
    /// </summary>
    int SetControlMode(int axisNo, MotionControlMode mode);
    /// <summary>
    /// Reads the mode into the out parameter; the return value is the card's raw code for the read.
    /// </summary>
    int GetControlMode(int axisNo, out MotionControlMode mode);
}

/// <summary>
/// 插补运动能力（直线/圆弧）。
/// </summary>
public interface IInterpolationMotionCard
{
    /// <summary>
    /// Straight-line interpolated move in the given coordinate system to the listed positions for
    /// the listed axes.
    /// </summary>
    int LineMove(int coordinateSystem, int[] axisNos, double[] positions, double minVelocity, double maxVelocity, double acceleration, double deceleration);
    /// <summary>
    /// Circular move in the plane of axisX and axisY, given by its end point and centre, with
    /// clockwise choosing the direction of travel.
    /// </summary>
    int ArcMove(int coordinateSystem, int axisX, int axisY, double endX, double endY, double centerX, double centerY, bool clockwise, double minVelocity, double maxVelocity, double acceleration, double deceleration);
}

/// <summary>
/// 模拟通道配置能力。
/// </summary>
public interface IAnalogConfigurableCard
{
    /// <summary>
    /// Analog input (AD) and analog output (DA) channel settings are passed as two separate lists.
    /// </summary>
    void ApplyAnalogConfig(IReadOnlyList<AnalogChannelConfig> adConfigs, IReadOnlyList<AnalogChannelConfig> daConfigs);
}

/// <summary>
/// 运动卡抽象。
/// </summary>
public interface IMotionCard : IDisposable
{
    /// <summary>卡 ID。</summary>
    int CardId { get; }

    /// <summary>卡名称。</summary>
    string CardName { get; }

    /// <summary>是否已初始化。</summary>
    bool IsInitialized { get; }

    /// <summary>执行初始化，返回错误码（0=成功）。</summary>
    /// <returns>错误码，0 表示成功。</returns>
    int Initialize();

    /// <summary>关闭运动卡。</summary>
    int Close();

    /// <summary>查询卡状态。</summary>
    int GetStatus();

    /// <summary>轴数量。</summary>
    int AxisCount { get; }

    /// <summary>数字输入数量。</summary>
    int DiCount { get; }

    /// <summary>数字输出数量。</summary>
    int DoCount { get; }

    /// <summary>模拟输入数量。</summary>
    int AdCount { get; }

    /// <summary>模拟输出数量。</summary>
    int DaCount { get; }

    /// <summary>轴运行时对象集合。</summary>
    IReadOnlyList<IAxis> Axes { get; }

    /// <summary>数字输入端口集合。</summary>
    IReadOnlyList<IDiPort> DiPorts { get; }

    /// <summary>数字输出端口集合。</summary>
    IReadOnlyList<IDoPort> DoPorts { get; }

    /// <summary>模拟输入端口集合。</summary>
    IReadOnlyList<IAdPort> AdPorts { get; }

    /// <summary>模拟输出端口集合。</summary>
    IReadOnlyList<IDaPort> DaPorts { get; }

    /// <summary>读取数字输入。</summary>
    int GetDi(int index, out int status);

    /// <summary>读取数字输出。</summary>
    int GetDo(int index, out int status);

    /// <summary>写入数字输出。</summary>
    int SetDo(int index, int value);

    /// <summary>读取模拟输入。</summary>
    int GetAd(int channel, out double value);

    /// <summary>读取模拟输出。</summary>
    int GetDa(int channel, out double value);

    /// <summary>写入模拟输出。</summary>
    int SetDa(int channel, double value);

    /// <summary>应用轴参数。</summary>
    void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams);

    /// <summary>读取轴位置。</summary>
    int GetPosition(int axisNo, out double position);

    /// <summary>设置当前轴位置。</summary>
    int SetPosition(int axisNo, double position);

    /// <summary>读取轴速度。</summary>
    int GetSpeed(int axisNo, out double speed);

    /// <summary>读取轴状态。</summary>
    int GetAxisStatus(int axisNo, out int status);

    /// <summary>读取轴到位状态。</summary>
    int GetAxisDone(int axisNo, out int status);

    /// <summary>设置轴伺服使能。</summary>
    int SetServo(int axisNo, int status);

    /// <summary>读取轴伺服使能。</summary>
    int GetServo(int axisNo, out int status);

    /// <summary>绝对位置运动。</summary>
    int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration);

    /// <summary>相对位置运动。</summary>
    int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration);

    /// <summary>点动运动。</summary>
    int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration);

    /// <summary>回零运动。</summary>
    int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm);

    /// <summary>减速停止。</summary>
    int AxisStop(int axisNo, double deceleration);

    /// <summary>急停。</summary>
    int AxisEStop(int axisNo, double deceleration);

    /// <summary>
    /// 刷新全部轴的运行时对象（各轴并行读取）。
    /// </summary>
    void RefreshAxes() => MotionCardAxisStateRefresher.RefreshAll(this);

    /// <summary>刷新单个轴的运行时对象。</summary>
    void RefreshAxis(int axisNo) => MotionCardAxisStateRefresher.RefreshOne(this, axisNo);

    /// <summary>供应商 API 返回码解释器。</summary>
    IMotionErrorMapper ErrorMapper => DefaultMotionErrorMapper.Shared;
}

/// <summary>
/// 供应商 API 返回码解释器。
/// </summary>
public interface IMotionErrorMapper
{
    /// <summary>供应商名称。</summary>
    string Vendor { get; }

    /// <summary>将原始返回码映射为统一错误码。</summary>
    MotionErrorCode Map(int rawCode);

    /// <summary>将原始返回码转换为运动结果。</summary>
    MotionResult ToResult(int rawCode, string? message = null);
}

/// <summary>
/// 默认运动错误映射实现，仅识别 0 为成功，其他代码保守地解释为 Unknown 以防吞噬错误。
/// </summary>
public class DefaultMotionErrorMapper : IMotionErrorMapper
{
    /// <summary>
    /// Shared instance returned by IMotionCard.ErrorMapper when a card does not override it; the
    /// class has no fields, so all cards can share it.
    /// </summary>
    public static readonly DefaultMotionErrorMapper Shared = new();

    /// <summary>
    /// Virtual, so a vendor subclass can report its own name.
    /// </summary>
    public virtual string Vendor => "Default";

    /// <summary>
    /// Only 0 maps to Success; any other code, for example -1 or 7, maps to Unknown, so no failure
    /// is reported as success. Vendor subclasses override this to recognise their own codes.
    /// </summary>
    public virtual MotionErrorCode Map(int rawCode)
        => rawCode == 0 ? MotionErrorCode.Success : MotionErrorCode.Unknown;
    /// <summary>
    /// Not virtual, but it calls the virtual Map, so a subclass that overrides Map also changes
    /// this result. The raw code is kept in the result next to the mapped one.
    /// </summary>
    public MotionResult ToResult(int rawCode, string? message = null)
        => new(Map(rawCode), rawCode, message);
}

/// <summary>
/// 轴状态刷新器：从运动卡读取位置、速度、伺服、状态与到位信号，写入轴运行时对象。
/// </summary>
public static class MotionCardAxisStateRefresher
{
    /// <summary>整卡轴刷新，各轴并行读取。</summary>
    public static void RefreshAll(IMotionCard card)
    {
        // Throws before any card member is touched.
        ArgumentNullException.ThrowIfNull(card);
        // If the card is not initialized or has no axes, the method returns without error and the
        // axis objects keep their last values.
        if (!card.IsInitialized || card.AxisCount <= 0) return;
        var axes = card.Axes;
        // The normalizer is the card itself when it implements the interface; otherwise it is
        // null, and raw status values are cast directly.
        var normalizer = card as IAxisStatusNormalizer;
        // Guards against an Axes list shorter than AxisCount: with AxisCount 8 and 6 axis objects,
        // only axes 0 to 5 are refreshed.
        var axisCount = Math.Min(card.AxisCount, axes.Count);
        // Parallel.For returns only after every axis has been refreshed. Card getters are called
        // at the same time for different axes, but each iteration writes only to its own axis
        // object.
        System.Threading.Tasks.Parallel.For(0, axisCount, axisNo => RefreshOne(card, axes, normalizer, axisNo));
    }

    /// <summary>单轴刷新。</summary>
    public static void RefreshOne(IMotionCard card, int axisNo)
    {
        ArgumentNullException.ThrowIfNull(card);
        // An axis number below 0 or at or above AxisCount, or a card that is not initialized, is
        // ignored without an error.
        if (!card.IsInitialized || axisNo < 0 || axisNo >= card.AxisCount) return;
        var axes = card.Axes;
        // A second bound check against the list itself, because Axes can hold fewer entries than
        // AxisCount.
        if (axisNo >= axes.Count) return;
        RefreshOne(card, axes, card as IAxisStatusNormalizer, axisNo);
    }

    /// <summary>
    /// Worker shared by both public methods; the callers have already checked the range and
    /// resolved the normalizer.
    /// </summary>
    private static void RefreshOne(IMotionCard card, IReadOnlyList<IAxis> axes, IAxisStatusNormalizer? normalizer, int axisNo)
    {
        // Only AxisState instances can be written; any other IAxis implementation is skipped by
        // the next line.
        BRAVANIA.Motion.Models.AxisState? axis = axes[axisNo] as BRAVANIA.Motion.Models.AxisState;
        if (axis is null) return;

        // Each reading is written only when its getter returns 0, so a failed read keeps the
        // previous value instead of writing 0. Each read is independent, so one failure does not
        // skip the reads that follow.
        if (card.GetPosition(axisNo, out var pos) == 0)
            axis.PositionMm = pos;

        if (card.GetSpeed(axisNo, out var spd) == 0)
            axis.SpeedMmPerSec = spd;

        // Any nonzero servo reading counts as on.
        if (card.GetServo(axisNo, out var servo) == 0)
            axis.IsServoOn = servo != 0;

        // Without a normalizer the raw integer is cast straight to the flags enum, so a raw value
        // of 6 becomes Moving | InPosition.
        if (card.GetAxisStatus(axisNo, out var rawStatus) == 0)
            axis.Status = normalizer is not null
                ? normalizer.NormalizeAxisStatus(axisNo, rawStatus)
                : (MotionStatus)rawStatus;

        // A done value of 0 means the axis is still moving; any nonzero value clears IsMoving.
        // This is set separately from the Moving flag in Status.
        if (card.GetAxisDone(axisNo, out var done) == 0)
            axis.IsMoving = done == 0;
    }
}

/// <summary>
/// 转矩模式运动能力。
/// </summary>
public interface ITorqueMotionCard
{
    /// <summary>
    /// Starts torque control on one axis using a torque value in the card's raw units.
    /// </summary>
    int StartTorqueControl(int axisNo, int torqueRaw);
    /// <summary>
    /// Changes the torque value while torque control is running, using the same raw units.
    /// </summary>
    int ChangeTorque(int axisNo, int torqueRaw);
    /// <summary>
    /// Reads the current torque into the out parameter in the same raw units; the return value is
    /// the read's raw code.
    /// </summary>
    int GetTorque(int axisNo, out int torqueRaw);
}

/// <summary>
/// 运动卡工厂接口，用于插件化创建运动卡实例。
/// </summary>
public interface IMotionCardFactory
{
    /// <summary>卡类型标识符。</summary>
    string CardType { get; }

    /// <summary>品牌/厂商名称。</summary>
    string Brand { get; }

    /// <summary>显示名称。</summary>
    string DisplayName { get; }

    /// <summary>创建运动卡实例。</summary>
    IMotionCard CreateCard(int cardId = 0, string? ipAddress = null);
}

/// <summary>
/// 轴运行时对象。
/// </summary>
public interface IAxis
{
    /// <summary>轴索引。</summary>
    int Index { get; }

    /// <summary>轴名称。</summary>
    string Name { get; }

    /// <summary>轴参数（配置）。</summary>
    AxisParam Param { get; }

    /// <summary>当前位置（mm）。</summary>
    double PositionMm { get; }

    /// <summary>目标位置（mm）。</summary>
    double TargetPositionMm { get; }

    /// <summary>当前速度（mm/s）。</summary>
    double SpeedMmPerSec { get; }

    /// <summary>当前加速度（mm/s²）。</summary>
    double AccelerationMmPerSec2 { get; }

    /// <summary>是否正在运动。</summary>
    bool IsMoving { get; }

    /// <summary>是否伺服使能。</summary>
    bool IsServoOn { get; }

    /// <summary>轴状态标志。</summary>
    MotionStatus Status { get; }

    /// <summary>轴运动曲线数据。</summary>
    MotionCurveData MotionCurve { get; }

}


/// <summary>命名输入/输出通道能力。</summary>
public interface INamedChannelMotionCard
{
    /// <summary>
    /// Takes one name list per channel kind, in the order digital inputs, digital outputs, analog
    /// inputs, analog outputs.
    /// </summary>
    void ApplyChannelNames(
        IReadOnlyList<ChannelParam> diChannels,
        IReadOnlyList<ChannelParam> doChannels,
        IReadOnlyList<ChannelParam> aiChannels,
        IReadOnlyList<ChannelParam> aoChannels);
}

/// <summary>
/// 数字输入端口。
/// </summary>
public interface IDiPort
{
    /// <summary>端口索引。</summary>
    int Index { get; }

    /// <summary>端口名称。</summary>
    string Name { get; }

    /// <summary>当前值。</summary>
    bool Value { get; }
}

/// <summary>
/// 数字输出端口。
/// </summary>
public interface IDoPort
{
    /// <summary>端口索引。</summary>
    int Index { get; }

    /// <summary>端口名称。</summary>
    string Name { get; }

    /// <summary>当前值。</summary>
    bool Value { get; set; }
}

/// <summary>
/// 模拟输入端口。
/// </summary>
public interface IAdPort
{
    /// <summary>端口索引。</summary>
    int Index { get; }

    /// <summary>端口名称。</summary>
    string Name { get; }

    /// <summary>当前值。</summary>
    double Value { get; }
}


/// <summary>
/// 模拟输出端口。
/// </summary>
public interface IDaPort
{
    /// <summary>端口索引。</summary>
    int Index { get; }

    /// <summary>端口名称。</summary>
    string Name { get; }

    /// <summary>当前值。</summary>
    double Value { get; set; }
}
