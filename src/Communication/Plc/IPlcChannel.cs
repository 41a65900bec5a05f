/*
 * Contract for a PLC channel. Connect and Disconnect manage the link, and reads and writes address
 * values by string. Each call returns an OperateResult, so success or failure travels with the
 * value. Reads are offered per scalar type, plus raw bytes and a string sized by a length. Writes
 * are overloads chosen by the value's type.
 */
namespace BRAVANIA.Communication.Plc;

/// <summary>
/// PLC channel made by <see cref="PlcClientFactory"/> for a driver key.
/// </summary>
public interface IPlcChannel : IDisposable
{
    bool IsHealthy { get; }

    OperateResult Connect();
    void Disconnect();

    OperateResult<byte[]> Read(string address, ushort length);
    OperateResult<bool> ReadBool(string address);
    OperateResult<short> ReadInt16(string address);
    OperateResult<ushort> ReadUInt16(string address);
    OperateResult<int> ReadInt32(string address);
    OperateResult<uint> ReadUInt32(string address);
    OperateResult<float> ReadFloat(string address);
    OperateResult<double> ReadDouble(string address);
    OperateResult<string> ReadString(string address, ushort length);

    OperateResult Write(string address, bool value);
    OperateResult Write(string address, short value);
    OperateResult Write(string address, ushort value);
    OperateResult Write(string address, int value);
    OperateResult Write(string address, uint value);
    OperateResult Write(string address, float value);
    OperateResult Write(string address, double value);
    OperateResult Write(string address, string value);
    /// <summary>
    /// The byte[] overload writes raw bytes, the write-side partner of Read with a length.
    /// </summary>
    OperateResult Write(string address, byte[] value);
}
