/*
 * Tests the Modbus RTU client against RtuSlave, station 1 played on the device end of a socat
 * pseudo-terminal pair. The slave reads requests on its own long-running task, checks station and
 * CRC, answers from four 100-entry tables and writes back a framed reply. A test can therefore
 * fill the tables before the client reads and inspect them after it writes. The second test
 * switches the slave to corrupt its replies and addresses a station the slave ignores, which
 * drives the client's error paths.
 */
using System.IO.Ports;
using BRAVANIA.Communication.Abstractions;
using BRAVANIA.Communication.Modbus;
using BRAVANIA.Communication.Protocol;

namespace BRAVANIA.Tests.Communication;

public class ModbusRtuClientTests
{
    [Fact]
    public async Task MasterReadsAndWritesEveryTableOfASlave()
    {
        using var pty = new PtyPair();
        using var slave = new RtuSlave(pty.OpenDevice());
        slave.Holding[0] = 0x1234;
        slave.Holding[1] = 0x5678;
        slave.Input[5] = 777;
        slave.Coils[3] = true;
        slave.Discrete[1] = true;
        (slave.Holding[10], slave.Holding[11]) = (0x0000, 0x3FC0); // 1.5f, CDAB
        (slave.Holding[20], slave.Holding[21]) = (0x86A0, 0x0001); // 100000, CDAB
        using var client = new ModbusRtuClient(new ModbusRtuConfig { PortName = pty.ProgramPath, RtsEnable = false });
        Assert.True(await client.ConnectAsync());

        Assert.Equal(new ushort[] { 0x1234, 0x5678 }, await client.ReadHoldingRegistersAsync(0, 2));
        Assert.Equal(new ushort[] { 777 }, await client.ReadInputRegistersAsync(5, 1));
        // Coils are packed one bit per coil with the lowest address in bit 0, so with coil 3 set
        // the slave sends the single byte 0x08.
        Assert.Equal(new[] { false, false, false, true, false }, await client.ReadCoilsAsync(0, 5));
        Assert.Equal(new[] { false, true, false }, await client.ReadInputsAsync(0, 3));
        // Register 11 holds the high word and register 10 the low word, so the float bits are
        // 0x3FC00000, which is 1.5.
        Assert.Equal(1.5f, client.ReadTyped("10", "Real", 1));
        // Likewise 0x0001 and 0x86A0 join to 0x000186A0, which is 100000.
        Assert.Equal(100000, client.ReadTyped("20", "DInt", 1));

        client.WriteTyped("70", "Real", "2.25");
        Assert.Equal(2.25f, client.ReadTyped("70", "Real", 1));
        // 2.25f is 0x40100000, stored low word first: register 70 gets 0x0000 and register 71 gets
        // 0x4010.
        Assert.Equal(new ushort[] { 0x0000, 0x4010 }, slave.Holding[70..72]);
        await client.WriteSingleCoilAsync(7, true);
        await client.WriteSingleRegisterAsync(30, 42);
        await client.WriteMultipleCoilsAsync(50, [true, false, true]);
        await client.WriteMultipleRegistersAsync(40, [1, 2]);
        Assert.True(slave.Coils[7]);
        Assert.Equal(42, slave.Holding[30]);
        Assert.Equal(new[] { true, false, true }, slave.Coils[50..53]);
        Assert.Equal(new ushort[] { 1, 2 }, slave.Holding[40..42]);

        await client.DisconnectAsync();
        Assert.False(client.IsConnected);
    }

    [Fact]
    public async Task ExceptionReplyCrcErrorAndTimeoutFailTheCall()
    {
        using var pty = new PtyPair();
        using var slave = new RtuSlave(pty.OpenDevice());
        using var client = new ModbusRtuClient(new ModbusRtuConfig { PortName = pty.ProgramPath, RtsEnable = false, TimeoutMs = 300 });
        var errors = new List<string>();
        client.ErrorOccurred += (_, e) => errors.Add(e.Message);
        Assert.True(await client.ConnectAsync());

        // Five registers starting at 98 run past the slave's 100 registers, so it answers with
        // exception code 02; the client must throw and also raise ErrorOccurred once.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => client.ReadHoldingRegistersAsync(98, 5));
        Assert.Contains("exception 02", ex.Message);
        Assert.Single(errors);

        slave.CorruptCrc = true;
        // The slave flips the lowest CRC bit, so a reply that is otherwise well formed must be
        // rejected on its checksum.
        ex = await Assert.ThrowsAsync<InvalidOperationException>(() => client.ReadHoldingRegistersAsync(0, 1));
        Assert.Contains("CRC", ex.Message);
        slave.CorruptCrc = false;

        // The slave answers station 1 only.
        ex = Assert.Throws<InvalidOperationException>(() => client.ReadModbus("s=2;0", 1));
        Assert.Contains("Time-out", ex.Message);

        // A normal read afterwards shows that the client still works after a timeout.
        Assert.Equal(new ushort[] { 0 }, await client.ReadHoldingRegistersAsync(0, 1));
    }

