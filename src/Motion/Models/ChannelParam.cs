using BRAVANIA.Core.Enums;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 单个 I/O 点参数。
    /// </summary>
    public class ChannelParam
    {
        /// <summary>通道序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>通道名称。默认空字符串。</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>描述。默认空字符串。</summary>
        public string Description { get; set; } = string.Empty;
        /// <summary>信号极性。记录该点的物理含义：NormallyOpen（常开点，有效=导通=1）/ NormallyClose（常闭点，有效=不导通=0）。</summary>
        public SignalPolarity Polarity { get; set; }
    }
}
