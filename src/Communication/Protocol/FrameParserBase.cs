/*
 * Splits a received byte stream into frames and wraps payloads back into wire bytes, using four
 * framing rules: fixed length, trailing delimiter, header plus trailer, and length prefix.
 * TryParse is called on the bytes received so far. When it returns false, bytesConsumed stays 0,
 * and the caller keeps the bytes and retries once more arrive. When it returns true, the caller
 * removes bytesConsumed bytes from the front before the next call. BuildFrame is the reverse: it
 * takes Frame.Data and adds the bytes each rule needs.
 */
using System;

namespace BRAVANIA.Communication.Protocol;

/// <summary>
/// 通用帧解析器基类 - 支持多种帧格式
/// </summary>
public abstract class FrameParserBase
{
    /// <summary>
    /// 尝试解析帧数据
    /// </summary>
    /// <param name="buffer">输入缓冲区</param>
    /// <param name="frame">解析出的帧</param>
    /// <param name="bytesConsumed">已消费的字节数</param>
    /// <returns>是否解析成功</returns>
    public abstract bool TryParse(ReadOnlySpan<byte> buffer, out Frame? frame, out int bytesConsumed);

    /// <summary>
    /// 构建帧数据
    /// </summary>
    /// <param name="frame">帧对象</param>
    /// <returns>字节数组</returns>
    public abstract byte[] BuildFrame(Frame frame);
}

/// <summary>
/// 帧数据结构
/// </summary>
public class Frame
{
    /// <summary>
    /// 帧头（可选）
    /// </summary>
    public byte[]? Header { get; set; }

    /// <summary>
    /// 数据部分
    /// </summary>
    public byte[]? Data { get; set; }

    /// <summary>
    /// 校验和（可选）
    /// </summary>
    public byte[]? Checksum { get; set; }

    /// <summary>
    /// 帧尾（可选）
    /// </summary>
    public byte[]? Trailer { get; set; }

    /// <summary>
    /// 帧时间戳
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.Now;
}

/// <summary>
/// 固定长度帧解析器 - 适用于固定长度协议
/// </summary>
public class FixedLengthFrameParser : FrameParserBase
{
    /// <summary>
    /// The size of every frame, fixed at construction and always positive because the constructor
    /// rejects zero or less.
    /// </summary>
    private readonly int _frameLength;

    /// <summary>
    /// 创建固定长度帧解析器
    /// </summary>
    /// <param name="frameLength">帧长度</param>
    public FixedLengthFrameParser(int frameLength)
    {
        if (frameLength <= 0)
        {
            throw new ArgumentException("帧长度必须大于0", nameof(frameLength));
        }

        _frameLength = frameLength;
    }

    public override bool TryParse(ReadOnlySpan<byte> buffer, out Frame? frame, out int bytesConsumed)
    {
        frame = null;
        bytesConsumed = 0;

        // An incomplete frame is left for a later call: with a length of 8 and 5 bytes buffered,
        // this returns false and consumes nothing.
        if (buffer.Length < _frameLength)
        {
            return false;
        }

        // Only the first frame is copied out; with a length of 8 and 20 bytes buffered, 8 are
        // consumed and 12 stay for the next call.
        frame = new Frame
        {
            Data = buffer.Slice(0, _frameLength).ToArray()
        };
        bytesConsumed = _frameLength;
        return true;
    }

    public override byte[] BuildFrame(Frame frame)
    {
        if (frame.Data == null)
        {
            throw new ArgumentException("帧数据不能为空");
        }

        if (frame.Data.Length != _frameLength)
        {
            throw new ArgumentException($"帧数据长度必须为 {_frameLength}");
        }

        // The caller's own array is returned as the wire bytes, since this rule adds no framing
        // bytes.
        return frame.Data;
    }
}

/// <summary>
/// 分隔符帧解析器 - 适用于以特定字符/字节序列结尾的协议
/// </summary>
public class DelimiterFrameParser : FrameParserBase
{
    private readonly byte[] _delimiter;

    /// <summary>
    /// 创建分隔符帧解析器
    /// </summary>
    /// <param name="delimiter">分隔符字节数组</param>
    public DelimiterFrameParser(byte[] delimiter)
    {
        // The null check comes first so that reading Length on the next line never sees null; an
        // empty delimiter is rejected because it would match at every position.
        _delimiter = delimiter ?? throw new ArgumentNullException(nameof(delimiter));
        if (delimiter.Length == 0)
        {
            throw new ArgumentException("分隔符不能为空", nameof(delimiter));
        }
    }

    /// <summary>
    /// 使用字符串创建分隔符帧解析器
    /// </summary>
    /// <param name="delimiter">分隔符字符串</param>
    /// <param name="encoding">字符编码</param>
    public DelimiterFrameParser(string delimiter, System.Text.Encoding? encoding = null)
        : this((encoding ?? System.Text.Encoding.ASCII).GetBytes(delimiter))
    {
    }