    /// <summary>A Modbus RTU slave (station 1) on the device end of the pty pair.</summary>
    private sealed class RtuSlave : IDisposable
    {
        /// <summary>
        /// Each table covers addresses 0 to 99, and Answer refuses any request that reaches past
        /// them.
        /// </summary>
        public readonly ushort[] Holding = new ushort[100], Input = new ushort[100];
        public readonly bool[] Coils = new bool[100], Discrete = new bool[100];
        /// <summary>
        /// The test sets this between calls, and the serving loop reads it on another thread.
        /// </summary>
        public volatile bool CorruptCrc;
        private readonly SerialPort _port;
        private readonly Task _loop;
        private volatile bool _stop;

        public RtuSlave(SerialPort port)
        {
            _port = port;
            // The short read timeout makes Serve wake regularly, so it notices _stop.
            _port.ReadTimeout = 100;
            _loop = Task.Factory.StartNew(Serve, TaskCreationOptions.LongRunning);
        }

        private void Serve()
        {
            while (!_stop)
            {
                byte[] request;
                try
                {
                    // Functions 1 to 6 use fixed 8-byte frames: station, function, two 2-byte
                    // fields and the CRC. For 15 and 16 those 8 bytes end with the byte count and
                    // the first data byte, so byte count plus one more bytes complete the frame.
                    // Writing two registers, for example, reads 8 bytes and then 5.
                    request = Read(8);
                    if (request[1] is 0x0F or 0x10) request = [.. request, .. Read(request[6] + 1)];
                }
                catch (TimeoutException) { continue; }
                // The CRC covers everything before its own two bytes and is sent low byte first. A
                // frame for another station or with a bad CRC gets no reply at all, which the
                // client sees as a timeout.
                int crc = ChecksumCalculator.CalculateCrc16Modbus(request.AsSpan(0, request.Length - 2));
                if (request[0] != 1 || request[^2] != (byte)crc || request[^1] != (byte)(crc >> 8)) continue;

                // The reply is built with two placeholder bytes, which then receive the CRC.
                byte[] reply = [1, .. Answer(request), 0, 0];
                // XOR with 1 flips the lowest CRC bit when CorruptCrc is set.
                crc = ChecksumCalculator.CalculateCrc16Modbus(reply.AsSpan(0, reply.Length - 2)) ^ (CorruptCrc ? 1 : 0);
                (reply[^2], reply[^1]) = ((byte)crc, (byte)(crc >> 8));
                _port.Write(reply, 0, reply.Length);
            }
        }

        private byte[] Answer(byte[] rq)
        {
            byte fc = rq[1];
            // For functions 5 and 6 the second field is the value to write rather than a count, so
            // only one address is range-checked.
            int start = rq[2] << 8 | rq[3], count = rq[4] << 8 | rq[5];
            int span = fc is 5 or 6 ? 1 : count;
            // An exception reply sets the high bit of the function code, and 02 marks an address
            // out of range.
            if (start + span > 100) return [(byte)(fc | 0x80), 0x02];
            switch (fc)
            {
                case 1 or 2:
                    var bits = fc == 1 ? Coils : Discrete;
                    var packed = new byte[(count + 7) / 8];
                    // Bit i goes into byte i/8 at position i%8, and (count+7)/8 rounds up, so 5
                    // coils fit in 1 byte.
                    for (int i = 0; i < count; i++) if (bits[start + i]) packed[i / 8] |= (byte)(1 << (i % 8));
                    return [fc, (byte)packed.Length, .. packed];
                case 3 or 4:
                    var regs = fc == 3 ? Holding : Input;
                    // Registers go out high byte first, two bytes each.
                    return [fc, (byte)(count * 2), .. regs[start..(start + count)].SelectMany(r => new[] { (byte)(r >> 8), (byte)r })];
                // A single coil is turned on only by the value 0xFF00; any other value turns it
                // off.
                case 5: Coils[start] = count == 0xFF00; break;
                case 6: Holding[start] = (ushort)count; break;
                // Write data starts at byte 7, right after the byte count.
                case 15: for (int i = 0; i < count; i++) Coils[start + i] = (rq[7 + i / 8] & (1 << (i % 8))) != 0; break;
                case 16: for (int i = 0; i < count; i++) Holding[start + i] = (ushort)(rq[7 + 2 * i] << 8 | rq[8 + 2 * i]); break;
                // Function codes it does not handle get exception 01.
                default: return [(byte)(fc | 0x80), 0x01];
            }
            // A successful write echoes function, address and count or value, the five bytes after
            // the station.
            return rq[1..6];
        }

        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            // A port read may return only part of what was asked, so this loops until count bytes
            // are in; a TimeoutException goes up to Serve, which starts reading a new frame.
            for (int n = 0; n < count;) n += _port.Read(buffer, n, count - n);
            return buffer;
        }

        public void Dispose()
        {
            _stop = true;
            // Serve checks _stop at least once per read timeout, so waiting up to 2 s lets the
            // loop exit before the port is closed.
            _loop.Wait(2000);
            _port.Dispose();
        }
    }
}
