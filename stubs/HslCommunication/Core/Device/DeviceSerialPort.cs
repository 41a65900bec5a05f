// Stand-in for HslCommunication.Core.Device.DeviceSerialPort (the HslCommunication library is not served).
using System.IO.Ports;

namespace HslCommunication.Core.Device;

/// <summary>Base of the serial drivers: owns the <see cref="System.IO.Ports.SerialPort"/>.</summary>
public class DeviceSerialPort
{
    protected SerialPort SerialPort { get; } = new();

    /// <summary>Reply time-out in milliseconds.</summary>
    public int ReceiveTimeOut { get; set; } = 5000;

    public bool RtsEnable
    {
        get => SerialPort.RtsEnable;
        set => SerialPort.RtsEnable = value;
    }

    public void SerialPortInni(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity)
    {
        SerialPort.PortName = portName;
        SerialPort.BaudRate = baudRate;
        SerialPort.DataBits = dataBits;
        SerialPort.StopBits = stopBits;
        SerialPort.Parity = parity;
    }

    public OperateResult Open()
    {
        try
        {
            if (!SerialPort.IsOpen) SerialPort.Open();
            return OperateResult.CreateSuccessResult();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            return new OperateResult(ex.Message);
        }
    }

    public bool IsOpen() => SerialPort.IsOpen;

    public void Close()
    {
        if (SerialPort.IsOpen) SerialPort.Close();
    }
}
