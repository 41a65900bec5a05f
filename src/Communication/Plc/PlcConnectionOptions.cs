/*
 * Connection settings for a PLC driver selected by DriverKey. They combine TCP fields, serial-port
 * fields (with stop bits and parity as strings), millisecond timeouts, and station, rack, slot and
 * CPU-type addressing values.
 */
namespace BRAVANIA.Communication.Plc;

public sealed class PlcConnectionOptions
{
    public string DriverKey { get; set; } = string.Empty;
    public string Host { get; set; } = "127.0.0.1";
    public int Port { get; set; }
    public string PortName { get; set; } = "COM1";
    public int BaudRate { get; set; } = 9600;
    public int DataBits { get; set; } = 8;
    public string StopBits { get; set; } = "One";
    public string Parity { get; set; } = "None";
    public int ConnectTimeoutMs { get; set; } = 5000;
    public int ReceiveTimeoutMs { get; set; } = 5000;
    public int Station { get; set; }
    public int Rack { get; set; }
    public int Slot { get; set; } = 1;
    public string CpuType { get; set; } = "S1200";
}
