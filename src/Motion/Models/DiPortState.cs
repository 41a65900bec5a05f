using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 开关量输入端口实时状态。
    /// </summary>
    public class DiPortState : IDiPort
    {
        /// <summary>端口序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>端口名称。默认空字符串。</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>当前 DI 信号值。true = 高电平（有效），false = 低电平（默认）。</summary>
        public bool Value { get; set; }
    }
}
