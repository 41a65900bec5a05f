/*
 * Holds the settings that SerialPortChannel copies into the port when it connects. The defaults
 * are COM1, 9600 baud, 8 data bits, no parity, one stop bit, no handshake and 1000 ms read and
 * write timeouts; the reply inter-byte gap is 50 ms.
 */
using System.IO.Ports;

namespace BRAVANIA.Communication.Serial;

/// <summary>
/// 串口配置
/// </summary>
public class SerialPortConfig
{
    public string PortName { get; set; } = "COM1";
    public int BaudRate { get; set; } = 9600;
    public int DataBits { get; set; } = 8;
    public Parity Parity { get; set; } = Parity.None;
    public StopBits StopBits { get; set; } = StopBits.One;
    public Handshake Handshake { get; set; } = Handshake.None;
    public int ReadTimeoutMs { get; set; } = 1000;
    public int WriteTimeoutMs { get; set; } = 1000;
    public int InterByteTimeoutMs { get; set; } = 50;
    public bool DtrEnable { get; set; }
    public bool RtsEnable { get; set; }
    public string Encoding { get; set; } = "ASCII";
}
