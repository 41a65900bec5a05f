using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 单个 I/O 点参数。
    /// </summary>
    public class IoPoint
    {
        /// <summary>端口序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>名称。默认空字符串。</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>描述。默认空字符串。</summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>是否为输入点（false = 输出点）。</summary>
        public bool IsInput { get; set; }

        /// <summary>状态。初始为 Unknown，驱动层填充。</summary>
        public IoStatus Status { get; set; } = IoStatus.Unknown;

        /// <summary>折叠/反转标志。true 表示逻辑反转：输出时 SetDo(实际值取反)，输入时我们认为 input=实际值取反。</summary>
        public bool Inverted { get; set; }

        /// <summary>板卡名称。默认空字符串。写库时填写。
        /// 需要卡名的原因：加载时 LoadIo 需要通过此字段查找匹配当前卡的点参数，
        /// 防止 read/write 到错误硬件（多卡场景下各卡逻辑地址相同，仅靠 Index 无效）。</summary>
        public string CardName { get; set; } = string.Empty;
    }
}
