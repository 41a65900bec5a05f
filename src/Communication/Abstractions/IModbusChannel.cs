/*
 * Contract for a Modbus master with two styles of access. The asynchronous calls take a numeric
 * start address and point count, one call per listed function code, and return bool or ushort
 * arrays. The synchronous calls take an address string instead. They read or write raw bytes,
 * convert values by a type name given as text, or use typed arrays of short, bool, int and float.
 * The interface declares no connect or disconnect members and does not extend
 * ICommunicationChannel.
 */
namespace BRAVANIA.Communication.Abstractions;

/// <summary>
/// Modbus 主站通道
/// </summary>
public interface IModbusChannel
{
    /// <summary>
    /// 读线圈（0x01）
    /// </summary>
    Task<bool[]> ReadCoilsAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default);

    /// <summary>
    /// 读离散输入（0x02）
    /// </summary>
    Task<bool[]> ReadInputsAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default);

    /// <summary>
    /// 读保持寄存器（0x03）
    /// </summary>
    Task<ushort[]> ReadHoldingRegistersAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default);

    /// <summary>
    /// 读输入寄存器（0x04）
    /// </summary>
    Task<ushort[]> ReadInputRegistersAsync(ushort startAddress, ushort numberOfPoints, CancellationToken cancellationToken = default);

    /// <summary>
    /// 写单个线圈（0x05）
    /// </summary>
    Task WriteSingleCoilAsync(ushort coilAddress, bool value, CancellationToken cancellationToken = default);

    /// <summary>
    /// 写单个寄存器（0x06）
    /// </summary>
    Task WriteSingleRegisterAsync(ushort registerAddress, ushort value, CancellationToken cancellationToken = default);

    /// <summary>
    /// 写多个线圈（0x0F）
    /// </summary>
    Task WriteMultipleCoilsAsync(ushort startAddress, bool[] data, CancellationToken cancellationToken = default);

    /// <summary>
    /// 写多个寄存器（0x10）
    /// </summary>
    Task WriteMultipleRegistersAsync(ushort startAddress, ushort[] data, CancellationToken cancellationToken = default);

    /// <summary>
    /// 按地址文本读取原始字节（length 为寄存器数）
    /// </summary>
    byte[] ReadModbus(string address, int length);

    /// <summary>
    /// 按类型名（Bool/Int/DInt/Real）读取
    /// </summary>
    object ReadTyped(string address, string dataType, int length);

    /// <summary>
    /// Address-text read returning 16-bit signed values; how length maps to the element count is
    /// left to the implementation.
    /// </summary>
    short[] ReadInt16(string address, int length);

    /// <summary>
    /// Address-text read returning bool values, the bit counterpart of ReadInt16.
    /// </summary>
    bool[] ReadBool(string address, int length);

    /// <summary>
    /// Address-text read returning 32-bit signed values.
    /// </summary>
    int[] ReadInt32(string address, int length);

    /// <summary>
    /// Address-text read returning single-precision floating-point values.
    /// </summary>
    float[] ReadFloat(string address, int length);

    /// <summary>
    /// 按地址文本写入原始字节
    /// </summary>
    void WriteModbus(string address, byte[] value);

    /// <summary>
    /// 按类型名（Bool/Int/DInt/Real/String）写入文本值
    /// </summary>
    void WriteTyped(string address, string dataType, object rawValue);

    /// <summary>
    /// Writes the given 16-bit values starting at the address text.
    /// </summary>
    void WriteInt16(string address, short[] values);

    /// <summary>
    /// Writes the given bool values starting at the address text.
    /// </summary>
    void WriteBool(string address, bool[] values);
}
