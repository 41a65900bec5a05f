// Stand-in for HslCommunication.ModBus.ModbusRtu (the HslCommunication library is not served):
// a Modbus RTU master over System.IO.Ports.SerialPort.
using System.Buffers.Binary;
using System.Text;
using HslCommunication.Core;
using HslCommunication.Core.Device;

namespace HslCommunication.ModBus;

/// <summary>
/// Modbus RTU master. Frame: [station][PDU][CRC16 lo, hi]. Addresses: "[s=station;][x=function;]number".
/// 32-bit values are laid out on two registers in <see cref="DataFormat"/> byte order.
/// </summary>
public class ModbusRtu : DeviceSerialPort
{
    private readonly object _sync = new();

    public ModbusRtu(byte station)
    {
        Station = station;
    }

    public byte Station { get; set; }

    /// <summary>False: address 1 is the first register (the number sent is address − 1).</summary>
    public bool AddressStartWithZero { get; set; } = true;

    public DataFormat DataFormat { get; set; } = DataFormat.ABCD;

    public OperateResult<byte[]> Read(string address, ushort length) => ReadRaw(address, 0x03, length);

    public OperateResult<bool[]> ReadCoil(string address, ushort length) => ReadBits(address, 0x01, length);

    public OperateResult<bool[]> ReadDiscrete(string address, ushort length) => ReadBits(address, 0x02, length);

    public OperateResult<bool[]> ReadBool(string address, ushort length) => ReadBits(address, 0x01, length);

    public OperateResult<bool> ReadBool(string address) => First(ReadBool(address, 1));

    /// <summary>
    /// Besides raw bytes and bits, only signed 16-bit, signed 32-bit and float register reads are
    /// offered here, while the library's ModbusRtu also reads unsigned, 64-bit, double and string
    /// values.
    /// </summary>
    public OperateResult<short[]> ReadInt16(string address, ushort length) =>
        ReadValues(address, length, 2, (b, i) => BinaryPrimitives.ReadInt16BigEndian(b.AsSpan(i)));

    public OperateResult<short> ReadInt16(string address) => First(ReadInt16(address, 1));

    public OperateResult<int[]> ReadInt32(string address, ushort length) =>
        ReadValues(address, length, 4, (b, i) => BinaryPrimitives.ReadInt32BigEndian(Order(b, i)));

    public OperateResult<int> ReadInt32(string address) => First(ReadInt32(address, 1));

    public OperateResult<float[]> ReadFloat(string address, ushort length) =>
        ReadValues(address, length, 4, (b, i) => BinaryPrimitives.ReadSingleBigEndian(Order(b, i)));

    public OperateResult<float> ReadFloat(string address) => First(ReadFloat(address, 1));

    public OperateResult Write(string address, bool value) =>
        WriteSingle(address, 0x05, (ushort)(value ? 0xFF00 : 0x0000));

    public OperateResult WriteOneRegister(string address, ushort value) => WriteSingle(address, 0x06, value);

