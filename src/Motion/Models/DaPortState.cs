using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 模拟量输出端口实时状态。
    /// </summary>
    public class DaPortState : IDaPort
    {
        /// <summary>端口序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>端口名称。默认空字符串。</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>当前输出值。工程量（电压/电流等，由具体硬件定义）。</summary>
        public double Value { get; set; }
    }
}
