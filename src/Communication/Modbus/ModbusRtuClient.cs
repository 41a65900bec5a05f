/*
 * Wraps a serial Modbus RTU master from the HslCommunication library behind the program's channel
 * and Modbus interfaces. ConnectAsync builds a fresh master from ModbusRtuConfig and opens the
 * port off the calling thread. Only after that succeeds does it store the master in _master and
 * report Connected; DisconnectAsync and Dispose close and clear it. The async read and write
 * methods pass guard flags, a library call, and logging and error callbacks to
 * ModbusClientSupport. The synchronous address-string methods check the connection themselves and
 * throw without logging or raising ErrorOccurred. Every state change goes through ChangeState and
 * every error event through OnError.
 */
using Microsoft.Extensions.Logging;
using BRAVANIA.Communication.Abstractions;

namespace BRAVANIA.Communication.Modbus;

/// <summary>
/// Modbus RTU 客户端实现（基于 HslCommunication.ModBus.ModbusRtu）
/// </summary>
public class ModbusRtuClient : ICommunicationChannel, IModbusChannel
{
    /// <summary>
    /// Read afresh on each ConnectAsync and on each Name access, so edits to the shared config
    /// object take effect at the next connect, and in Name at once.
    /// </summary>
    private readonly ModbusRtuConfig _config;
    private readonly ILogger<ModbusRtuClient>? _logger;
    /// <summary>
    /// Non-null only between a successful Open and the next disconnect, failed connect or Dispose;
    /// operations dereference it with ! only after a guard has checked IsConnected.
    /// </summary>
    private HslCommunication.ModBus.ModbusRtu? _master;
    /// <summary>
    /// Written only through ChangeState, and IsConnected is derived from it alone.
    /// </summary>
    private ConnectionState _state;
    /// <summary>
    /// Once Dispose sets this, ConnectAsync and the synchronous operations throw through
    /// ThrowIfDisposed, and DisconnectAsync returns without doing anything.
    /// </summary>
    private bool _disposed;

    public ModbusRtuClient(
        ModbusRtuConfig config,
        ILogger<ModbusRtuClient>? logger = null)
    {
        // A null config fails here rather than later at the first connect or the first Name read.
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _logger = logger;
    }

    /// <inheritdoc/>
    public string Name => $"ModbusRTU:{_config.PortName}";

    /// <inheritdoc/>
    public bool IsConnected => _state == ConnectionState.Connected;

    /// <inheritdoc/>
    public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;

    /// <inheritdoc/>
    public event EventHandler<DataReceivedEventArgs>? DataReceived;

    /// <inheritdoc/>
    public event EventHandler<CommunicationErrorEventArgs>? ErrorOccurred;

    /// <inheritdoc/>
    public async Task<bool> ConnectAsync(CancellationToken cancellationToken = default)
    {
        ModbusClientSupport.ThrowIfDisposed(_disposed, nameof(ModbusRtuClient));

        // Connecting an already connected channel is a no-op that returns true; it keeps the open
        // port and does not re-read the config.
        if (IsConnected)
        {
            _logger?.LogWarning("Modbus RTU {Name} 已连接", Name);
            return true;
        }

        try
        {
            ChangeState(ConnectionState.Connecting);

            // Any master left from an earlier attempt is closed and dropped before a new one is
            // built, so a failed open leaves _master null and EnsureConnected rejects later calls.
            _master?.Close();
            _master = null;

            var master = new HslCommunication.ModBus.ModbusRtu(_config.SlaveId)
            {
                ReceiveTimeOut = _config.TimeoutMs,
                RtsEnable = _config.RtsEnable,
                AddressStartWithZero = _config.AddressStartWithZero
            };

            // The match ignores case, so "cdab" selects CDAB; text that names no enum member
            // leaves the master's default format in place without any error.
            if (Enum.TryParse<HslCommunication.Core.DataFormat>(_config.DataFormat, true, out var dataFormat))
            {
                master.DataFormat = dataFormat;
            }

            // This only sets the port parameters on the master; the port itself is opened by Open
            // below.
            master.SerialPortInni(
                _config.PortName,
                _config.BaudRate,
                _config.DataBits,
                _config.StopBits,
                _config.Parity);

            // 跨线程 Tasks.Task.Run 避免 HSL 同步阻塞 open/timeout 卡住调用方。
            var openResult = await Task.Run(() => master.Open(), cancellationToken);
            // A failure reported by the library sets the state back to Disconnected, logs it,
            // raises ErrorOccurred with the library's message and returns false, so no exception
            // reaches the caller.
            if (!openResult.IsSuccess)
            {
                ChangeState(ConnectionState.Disconnected);
                _logger?.LogError("Modbus RTU {Name} 连接失败: {Msg}", Name, openResult.Message);
                OnError(
                    new InvalidOperationException(openResult.Message),
                    "连接失败: " + openResult.Message);
                return false;
            }

            // The master is stored only after Open succeeds, so the guards never see a half-opened
            // port.
            _master = master;
            ChangeState(ConnectionState.Connected);
            _logger?.LogInformation(
                "Modbus RTU {Name} 连接成功 - {BaudRate},{DataBits},{Parity},{StopBits}，站号: {SlaveId}",
                Name,
                _config.BaudRate,
                _config.DataBits,
                _config.Parity,
                _config.StopBits,
                _config.SlaveId);
            return true;
        }
        catch (Exception ex)
        {
            // Exceptions take the same route as a reported failure: Disconnected, ErrorOccurred,
            // then false. This includes the OperationCanceledException that Task.Run throws when
            // the token is already cancelled. Once Open has started, cancelling does not interrupt
            // it.
            ChangeState(ConnectionState.Disconnected);
            _logger?.LogError(ex, "Modbus RTU {Name} 连接失败", Name);
            OnError(ex, "连接失败: " + ex.Message);
            return false;
        }
    }

