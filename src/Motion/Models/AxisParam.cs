/*
 * Holds one axis's configuration as a bindable object: pulse scaling, the four profile values and
 * profile options, homing, stop mode, limit and alarm signals, and in-position checking. Every
 * property except Index writes its private field through SetProperty, which compares the old and
 * new value with EqualityComparer<T>.Default and raises PropertyChanged only on a real change, so
 * bound views refresh only when something differs. Index is a plain auto-property and raises
 * nothing. Defaults come from the field initializers, the constructor adds none, and no setter
 * checks ranges.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 轴完整参数集。
    /// 涵盖运动参数、安全限位、到位判定全量字段。
    /// 支持 INotifyPropertyChanged：任何属性变更自动通知 UI，可直接双向绑定。
    /// </summary>
    public class AxisParam : INotifyPropertyChanged
    {
        #region 基础信息

        private string _name = string.Empty;
        private int _type;
        private bool _isEnabled;

        #endregion

        #region 脉冲/单位换算

        /// <summary>
        /// With the default, 1000 pulses stand for 1 mm, so 2.5 mm corresponds to 2500 pulses.
        /// </summary>
        private double _pulsePerMm = 1000d;
        /// <summary>
        /// Both pulse modes start at 4 and are kept as raw integers; this class gives them no
        /// meaning.
        /// </summary>
        private int _pulseInputMode = 4;
        private int _pulseOutputMode = 4;

        #endregion

        #region 运动参数（逐段存储）

        /// <summary>起跳速度(mm/s) - PreMove 第1位，启动时的初始速度。</summary>
        private double _startingVelocity = 5d;
        /// <summary>运行速度 - PreMove 第2位，最大运行速度/速度上限。</summary>
        private double _maxVelocityMmPerSec = 100d;
        /// <summary>加速度(mm/ms²) - PreMove 第3位。</summary>
        private double _accelerationMmPerSec2 = 0.01;
        /// <summary>减速度(mm/ms²) - PreMove 第4位。</summary>
        private double _decelerationMmPerSec2 = 0.01;
        /// <summary>
        /// This field has no initializer, so the profile starts at the enum's zero value.
        /// </summary>
        private VelocityProfileType _profileType;
        /// <summary>
        /// Starts at 10000 and is stored whichever ProfileType is chosen.
        /// </summary>
        private double _maxJerk = 10000d;
        private double _transitionTimeMs = 100d;

        #endregion

        #region 回零参数

        /// <summary>
        /// Homing direction and mode start at 0; like the other int codes here, they are not
        /// checked against any range.
        /// </summary>
        private int _homeDirection;
        private int _homeMode;
        /// <summary>
        /// Homing speed starts at 10 mm/s, while homing acceleration and offset stay 0 until set.
        /// </summary>
        private double _homeVelocityMmPerSec = 10d;
        private double _homeAccelerationMmPerSec2;
        private double _homeOffsetMm;

        #endregion

        #region 停止模式

        /// <summary>
        /// Starts at 0, which the StopMode comment defines as immediate stop.
        /// </summary>
        private int _stopMode;

        #endregion

        #region 安全限位

        /// <summary>
        /// Hard-limit and alarm inputs start enabled with logic true, which their property comments
        /// define as active-low.
        /// </summary>
        private bool _hardLimitEnable = true;
        private bool _hardLimitLogic = true;
        private bool _alarmEnable = true;
        private bool _alarmLogic = true;
        /// <summary>
        /// The soft limits start at the whole double range, so even with EnableSoftLimit true no
        /// finite position lies beyond them until real limits are set.
        /// </summary>
        private double _softLimitPositiveMm = double.MaxValue;
        private double _softLimitNegativeMm = double.MinValue;
        private bool _enableSoftLimit = true;

        #endregion

        #region 到位判定

        /// <summary>
        /// In-position checking starts on, with a 0.01 mm window and a 20 ms settle time; per the
        /// property comments, a 50 mm target then counts as reached once the position stays
        /// strictly between 49.99 and 50.01 for 20 ms.
        /// </summary>
        private bool _enableInPositionCheck = true;
        private double _inPositionWindowMm = 0.01;
        private int _inPositionSettleMs = 20;

        #endregion

        #region 构造函数

        /// <summary>
        /// 默认构造：所有字段取默认值。
        /// </summary>
        public AxisParam()
        {
        }

        #endregion

        #region INotifyPropertyChanged 实现

        /// <summary>属性变化事件。</summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 触发 PropertyChanged 事件。由 set 器内部调用。
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // PropertyChanged is null when nobody subscribes, and then nothing is raised; a
            // property that calls without an argument passes its own name through
            // CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 检查并设置属性值。仅在值变化时触发通知（引用/值类型通用）。
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Doubles compare by value and strings by content, so writing an equal value raises
            // nothing; double.NaN equals itself under Equals, so writing NaN over NaN is silent
            // too.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            // The field is updated before the event, so a handler that reads the property already
            // sees the new value; the bool result tells a caller whether anything changed.
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion

        #region 基础信息

        /// <summary>轴序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>轴名称。</summary>
        public string Name
        {
            get => _name;
            // SetProperty does not reject null, so a null assigned here is stored and later
            // returned despite the empty-string default.
            set => SetProperty(ref _name, value);
        }

        /// <summary>轴类型（由 IMotionCard.Capabilities.AxisTypeEnums 提供枚举定义）。</summary>
        public int Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>轴启用状态。禁用轴不参与插补和轨迹执行。</summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        #endregion

        #region 脉冲/单位换算

        /// <summary>每毫米对应的脉冲数。脉冲 ↔ mm 换算依据。</summary>
        public double PulsePerMm
        {
            get => _pulsePerMm;
            // Zero or negative values are stored and announced like any other.
            set => SetProperty(ref _pulsePerMm, value);
        }

        /// <summary>脉冲输入模式（由 IMotionCard 提供）。</summary>
        public int PulseInputMode
        {
            get => _pulseInputMode;
            set => SetProperty(ref _pulseInputMode, value);
        }

        /// <summary>脉冲输出模式（由 IMotionCard 提供）。</summary>
        public int PulseOutputMode
        {
            get => _pulseOutputMode;
            set => SetProperty(ref _pulseOutputMode, value);
        }

        #endregion

        #region 运动参数（对应 PreMove 文件 4 个独立块）

        /// <summary>起跳速度(mm/s) - PreMove 第1位，启动时初始速度。</summary>
        public double StartingVelocity
        {
            get => _startingVelocity;
            set => SetProperty(ref _startingVelocity, value);
        }

        /// <summary>运行速度 - PreMove 第2位，最大运行速度/速度上限。</summary>
        public double MaxVelocityMmPerSec
        {
            get => _maxVelocityMmPerSec;
            set => SetProperty(ref _maxVelocityMmPerSec, value);
        }

        /// <summary>加速度(mm/ms²) - PreMove 第3位。注意：ZENREBEX_MC2_PreMove 文件中必须以 ms 为单位。</summary>
        public double AccelerationMmPerSec2
        {
            get => _accelerationMmPerSec2;
            set => SetProperty(ref _accelerationMmPerSec2, value);
        }

        /// <summary>减速度(mm/ms²) - PreMove 第4位。注意：ZENREBEX_MC2_PreMove 文件中必须以 ms 为单位。</summary>
        public double DecelerationMmPerSec2
        {
            get => _decelerationMmPerSec2;
            set => SetProperty(ref _decelerationMmPerSec2, value);
        }

        /// <summary>速度规划算法类型（梯形/S 曲线/T 曲线）。</summary>
        public VelocityProfileType ProfileType
        {
            get => _profileType;
            // An enum value outside the defined members is stored as given.
            set => SetProperty(ref _profileType, value);
        }

        /// <summary>加加速度上限(mm/ms³)，S 曲线专用。</summary>
        public double MaxJerk
        {
            get => _maxJerk;
            set => SetProperty(ref _maxJerk, value);
        }

        /// <summary>过渡时间(ms)，混合规划用。</summary>
        public double TransitionTimeMs
        {
            get => _transitionTimeMs;
            set => SetProperty(ref _transitionTimeMs, value);
        }

        #endregion

        #region 回零参数

        /// <summary>回零方向（由 IMotionCard 定义方向枚举）。</summary>
        public int HomeDirection
        {
            get => _homeDirection;
            set => SetProperty(ref _homeDirection, value);
        }

        /// <summary>回零模式（由 IMotionCard 定义回零模式枚举）。</summary>
        public int HomeMode
        {
            get => _homeMode;
            set => SetProperty(ref _homeMode, value);
        }

        /// <summary>回零速度(mm/s)。</summary>
        public double HomeVelocityMmPerSec
        {
            get => _homeVelocityMmPerSec;
            set => SetProperty(ref _homeVelocityMmPerSec, value);
        }

        /// <summary>回零加速度(mm/s²)。</summary>
        public double HomeAccelerationMmPerSec2
        {
            get => _homeAccelerationMmPerSec2;
            set => SetProperty(ref _homeAccelerationMmPerSec2, value);
        }

        /// <summary>回零偏移量(mm)。原点信号触发后向反方向移动的距离。</summary>
        public double HomeOffsetMm
        {
            get => _homeOffsetMm;
            set => SetProperty(ref _homeOffsetMm, value);
        }

        #endregion

        #region 停止模式

        /// <summary>
        /// 停止模式：0 = 立即停止（急停减速度）；1 = 减速停止（正常减速度）。
        /// </summary>
        public int StopMode
        {
            get => _stopMode;
            set => SetProperty(ref _stopMode, value);
        }

        #endregion

        #region 安全限位

        /// <summary>硬限位使能。</summary>
        public bool HardLimitEnable
        {
            get => _hardLimitEnable;
            set => SetProperty(ref _hardLimitEnable, value);
        }

        /// <summary>
        /// 硬限位逻辑：true = 低电平有效（下拉触发）；false = 高电平有效。
        /// </summary>
        public bool HardLimitLogic
        {
            get => _hardLimitLogic;
            set => SetProperty(ref _hardLimitLogic, value);
        }

        /// <summary>报警信号使能。</summary>
        public bool AlarmEnable
        {
            get => _alarmEnable;
            set => SetProperty(ref _alarmEnable, value);
        }

        /// <summary>
        /// 报警信号逻辑：true = 低电平有效；false = 高电平有效。
        /// </summary>
        public bool AlarmLogic
        {
            get => _alarmLogic;
            set => SetProperty(ref _alarmLogic, value);
        }

        /// <summary>软限位正方向(mm)。超出此值触发运动停止（不影响回零）。</summary>
        public double SoftLimitPositiveMm
        {
            get => _softLimitPositiveMm;
            // Nothing keeps the negative limit below the positive one; each setter stores its own
            // value independently.
            set => SetProperty(ref _softLimitPositiveMm, value);
        }

        /// <summary>软限位负方向(mm)。</summary>
        public double SoftLimitNegativeMm
        {
            get => _softLimitNegativeMm;
            set => SetProperty(ref _softLimitNegativeMm, value);
        }

        /// <summary>软件限位是否启用（软件监控，触发时停止轴运动）。</summary>
        public bool EnableSoftLimit
        {
            get => _enableSoftLimit;
            set => SetProperty(ref _enableSoftLimit, value);
        }

        #endregion

        #region 到位判定

        /// <summary>是否启用运动到位校验。禁用时 MotionCompletedEvent 不触发。</summary>
        public bool EnableInPositionCheck
        {
            get => _enableInPositionCheck;
            set => SetProperty(ref _enableInPositionCheck, value);
        }

        /// <summary>到位窗口(mm)。实际位置与目标位置差值小于此值视为到位。</summary>
        public double InPositionWindowMm
        {
            get => _inPositionWindowMm;
            set => SetProperty(ref _inPositionWindowMm, value);
        }

        /// <summary>到位稳定时间(ms)。实际位置维持在到位窗口内至少此时间才确认到位。</summary>
        public int InPositionSettleMs
        {
            get => _inPositionSettleMs;
            set => SetProperty(ref _inPositionSettleMs, value);
        }

        #endregion
    }
}