    public override bool TryParse(ReadOnlySpan<byte> buffer, out Frame? frame, out int bytesConsumed)
    {
        frame = null;
        bytesConsumed = 0;

        // Only the first occurrence counts, so a buffer holding several frames yields them one
        // call at a time.
        int delimiterIndex = FindDelimiter(buffer);
        if (delimiterIndex < 0)
        {
            return false;
        }

        // Data excludes the delimiter, and Trailer refers to this parser's own array, so every
        // parsed frame shares that same instance.
        frame = new Frame
        {
            Data = buffer.Slice(0, delimiterIndex).ToArray(),
            Trailer = _delimiter
        };
        // With delimiter 0x0D 0x0A and buffer 0x41 0x42 0x0D 0x0A 0x43, the index is 2, Data is
        // 0x41 0x42, and 4 bytes are consumed, leaving 0x43.
        bytesConsumed = delimiterIndex + _delimiter.Length;
        return true;
    }

    public override byte[] BuildFrame(Frame frame)
    {
        if (frame.Data == null)
        {
            throw new ArgumentException("帧数据不能为空");
        }

        // The output is the payload followed immediately by the delimiter bytes.
        var result = new byte[frame.Data.Length + _delimiter.Length];
        Array.Copy(frame.Data, 0, result, 0, frame.Data.Length);
        Array.Copy(_delimiter, 0, result, frame.Data.Length, _delimiter.Length);
        return result;
    }

    private int FindDelimiter(ReadOnlySpan<byte> buffer)
    {
        // The upper bound keeps i + j inside the buffer; if the buffer is shorter than the
        // delimiter, the loop never runs and the result is -1.
        for (int i = 0; i <= buffer.Length - _delimiter.Length; i++)
        {
            bool match = true;
            for (int j = 0; j < _delimiter.Length; j++)
            {
                if (buffer[i + j] != _delimiter[j])
                {
                    match = false;
                    break;
                }
            }

            if (match)
            {
                return i;
            }
        }

        return -1;
    }
}

/// <summary>
/// 头尾帧解析器 - 适用于具有帧头和帧尾的协议
/// </summary>
public class HeaderTrailerFrameParser : FrameParserBase
{
    private readonly byte[] _header;
    private readonly byte[] _trailer;

    /// <summary>
    /// 创建头尾帧解析器
    /// </summary>
    /// <param name="header">帧头字节</param>
    /// <param name="trailer">帧尾字节</param>
    public HeaderTrailerFrameParser(byte[] header, byte[] trailer)
    {
        _header = header ?? throw new ArgumentNullException(nameof(header));
        _trailer = trailer ?? throw new ArgumentNullException(nameof(trailer));
    }

    public override bool TryParse(ReadOnlySpan<byte> buffer, out Frame? frame, out int bytesConsumed)
    {
        frame = null;
        bytesConsumed = 0;

        // This is a quick rejection before searching: a buffer shorter than header plus trailer
        // cannot hold a frame.
        if (buffer.Length < _header.Length + _trailer.Length)
        {
            return false;
        }

        // The header is searched for anywhere in the buffer; any bytes before it are skipped and
        // counted in bytesConsumed, so they are discarded.
        int headerIndex = FindPattern(buffer, _header);
        if (headerIndex < 0)
        {
            return false;
        }

        int afterHeader = headerIndex + _header.Length;
        var remaining = buffer.Slice(afterHeader);
        // The trailer is searched for only after the header, so header bytes can never be taken as
        // the trailer; the index found is relative to remaining, not to buffer.
        int trailerIndex = FindPattern(remaining, _trailer);
        if (trailerIndex < 0)
        {
            return false;
        }

        int dataStart = headerIndex + _header.Length;
        // Because trailerIndex is measured from the end of the header, it equals the payload
        // length directly.
        int dataLength = trailerIndex;

        frame = new Frame
        {
            Header = _header,
            Data = buffer.Slice(dataStart, dataLength).ToArray(),
            Trailer = _trailer
        };
        // With header 0xAA, trailer 0x55 and buffer 0x01 0xAA 0x10 0x20 0x55 0x02, headerIndex is
        // 1, dataStart 2 and trailerIndex 2. Data is 0x10 0x20 and 5 bytes are consumed, which
        // drops the leading 0x01 and leaves 0x02.
        bytesConsumed = dataStart + dataLength + _trailer.Length;
        return true;
    }

    public override byte[] BuildFrame(Frame frame)
    {
        if (frame.Data == null)
        {
            throw new ArgumentException("帧数据不能为空");
        }

        // The layout is the header, then the payload, then the trailer, with the offsets
        // accumulated in that order.
        var result = new byte[_header.Length + frame.Data.Length + _trailer.Length];
        Array.Copy(_header, 0, result, 0, _header.Length);
        Array.Copy(frame.Data, 0, result, _header.Length, frame.Data.Length);
        Array.Copy(_trailer, 0, result, _header.Length + frame.Data.Length, _trailer.Length);
        return result;
    }