    /// <inheritdoc/>
    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        // After Dispose nothing is closed and no state events are raised.
        if (_disposed) return Task.CompletedTask;

        try
        {
            // Subscribers see Disconnecting and then Disconnected on every call, even when no
            // master exists.
            ChangeState(ConnectionState.Disconnecting);

            _master?.Close();
            _master = null;

            ChangeState(ConnectionState.Disconnected);
            _logger?.LogInformation("Modbus RTU {Name} 已断开", Name);
        }
        catch (Exception ex)
        {
            // A failure to close is logged and raised as ErrorOccurred instead of being thrown,
            // and the returned task still completes normally.
            _logger?.LogError(ex, "Modbus RTU {Name} 断开失败", Name);
            OnError(ex, "断开失败: " + ex.Message);
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<bool> SendAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        // The method is not async, so it throws as soon as it is called rather than returning a
        // faulted task.
        throw new NotSupportedException("Modbus使用专用的读写方法，不支持直接发送字节数组");
    }

    /// <inheritdoc/>
    public Task<byte[]> SendAndReceiveAsync(byte[] data, int timeoutMs = 1000, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException("Modbus使用专用的读写方法，不支持直接发送接收字节数组");
    }

    /// <inheritdoc/>
    public Task<bool[]> ReadCoilsAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default)
    {
        // The disposed and connected flags are evaluated when this method is called and passed by
        // value, so the helper sees the state of that moment. The lambda reads _master whenever
        // the helper invokes it.
        return ModbusClientSupport.ExecuteReadAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                // The start address is passed as decimal text, so 100 becomes "100"; the master
                // applies AddressStartWithZero as it was set at connect.
                var result = _master!.ReadCoil(startAddress.ToString(), numberOfPoints);
                // Turning a failed result into an exception means library-reported failures and
                // thrown errors both reach the helper the same way. The error callback below logs
                // them and raises ErrorOccurred.
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
                return result.Content!;
            },
            result => _logger?.LogDebug("Modbus RTU {Name} 读取线圈 地址:{Address} 数量:{Count}", Name, startAddress, numberOfPoints),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 读取线圈失败", Name);
                OnError(ex, "读取线圈失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task<bool[]> ReadInputsAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default)
    {
        // 0x02 走 HSL ReadDiscrete
        return ModbusClientSupport.ExecuteReadAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                // Same flow as ReadCoilsAsync, but it reads the discrete input table through
                // ReadDiscrete.
                var result = _master!.ReadDiscrete(startAddress.ToString(), numberOfPoints);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
                return result.Content!;
            },
            result => _logger?.LogDebug("Modbus RTU {Name} 读取离散输入 地址:{Address} 数量:{Count}", Name, startAddress, numberOfPoints),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 读取离散输入失败", Name);
                OnError(ex, "读取离散输入失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task<ushort[]> ReadHoldingRegistersAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default)
    {
        return ModbusClientSupport.ExecuteReadAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                var result = _master!.Read(startAddress.ToString(), numberOfPoints);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
                // The register bytes are decoded high byte first by BytesToUInt16Array; the
                // configured DataFormat plays no part in this conversion.
                return BytesToUInt16Array(result.Content);
            },
            result => _logger?.LogDebug("Modbus RTU {Name} 读取保持寄存器 地址:{Address} 数量:{Count}", Name, startAddress, numberOfPoints),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 读取保持寄存器失败", Name);
                OnError(ex, "读取保持寄存器失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task<ushort[]> ReadInputRegistersAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default)
    {
        return ModbusClientSupport.ExecuteReadAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                // The "x=" prefix picks the input register function instead of holding registers.
                // Without it, this read would hit the same table as the holding register read above.
                var result = _master!.Read($"x=4;{startAddress}", numberOfPoints);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
                return BytesToUInt16Array(result.Content);
            },
            result => _logger?.LogDebug("Modbus RTU {Name} 读取输入寄存器 地址:{Address} 数量:{Count}", Name, startAddress, numberOfPoints),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 读取输入寄存器失败", Name);
                OnError(ex, "读取输入寄存器失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task WriteSingleCoilAsync(ushort coilAddress, bool value, CancellationToken cancellationToken = default)
    {
        return ModbusClientSupport.ExecuteWriteAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                // The overload is chosen by the value's type: a single bool here, bool[] in
                // WriteMultipleCoilsAsync and ushort[] in WriteMultipleRegistersAsync, all with
                // the same decimal address text.
                var result = _master!.Write(coilAddress.ToString(), value);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
            },
            () => _logger?.LogDebug("Modbus RTU {Name} 写单个线圈 地址:{Address} 值:{Value}", Name, coilAddress, value),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 写单个线圈失败", Name);
                OnError(ex, "写单个线圈失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task WriteSingleRegisterAsync(ushort registerAddress, ushort value, CancellationToken cancellationToken = default)
    {
        return ModbusClientSupport.ExecuteWriteAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                // The register value is passed as the ushort it arrives as, without conversion.
                var result = _master!.WriteOneRegister(registerAddress.ToString(), value);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
            },
            () => _logger?.LogDebug("Modbus RTU {Name} 写单个寄存器 地址:{Address} 值:{Value}", Name, registerAddress, value),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 写单个寄存器失败", Name);
                OnError(ex, "写单个寄存器失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task WriteMultipleCoilsAsync(ushort startAddress, bool[] data, CancellationToken cancellationToken = default)
    {
        return ModbusClientSupport.ExecuteWriteAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                var result = _master!.Write(startAddress.ToString(), data);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
            },
            () => _logger?.LogDebug("Modbus RTU {Name} 写多个线圈 地址:{Address} 数量:{Count}", Name, startAddress, data.Length),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 写多个线圈失败", Name);
                OnError(ex, "写多个线圈失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public Task WriteMultipleRegistersAsync(ushort startAddress, ushort[] data, CancellationToken cancellationToken = default)
    {
        return ModbusClientSupport.ExecuteWriteAsync(
            _disposed,
            nameof(ModbusRtuClient),
            IsConnected,
            "Modbus RTU",
            () =>
            {
                var result = _master!.Write(startAddress.ToString(), data);
                if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
            },
            () => _logger?.LogDebug("Modbus RTU {Name} 写多个寄存器 地址:{Address} 数量:{Count}", Name, startAddress, data.Length),
            ex =>
            {
                _logger?.LogError(ex, "Modbus RTU {Name} 写多个寄存器失败", Name);
                OnError(ex, "写多个寄存器失败: " + ex.Message);
            },
            cancellationToken);
    }

    /// <inheritdoc/>
    public byte[] ReadModbus(string address, int length)
    {
        // Unlike the async methods, the synchronous API takes library address strings directly and
        // neither logs nor raises events. Failures reach the caller only as exceptions.
        EnsureConnected();
        // Casting the length to ushort wraps values outside its range: 65536 becomes 0 and -1
        // becomes 65535.
        var result = _master!.Read(address, (ushort)length);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus read failed: " + result.Message);
        return result.Content!;
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Modbus RTU HSL SDK 支持 Bool/Int16/Int32/Float 类型读取。
    /// </remarks>
    public object ReadTyped(string address, string dataType, int length)
    {
        EnsureConnected();
        // Type names are compared exactly and case-sensitively, so "int" falls to the raw-bytes
        // default. The typed branches read a single value; length is used only by the default
        // branch.
        switch (dataType)
        {
            case "Bool":
                var boolResult = _master!.ReadBool(address);
                if (!boolResult.IsSuccess) throw new InvalidOperationException("Modbus read Bool failed: " + boolResult.Message);
                return boolResult.Content;
            case "Int":
                var shortResult = _master!.ReadInt16(address);
                if (!shortResult.IsSuccess) throw new InvalidOperationException("Modbus read Int16 failed: " + shortResult.Message);
                return shortResult.Content;
            case "DInt":
                var intResult = _master!.ReadInt32(address);
                if (!intResult.IsSuccess) throw new InvalidOperationException("Modbus read Int32 failed: " + intResult.Message);
                return intResult.Content;
            case "Real":
                var floatResult = _master!.ReadFloat(address);
                if (!floatResult.IsSuccess) throw new InvalidOperationException("Modbus read Float failed: " + floatResult.Message);
                return floatResult.Content;
            default:
                var rawResult = _master!.Read(address, (ushort)length);
                if (!rawResult.IsSuccess) throw new InvalidOperationException("Modbus read failed: " + rawResult.Message);
                return rawResult.Content!;
        }
    }

    /// <inheritdoc/>
    public short[] ReadInt16(string address, int length)
    {
        EnsureConnected();
        var result = _master!.ReadInt16(address, (ushort)length);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus read Int16 failed: " + result.Message);
        return result.Content!;
    }

    /// <inheritdoc/>
    public bool[] ReadBool(string address, int length)
    {
        EnsureConnected();
        var result = _master!.ReadBool(address, (ushort)length);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus read Bool failed: " + result.Message);
        return result.Content!;
    }

    /// <inheritdoc/>
    public int[] ReadInt32(string address, int length)
    {
        EnsureConnected();
        var result = _master!.ReadInt32(address, (ushort)length);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus read Int32 failed: " + result.Message);
        return result.Content!;
    }

    /// <inheritdoc/>
    public float[] ReadFloat(string address, int length)
    {
        EnsureConnected();
        var result = _master!.ReadFloat(address, (ushort)length);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus read Float failed: " + result.Message);
        return result.Content!;
    }

    /// <inheritdoc/>
    public void WriteModbus(string address, byte[] value)
    {
        EnsureConnected();
        var result = _master!.Write(address, value);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus write failed: " + result.Message);
    }

    /// <inheritdoc/>
    public void WriteTyped(string address, string dataType, object rawValue)
    {
        EnsureConnected();
        // A null value becomes "0", which writes false or zero depending on the type.
        var text = rawValue?.ToString() ?? "0";
        HslCommunication.OperateResult result;
        switch (dataType)
        {
            case "Bool":
                // Only "1" or "true" in any casing gives true; "yes" or "0" gives false.
                bool boolValue = text == "1" || string.Equals(text, "True", StringComparison.OrdinalIgnoreCase);
                result = _master!.Write(address, boolValue);
                break;
            case "Int":
                // Parsing happens before anything is sent. Bad text throws FormatException or
                // OverflowException out of this method; for example, "40000" overflows short.
                // float.Parse uses the current culture, so the decimal separator follows it.
                result = _master!.Write(address, short.Parse(text));
                break;
            case "DInt":
                result = _master!.Write(address, int.Parse(text));
                break;
            case "Real":
                result = _master!.Write(address, float.Parse(text));
                break;
            case "String":
                result = _master!.Write(address, text);
                break;
            default:
                result = _master!.Write(address, short.Parse(text));
                break;
        }
        // Every branch shares this one check, so any library failure becomes an
        // InvalidOperationException carrying the library's message.
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus write failed: " + result.Message);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Modbus RTU HSL SDK 支持 short[]/bool[] 批量写入。
    /// </remarks>
    public void WriteInt16(string address, short[] values)
    {
        EnsureConnected();
        var result = _master!.Write(address, values);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus write Int16 failed: " + result.Message);
    }

    /// <inheritdoc/>
    public void WriteBool(string address, bool[] values)
    {
        EnsureConnected();
        var result = _master!.Write(address, values);
        if (!result.IsSuccess) throw new InvalidOperationException("Modbus write Bool failed: " + result.Message);
    }

    /// <summary>
    /// Disposal is checked first, so a disposed client reports that rather than being not
    /// connected. The null check on _master covers a connected state without a stored master.
    /// </summary>
    private void EnsureConnected()
    {
        ModbusClientSupport.ThrowIfDisposed(_disposed, nameof(ModbusRtuClient));
        if (!IsConnected || _master == null) throw new InvalidOperationException("Modbus RTU is not connected.");
    }

    private void ChangeState(ConnectionState newState)
    {
        // The shared helper receives the old state, the event and this as sender. Its return value
        // becomes the stored state.
        _state = ModbusClientSupport.ChangeState(_state, newState, ConnectionStateChanged, this);
    }

    private void OnError(Exception exception, string message)
    {
        ModbusClientSupport.RaiseError(ErrorOccurred, this, exception, message);
    }

    private static ushort[] BytesToUInt16Array(byte[] bytes)
    {
        // Two bytes make each register, high byte first: {0x01,0x02,0x03,0x04} becomes
        // {0x0102,0x0304}. Integer division drops an odd trailing byte, so 5 bytes give 2 values.
        var result = new ushort[bytes.Length / 2];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = (ushort)((bytes[i * 2] << 8) | bytes[i * 2 + 1]);
        }
        return result;
    }

    public void Dispose()
    {
        if (_disposed) return;
        // The flag is set before Close, so the client counts as disposed even if Close throws.
        // _state is left as it was and no ConnectionStateChanged is raised, so IsConnected keeps
        // its last value; the disposed flag is what stops further operations.
        _disposed = true;
        _master?.Close();
        _master = null;
        GC.SuppressFinalize(this);
    }
}
