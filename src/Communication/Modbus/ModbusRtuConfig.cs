namespace BRAVANIA.Communication.Modbus;

using System.IO.Ports;

/// <summary>
/// Modbus RTU 配置
/// </summary>
public class ModbusRtuConfig
{
    /// <summary>
    /// 串口名称
    /// </summary>
    public string PortName { get; set; } = "COM1";

    /// <summary>
    /// 波特率
    /// </summary>
    public int BaudRate { get; set; } = 9600;

    /// <summary>
    /// 数据位
    /// </summary>
    public int DataBits { get; set; } = 8;

    /// <summary>
    /// 停止位
    /// </summary>
    public StopBits StopBits { get; set; } = StopBits.One;

    /// <summary>
    /// 校验位
    /// </summary>
    public Parity Parity { get; set; } = Parity.None;

    /// <summary>
    /// 从站ID（设备号/unit ID）
    /// </summary>
    public byte SlaveId { get; set; } = 1;

    /// <summary>
    /// 超时时间（毫秒）
    /// </summary>
    public int TimeoutMs { get; set; } = 1000;

    /// <summary>
    /// RTS 流控开关
    /// </summary>
    public bool RtsEnable { get; set; } = true;

    /// <summary>
    /// 首地址按照 0-based 进行解析
    /// </summary>
    public bool AddressStartWithZero { get; set; } = true;

    /// <summary>
    /// 数据格式（用于直接读写操作的多寄存器解析），默认 CDAB
    /// </summary>
    public string DataFormat { get; set; } = "CDAB";
}
