// Stand-in for HslCommunication.Core.Device.DeviceTcpNet (the HslCommunication library is not served).
// No network: the PLC memory is kept in process, per instance, so what is written reads back.
using System.Text;
using HslCommunication.Core.Pipe;

namespace HslCommunication.Core.Device;

/// <summary>
/// Shared base of the Profinet drivers: a simulated PLC. An address is an area prefix and a byte
/// offset ("D100", "DB1.20", "30"); each area is a byte array that grows as it is written.
/// </summary>
public class DeviceTcpNet : IReadWriteNet
{
    private readonly Dictionary<string, byte[]> _areas = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _sync = new();

    public DeviceTcpNet(string ipAddress, int port)
    {
        IpAddress = ipAddress;
        Port = port;
    }

    public string IpAddress { get; set; }
    public int Port { get; set; }
    public int ConnectTimeOut { get; set; } = 10000;
    public int ReceiveTimeOut { get; set; } = 5000;

    /// <summary>Null until <see cref="ConnectServer"/>.</summary>
    public CommunicationPipe? CommunicationPipe { get; private set; }

    public OperateResult ConnectServer()
    {
        CommunicationPipe = new CommunicationPipe();
        return OperateResult.CreateSuccessResult();
    }

    public OperateResult ConnectClose()
    {
        CommunicationPipe?.Close();
        CommunicationPipe = null;
        return OperateResult.CreateSuccessResult();
    }

    /// <summary>
    /// No connection is opened and the result is always a success, whatever IpAddress and Port
    /// hold, and ConnectTimeOut is never read; the library's ConnectServer connects over TCP and
    /// returns a failed result when the device cannot be reached.
    /// </summary>
    public OperateResult<byte[]> Read(string address, ushort length)
    {
        lock (_sync)
        {
            // Any address that ends in digits is accepted, and bytes never written read back as
            // zeros because the area grows to fit the span; the library parses the address by the
            // device's own format, returns a failed result for one it cannot parse, and reads the
            // values from the device.
            if (!TryLocate(address, length, out var area, out var offset))
                return new OperateResult<byte[]>($"Invalid address: {address}");
            return OperateResult.CreateSuccessResult(area.AsSpan(offset, length).ToArray());
        }
    }

    public OperateResult Write(string address, byte[] value)
    {
        lock (_sync)
        {
            if (!TryLocate(address, value.Length, out var area, out var offset))
                return new OperateResult($"Invalid address: {address}");
            value.CopyTo(area, offset);
            return OperateResult.CreateSuccessResult();
        }
    }

    public OperateResult<bool> ReadBool(string address) => ReadAs(address, 1, b => b[0] != 0);
    public OperateResult<short> ReadInt16(string address) => ReadAs(address, 2, b => BitConverter.ToInt16(b));
    public OperateResult<ushort> ReadUInt16(string address) => ReadAs(address, 2, b => BitConverter.ToUInt16(b));
    public OperateResult<int> ReadInt32(string address) => ReadAs(address, 4, b => BitConverter.ToInt32(b));
    public OperateResult<uint> ReadUInt32(string address) => ReadAs(address, 4, b => BitConverter.ToUInt32(b));
    public OperateResult<float> ReadFloat(string address) => ReadAs(address, 4, b => BitConverter.ToSingle(b));
    public OperateResult<double> ReadDouble(string address) => ReadAs(address, 8, b => BitConverter.ToDouble(b));
    public OperateResult<string> ReadString(string address, ushort length) =>
        ReadAs(address, length, b => Encoding.ASCII.GetString(b).TrimEnd('\0'));

    public OperateResult Write(string address, bool value) => Write(address, new[] { (byte)(value ? 1 : 0) });
    public OperateResult Write(string address, short value) => Write(address, BitConverter.GetBytes(value));
    public OperateResult Write(string address, ushort value) => Write(address, BitConverter.GetBytes(value));
    public OperateResult Write(string address, int value) => Write(address, BitConverter.GetBytes(value));
    public OperateResult Write(string address, uint value) => Write(address, BitConverter.GetBytes(value));
    public OperateResult Write(string address, float value) => Write(address, BitConverter.GetBytes(value));
    public OperateResult Write(string address, double value) => Write(address, BitConverter.GetBytes(value));
    public OperateResult Write(string address, string value) => Write(address, Encoding.ASCII.GetBytes(value));

    private OperateResult<T> ReadAs<T>(string address, ushort length, Func<byte[], T> convert)
    {
        var read = Read(address, length);
        return read.IsSuccess ? OperateResult.CreateSuccessResult(convert(read.Content)) : new OperateResult<T>(read.Message);
    }

    /// <summary>Splits the address into area prefix and trailing offset, growing the area to hold the span.</summary>
    private bool TryLocate(string address, int length, out byte[] area, out int offset)
    {
        area = Array.Empty<byte>();
        int split = address.Length;
        while (split > 0 && char.IsAsciiDigit(address[split - 1])) split--;
        if (!int.TryParse(address.AsSpan(split), out offset)) return false;

        var prefix = address[..split];
        area = _areas.GetValueOrDefault(prefix, Array.Empty<byte>());
        if (area.Length < offset + length)
        {
            Array.Resize(ref area, offset + length);
            _areas[prefix] = area;
        }
        return true;
    }
}