    private int FindPattern(ReadOnlySpan<byte> buffer, byte[] pattern)
    {
        for (int i = 0; i <= buffer.Length - pattern.Length; i++)
        {
            bool match = true;
            for (int j = 0; j < pattern.Length; j++)
            {
                if (buffer[i + j] != pattern[j])
                {
                    match = false;
                    break;
                }
            }

            if (match)
            {
                return i;
            }
        }

        return -1;
    }
}

/// <summary>
/// 长度前缀帧解析器 - 适用于以长度字段开头的协议
/// </summary>
public class LengthPrefixFrameParser : FrameParserBase
{
    /// <summary>
    /// Its value is always 1, 2 or 4, as the constructor checks, which lets ReadLength and
    /// WriteLength handle only those cases.
    /// </summary>
    private readonly int _lengthFieldSize; // 长度字段大小（1, 2, 或 4字节）
    /// <summary>
    /// This sets the byte order of the length field only; the payload is copied as is.
    /// </summary>
    private readonly bool _bigEndian;

    /// <summary>
    /// 创建长度前缀帧解析器
    /// </summary>
    /// <param name="lengthFieldSize">长度字段大小（1、2 或 4字节）</param>
    /// <param name="bigEndian">是否大端序</param>
    public LengthPrefixFrameParser(int lengthFieldSize = 2, bool bigEndian = false)
    {
        if (lengthFieldSize != 1 && lengthFieldSize != 2 && lengthFieldSize != 4)
        {
            throw new ArgumentException("长度字段大小必须为 1、2 或 4 字节", nameof(lengthFieldSize));
        }

        _lengthFieldSize = lengthFieldSize;
        _bigEndian = bigEndian;
    }

    public override bool TryParse(ReadOnlySpan<byte> buffer, out Frame? frame, out int bytesConsumed)
    {
        frame = null;
        bytesConsumed = 0;

        // Until the whole length field has arrived, the payload size is unknown.
        if (buffer.Length < _lengthFieldSize)
        {
            return false;
        }

        int dataLength = ReadLength(buffer);
        // A negative length can arise only from a 4-byte field whose top bit is set, and it is
        // treated like an incomplete frame. The second test waits until the full payload after the
        // prefix is buffered.
        if (dataLength < 0 || buffer.Length - _lengthFieldSize < dataLength)
        {
            return false;
        }

        // The consumed size counts the prefix as well as the payload; the length field itself
        // counts payload bytes only.
        int totalFrameSize = _lengthFieldSize + dataLength;

        frame = new Frame
        {
            Data = buffer.Slice(_lengthFieldSize, dataLength).ToArray()
        };
        bytesConsumed = totalFrameSize;
        return true;
    }

    public override byte[] BuildFrame(Frame frame)
    {
        if (frame.Data == null)
        {
            throw new ArgumentException("帧数据不能为空");
        }

        var result = new byte[_lengthFieldSize + frame.Data.Length];
        // The result array converts implicitly to a span, so the length is written into its first
        // _lengthFieldSize bytes before the payload is copied after them.
        WriteLength(result, frame.Data.Length);
        Array.Copy(frame.Data, 0, result, _lengthFieldSize, frame.Data.Length);
        return result;
    }

    private int ReadLength(ReadOnlySpan<byte> buffer)
    {
        // Bytes are combined by shifting: a 2-byte field 0x05 0x00 reads as 5 little-endian, and
        // 0x00 0x05 reads as 5 big-endian.
        return _lengthFieldSize switch
        {
            1 => buffer[0],
            2 => _bigEndian ? (buffer[0] << 8) | buffer[1] : buffer[0] | (buffer[1] << 8),
            4 => _bigEndian 
                ? (buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3]
                : buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24),
            _ => throw new InvalidOperationException()
        };
    }

    /// <summary>
    /// Each cast to byte keeps the low 8 bits of the shifted value, so 300 in a 2-byte
    /// little-endian field becomes 0x2C 0x01.
    /// </summary>
    private void WriteLength(Span<byte> buffer, int length)
    {
        switch (_lengthFieldSize)
        {
            case 1:
                buffer[0] = (byte)length;
                break;
            case 2:
                if (_bigEndian)
                {
                    buffer[0] = (byte)(length >> 8);
                    buffer[1] = (byte)length;
                }
                else
                {
                    buffer[0] = (byte)length;
                    buffer[1] = (byte)(length >> 8);
                }
                break;
            case 4:
                if (_bigEndian)
                {
                    buffer[0] = (byte)(length >> 24);
                    buffer[1] = (byte)(length >> 16);
                    buffer[2] = (byte)(length >> 8);
                    buffer[3] = (byte)length;
                }
                else
                {
                    buffer[0] = (byte)length;
                    buffer[1] = (byte)(length >> 8);
                    buffer[2] = (byte)(length >> 16);
                    buffer[3] = (byte)(length >> 24);
                }
                break;
        }
    }
}
