using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 开关量输出端口实时状态。
    /// </summary>
    public class DoPortState : IDoPort
    {
        /// <summary>端口序号（0 起始）。</summary>
        public int Index { get; set; }

        /// <summary>端口名称。默认空字符串。</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>当前 DO 输出值。true = 高电平（有效），false = 低电平。</summary>
        public bool Value { get; set; }
    }
}