    public OperateResult Write(string address, bool[] values)
    {
        var packed = new byte[(values.Length + 7) / 8];
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i]) packed[i / 8] |= (byte)(1 << (i % 8));
        }
        return WriteMultiple(address, 0x0F, (ushort)values.Length, packed);
    }

    public OperateResult Write(string address, byte[] values)
    {
        var data = values.Length % 2 == 0 ? values : [.. values, 0];
        return WriteMultiple(address, 0x10, (ushort)(data.Length / 2), data);
    }

    public OperateResult Write(string address, ushort[] values) =>
        Write(address, values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray());

    public OperateResult Write(string address, short[] values) =>
        Write(address, values.Select(v => (ushort)v).ToArray());

    public OperateResult Write(string address, short value) => Write(address, new[] { value });

    public OperateResult Write(string address, int value)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        return Write(address, Order(bytes, 0));
    }

    public OperateResult Write(string address, float value)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteSingleBigEndian(bytes, value);
        return Write(address, Order(bytes, 0));
    }

    public OperateResult Write(string address, string value) => Write(address, Encoding.ASCII.GetBytes(value));

    private OperateResult<bool[]> ReadBits(string address, byte function, ushort length)
    {
        var raw = ReadRaw(address, function, length);
        if (!raw.IsSuccess) return new OperateResult<bool[]>(raw.Message);
        if (raw.Content.Length * 8 < length) return new OperateResult<bool[]>("Reply holds fewer bits than asked for");
        var bits = new bool[length];
        for (int i = 0; i < length; i++)
        {
            bits[i] = (raw.Content[i / 8] & (1 << (i % 8))) != 0;
        }
        return OperateResult.CreateSuccessResult(bits);
    }

    private OperateResult<T[]> ReadValues<T>(string address, ushort length, int size, Func<byte[], int, T> convert)
    {
        var raw = ReadRaw(address, 0x03, (ushort)(length * size / 2));
        if (!raw.IsSuccess) return new OperateResult<T[]>(raw.Message);
        if (raw.Content.Length < length * size) return new OperateResult<T[]>("Reply holds fewer registers than asked for");
        var values = new T[length];
        for (int i = 0; i < length; i++)
        {
            values[i] = convert(raw.Content, i * size);
        }
        return OperateResult.CreateSuccessResult(values);
    }

    private static OperateResult<T> First<T>(OperateResult<T[]> result) =>
        result.IsSuccess ? OperateResult.CreateSuccessResult(result.Content[0]) : new OperateResult<T>(result.Message);

    /// <summary>Maps the four wire bytes at <paramref name="offset"/> to big-endian order (and back: each order is its own inverse).</summary>
    private byte[] Order(byte[] b, int offset)
    {
        byte a0 = b[offset], a1 = b[offset + 1], a2 = b[offset + 2], a3 = b[offset + 3];
        return DataFormat switch
        {
            DataFormat.BADC => [a1, a0, a3, a2],
            DataFormat.CDAB => [a2, a3, a0, a1],
            DataFormat.DCBA => [a3, a2, a1, a0],
            _ => [a0, a1, a2, a3]
        };
    }

    /// <summary>Functions 01–04: returns the data bytes after the byte count.</summary>
    private OperateResult<byte[]> ReadRaw(string address, byte function, ushort length)
    {
        var reply = Request(address, function, [(byte)(length >> 8), (byte)length]);
        if (!reply.IsSuccess) return reply;
        var pdu = reply.Content;
        if (pdu.Length < 2 || pdu[1] != pdu.Length - 2) return new OperateResult<byte[]>("Reply byte count does not match its length");
        return OperateResult.CreateSuccessResult(pdu[2..]);
    }

    private OperateResult WriteSingle(string address, byte function, ushort value) =>
        Request(address, function, [(byte)(value >> 8), (byte)value]);

    private OperateResult WriteMultiple(string address, byte function, ushort quantity, byte[] data) =>
        Request(address, function, [(byte)(quantity >> 8), (byte)quantity, (byte)data.Length, .. data]);

    /// <summary>Sends [station][function][address][body][CRC] and returns the reply PDU (function onwards, CRC removed).</summary>
    private OperateResult<byte[]> Request(string address, byte function, byte[] body)
    {
        byte station = Station;
        string? number = null;
        foreach (var part in address.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (part.StartsWith("s=", StringComparison.OrdinalIgnoreCase))
            {
                if (!byte.TryParse(part[2..], out station)) return new OperateResult<byte[]>($"Bad station in address: {address}");
            }
            else if (part.StartsWith("x=", StringComparison.OrdinalIgnoreCase))
            {
                if (!byte.TryParse(part[2..], out function)) return new OperateResult<byte[]>($"Bad function in address: {address}");
            }
            else
            {
                number = part;
            }
        }
        if (!ushort.TryParse(number, out var start) || (!AddressStartWithZero && start == 0))
            return new OperateResult<byte[]>($"Address has no valid register number: {address}");
        if (!AddressStartWithZero) start--;

        byte[] frame = [station, function, (byte)(start >> 8), (byte)start, .. body, 0, 0];
        ushort crc = Crc16(frame.AsSpan(0, frame.Length - 2));
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);

        lock (_sync)
        {
            if (!SerialPort.IsOpen) return new OperateResult<byte[]>("Serial port is not open");
            var reply = new List<byte>();
            try
            {
                SerialPort.DiscardInBuffer();
                SerialPort.Write(frame, 0, frame.Length);
                var deadline = Environment.TickCount64 + ReceiveTimeOut;
                var buffer = new byte[256];
                int expected = 5;
                while (reply.Count < expected)
                {
                    var left = deadline - Environment.TickCount64;
                    if (left <= 0) throw new TimeoutException();
                    SerialPort.ReadTimeout = (int)left;
                    int read = SerialPort.Read(buffer, 0, Math.Min(buffer.Length, expected - reply.Count));
                    reply.AddRange(buffer.AsSpan(0, read));
                    if (reply.Count >= 3)
                    {
                        // Exception reply: 5 bytes; reads: count byte + data; writes: echo of 8 bytes.
                        expected = (reply[1] & 0x80) != 0 ? 5 : reply[1] <= 0x04 ? 5 + reply[2] : 8;
                    }
                }
            }
            catch (TimeoutException)
            {
                return new OperateResult<byte[]>($"Time-out: no complete reply within {ReceiveTimeOut} ms (received {reply.Count} bytes)");
            }
            catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException)
            {
                return new OperateResult<byte[]>(ex.Message);
            }

            var r = reply.ToArray();
            ushort expectedCrc = Crc16(r.AsSpan(0, r.Length - 2));
            if (r[^2] != (byte)expectedCrc || r[^1] != (byte)(expectedCrc >> 8))
                return new OperateResult<byte[]>("CRC check failed on the reply");
            if (r[0] != station || (r[1] & 0x7F) != function)
                return new OperateResult<byte[]>($"Reply from station {r[0]} function {r[1] & 0x7F} does not match the request");
            if ((r[1] & 0x80) != 0)
                return new OperateResult<byte[]>($"Modbus exception {r[2]:X2}: {ExceptionText(r[2])}");
            return OperateResult.CreateSuccessResult(r[1..^2]);
        }
    }

    private static string ExceptionText(byte code) => code switch
    {
        0x01 => "illegal function",
        0x02 => "illegal data address",
        0x03 => "illegal data value",
        0x04 => "slave device failure",
        _ => "exception reply"
    };

    /// <summary>CRC-16/Modbus: polynomial 0xA001 (reflected), initial 0xFFFF, sent low byte first.</summary>
    private static ushort Crc16(ReadOnlySpan<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
        }
        return crc;
    }
}
