/*
 * Adapts a HslCommunication IReadWriteNet device to the IPlcChannel interface. Typed reads and
 * writes pass straight to the wrapped client, and FromHsl copies each result into this project's
 * OperateResult types. Connection handling depends on the concrete driver: TCP devices connect and
 * close through the network calls, serial devices open and close the port, and other driver types
 * cannot be connected through this channel.
 */
using HslCommunication.Core;
using HslCommunication.Core.Device;

namespace BRAVANIA.Communication.Plc;

internal sealed class HslPlcChannel : IPlcChannel
{
    private readonly IReadWriteNet _client;

    public HslPlcChannel(IReadWriteNet client)
    {
        _client = client;
    }

    /// <summary>
    /// Only TCP and serial drivers are probed. A TCP device is healthy when its pipe exists and
    /// reports no connect error, and a serial one when its port is open; any other driver type is
    /// reported healthy without a check.
    /// </summary>
    public bool IsHealthy => _client switch
    {
        DeviceTcpNet tcp => tcp.CommunicationPipe != null && !tcp.CommunicationPipe.IsConnectError(),
        DeviceSerialPort serialPort => serialPort.IsOpen(),
        _ => true
    };

    public OperateResult Connect()
    {
        // An unsupported driver type yields a failed result instead of throwing, so callers handle
        // it like any other failed connect.
        return _client switch
        {
            DeviceTcpNet tcp => FromHsl(tcp.ConnectServer()),
            DeviceSerialPort serialPort => FromHsl(serialPort.Open()),
            _ => new OperateResult { IsSuccess = false, Message = "Current PLC driver does not support connect." }
        };
    }

    public void Disconnect()
    {
        // Driver types other than TCP and serial fall through with no action.
        switch (_client)
        {
            case DeviceTcpNet tcp:
                tcp.ConnectClose();
                break;
            case DeviceSerialPort serialPort:
                serialPort.Close();
                break;
        }
    }

    public OperateResult<byte[]> Read(string address, ushort length)
    {
        return FromHsl(_client.Read(address, length));
    }

    public OperateResult<bool> ReadBool(string address)
    {
        return FromHsl(_client.ReadBool(address));
    }

    public OperateResult<short> ReadInt16(string address)
    {
        return FromHsl(_client.ReadInt16(address));
    }

    public OperateResult<ushort> ReadUInt16(string address)
    {
        return FromHsl(_client.ReadUInt16(address));
    }

    public OperateResult<int> ReadInt32(string address)
    {
        return FromHsl(_client.ReadInt32(address));
    }

    public OperateResult<uint> ReadUInt32(string address)
    {
        return FromHsl(_client.ReadUInt32(address));
    }

    public OperateResult<float> ReadFloat(string address)
    {
        return FromHsl(_client.ReadFloat(address));
    }

    public OperateResult<double> ReadDouble(string address)
    {
        return FromHsl(_client.ReadDouble(address));
    }

    public OperateResult<string> ReadString(string address, ushort length)
    {
        return FromHsl(_client.ReadString(address, length));
    }

    public OperateResult Write(string address, bool value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, short value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, ushort value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, int value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, uint value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, float value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, double value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, string value)
    {
        return FromHsl(_client.Write(address, value));
    }

    public OperateResult Write(string address, byte[] value)
    {
        return FromHsl(_client.Write(address, value));
    }

    /// <summary>
    /// Disposing only closes the connection through Disconnect.
    /// </summary>
    public void Dispose()
    {
        Disconnect();
    }

    /// <summary>
    /// Only the success flag and message are carried over; any other information in the library
    /// result is dropped.
    /// </summary>
    private static OperateResult FromHsl(HslCommunication.OperateResult result)
    {
        return new OperateResult
        {
            IsSuccess = result.IsSuccess,
            Message = result.Message
        };
    }

    /// <summary>
    /// Content is copied whether or not the call succeeded, so on failure it holds whatever value
    /// the library returned.
    /// </summary>
    private static OperateResult<T> FromHsl<T>(HslCommunication.OperateResult<T> result)
    {
        return new OperateResult<T>
        {
            IsSuccess = result.IsSuccess,
            Message = result.Message,
            Content = result.Content
        };
    }
}
