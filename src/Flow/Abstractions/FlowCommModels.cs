using System;
using Newtonsoft.Json;

namespace BRAVANIA.Flow.Abstractions
{
    /// <summary>
    /// 通讯读取/写入数据类型的通用枚举（可被硬件、工艺节点等模块复用）。
    /// </summary>
    public enum CommDataType
    {
        /// <summary>整型</summary>
        Integer = 0,

        /// <summary>浮点型</summary>
        Float = 1,

        /// <summary>文本（字符串）</summary>
        Text = 2,

        /// <summary>布尔型</summary>
        Boolean = 3,

        /// <summary>字节数组</summary>
        Bytes = 4
    }

    /// <summary>
    /// 字符串编码类型枚举。
    /// </summary>
    public enum CommStringEncoding
    {
        /// <summary>ASCII 编码</summary>
        ASCII = 0,

        /// <summary>UTF-8 编码</summary>
        UTF8 = 1,

        /// <summary>GBK 编码（简体中文）</summary>
        GBK = 2,

        /// <summary>GB2312 编码（简体中文）</summary>
        GB2312 = 3,

        /// <summary>Unicode 编码</summary>
        Unicode = 4,

        /// <summary>BigEndianUnicode 编码</summary>
        BigEndianUnicode = 5
    }

    /// <summary>
    /// 通讯通道描述（扁平字段，JSON 友好，可直接作为节点参数）。
    /// </summary>
    public sealed class CommChannelDescriptor
    {
        /// <summary>
        /// 返回通道名称，便于界面显示。
        /// </summary>
        /// <returns>通道名称字符串；若未设置则可能为空。</returns>
        public override string ToString()
        {
            // Returns the name for display in dropdowns and lists. The name defaults to the empty
            // string, so an unnamed channel shows as blank text, not as the type name.
            return ChannelName;
        }

        /// <summary>
        /// 通道名称。
        /// </summary>
        public string ChannelName { get; set; } = string.Empty;

        /// <summary>
        /// 通讯协议标识（如 Modbus、ENIP、COM 等）。
        /// </summary>
        public string Protocol { get; set; } = string.Empty;

        /// <summary>
        /// 连接字符串或 JSON 形式的连接配置。
        /// </summary>
        public string ConnectionString { get; set; } = string.Empty;
    }

    /// <summary>
    /// 通讯读取项定义（扁平字段，JSON 友好）。
    /// </summary>
    public sealed class CommReadItemDefinition
    {
        /// <summary>
        /// 数据地址描述（如 40001、D100、@var）。
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// 目标数据类型标识（Int、Float、String、Bool 等）。
        /// </summary>
        public string DataType { get; set; } = "String";

        /// <summary>
        /// 数据长度（单位随驱动而定，通常为字或字节数）。
        /// </summary>
        public int Length { get; set; } = 1024;

        /// <summary>
        /// 字符串编码方式（UTF8、ASCII 等）。
        /// </summary>
        public string Encoding { get; set; } = "UTF8";

        /// <summary>
        /// 地址是否为 HEX 格式。
        /// </summary>
        public bool IsHex { get; set; }
    }

    /// <summary>
    /// 通讯写入项定义（扁平字段，JSON 友好）。
    /// </summary>
    public sealed class CommWriteItemDefinition
    {
        /// <summary>
        /// 目标地址描述（如 40001、D100、@var）。
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// 数据类型标识（Int、Float、String、Bool 等）。
        /// </summary>
        public string DataType { get; set; } = "String";

        /// <summary>
        /// 字符串编码方式（UTF8、ASCII 等）。
        /// </summary>
        public string Encoding { get; set; } = "UTF8";

        /// <summary>
        /// 地址是否为 HEX 格式。
        /// </summary>
        public bool IsHex { get; set; }
    }

    /// <summary>
    /// 通讯读取绑定项（一个读取项 ↔ 一个变量绑定目标）。
    /// </summary>
    public sealed class CommReadBindingItem
    {
        /// <summary>
        /// 读取地址描述。
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// 功能码（3=保持寄存器读, 4=输入寄存器读）。
        /// </summary>
        public int FunctionCode { get; set; } = 3;

        /// <summary>
        /// 数据类型（Int、Float、String 等）。
        /// </summary>
        public string DataType { get; set; } = "String";

        /// <summary>
        /// 数据长度（字节数或字符数）。
        /// </summary>
        public int Length { get; set; } = 1024;

        /// <summary>
        /// 字符串编码方式。
        /// </summary>
        public string Encoding { get; set; } = "UTF8";

        /// <summary>
        /// 地址是否为 HEX 格式。
        /// </summary>
        public bool IsHex { get; set; }

        /// <summary>
        /// 是否在 STX/ETX 匹配失败时继续阻塞读取。
        /// </summary>
        public bool LoopWait { get; set; }

        /// <summary>
        /// 起始界定符（STX），用于块读取的截取边界。
        /// </summary>
        public string StartDelimiter { get; set; } = string.Empty;

        /// <summary>
        /// 结束界定符（ETX），用于块读取的截取边界。
        /// </summary>
        public string EndDelimiter { get; set; } = string.Empty;

        /// <summary>
        /// 终止等待的目标值，配合 LoopWait 用于循环等待匹配。
        /// </summary>
        public string TargetValue { get; set; } = string.Empty;

        /// <summary>
        /// 数据绑定目标类型（流程变量或全局变量）。
        /// </summary>
        public CommReadTargetType TargetType { get; set; }

        /// <summary>
        /// 流程变量名称。
        /// </summary>
        public string FlowVariable { get; set; } = string.Empty;

        /// <summary>
        /// 全局变量路径。
        /// </summary>
        public string GlobalVariable { get; set; } = string.Empty;
    }

    /// <summary>
    /// 通讯写入绑定项（一个写入项 ↔ 一个变量源）。
    /// </summary>
    public sealed class CommWriteBindingItem
    {
        /// <summary>
        /// 写入地址描述。
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// 功能码（6=写保持寄存器, 16=写多个寄存器）。
        /// </summary>
        public int FunctionCode { get; set; } = 6;

        /// <summary>
        /// 数据类型（Int、Float、String 等）。
        /// </summary>
        public string DataType { get; set; } = "String";

        /// <summary>
        /// 字符串编码方式。
        /// </summary>
        public string Encoding { get; set; } = "UTF8";

        /// <summary>
        /// 地址是否为 HEX 格式。
        /// </summary>
        public bool IsHex { get; set; }

        /// <summary>
        /// 起始界定符（STX）。
        /// </summary>
        public string StartDelimiter { get; set; } = string.Empty;

        /// <summary>
        /// 结束界定符（ETX）。
        /// </summary>
        public string EndDelimiter { get; set; } = string.Empty;

        /// <summary>
        /// 数据来源类型。
        /// </summary>
        public CommWriteSourceType SourceType { get; set; }

        /// <summary>
        /// 固定值内容。
        /// </summary>
        public string SourceValue { get; set; } = string.Empty;
    }
}
