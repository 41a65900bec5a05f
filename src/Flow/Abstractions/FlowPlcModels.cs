using System;

namespace BRAVANIA.Flow.Abstractions
{
    /// <summary>
    /// PLC 数据类型枚举。
    /// </summary>
    public enum PlcDataType
    {
        /// <summary>PLC Bool</summary>
        Bool,

        /// <summary>PLC Short 16位有符号数</summary>
        Short,

        /// <summary>PLC Int 32位有符号数</summary>
        Int,

        /// <summary>PLC Long 64位有符号数</summary>
        Long,

        /// <summary>PLC Float 单精度浮点数</summary>
        Float,

        /// <summary>PLC Double 双精度浮点数</summary>
        Double,

        /// <summary>PLC String 字符串</summary>
        String
    }

    /// <summary>
    /// PLC 通道描述（扁平字段，JSON 友好，可直接作为节点参数）。
    /// </summary>
    public sealed class PlcChannelDescriptor
    {
        /// <summary>
        /// 返回通道名称，便于界面显示。
        /// </summary>
        /// <returns>通道名称字符串；若未设置则可能为空。</returns>
        public override string ToString() => ChannelName;
        /// <summary>
        /// 通道名称。
        /// </summary>
        public string ChannelName { get; set; } = string.Empty;

        /// <summary>
        /// PLC 品牌标识（如 Siemens、Omron、MitsubishiFx）。
        /// </summary>
        public string BrandKey { get; set; } = string.Empty;

        /// <summary>
        /// PLC 系列/型号标识（如 S7-200、CP1H、Q00CPU）。
        /// </summary>
        public string ModelKey { get; set; } = string.Empty;

        /// <summary>
        /// 驱动/通讯协议标识（如 ModbusTcp、FinsTcp、MelsecA1E）。
        /// </summary>
        public string DriverKey { get; set; } = string.Empty;
    }

    /// <summary>
    /// PLC 单项读取定义（扁平字段，JSON 友好）。
    /// </summary>
    public sealed class PlcReadItemDefinition
    {
        /// <summary>
        /// 数据地址描述（如 DM1000、D1000、M100）。
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// 目标数据类型标识（Int、Float、String 等）。
        /// </summary>
        public string DataType { get; set; } = "Int";

        /// <summary>
        /// 数据长度（通常为字地址数量）。
        /// </summary>
        public int Length { get; set; } = 1;
    }

    /// <summary>
    /// PLC 单项写入定义（扁平字段，JSON 友好）。
    /// </summary>
    public sealed class PlcWriteItemDefinition
    {
        /// <summary>
        /// 数据地址描述（如 DM1000、D1000、M100）。
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// 目标数据类型标识（Int、Float、String 等）。
        /// </summary>
        public string DataType { get; set; } = "Int";

        /// <summary>
        /// 数据长度（通常为字地址数量）。
        /// </summary>
        public int Length { get; set; } = 1;
    }

}
