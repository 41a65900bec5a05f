/*
 * Turns a driver key string and one shared options object into a configured HslCommunication
 * read/write client, wrapped in an HslPlcChannel. CreateChannel calls CreateClient, which picks a
 * per-vendor builder by matching the key. Each builder copies host, port and both timeouts, and
 * sets at most one vendor-specific addressing value. Station, Slot, Rack and CpuType are general
 * option fields that each builder reads in its own way, so the same Station number can mean an IO
 * station, a PLC number or a connection ID. No state is kept, and every call builds a new client.
 */
using System;
using HslCommunication.Core;
using HslCommunication.Profinet.Delta;
using HslCommunication.Profinet.Fuji;
using HslCommunication.Profinet.Inovance;
using HslCommunication.Profinet.Keyence;
using HslCommunication.Profinet.LSIS;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Panasonic;
using HslCommunication.Profinet.Siemens;
using HslCommunication.Profinet.XINJE;
using HslCommunication.Profinet.Yokogawa;

namespace BRAVANIA.Communication.Plc;

public sealed class PlcClientFactory
{
    /// <summary>
    /// Any exception from CreateClient propagates, so no channel is built for an empty or unknown
    /// key. This method only constructs objects and makes no connection call itself.
    /// </summary>
    public IPlcChannel CreateChannel(string driverKey, PlcConnectionOptions options)
    {
        var client = CreateClient(driverKey, options);
        return new HslPlcChannel(client);
    }

    /// <summary>
    /// Keys are compared exactly and case-sensitively, so "Siemens-S7-1200" is rejected as
    /// unsupported.
    /// </summary>
    private static IReadWriteNet CreateClient(string driverKey, PlcConnectionOptions options)
    {
        // Null, empty and whitespace-only keys fail here with ArgumentException. A non-blank key
        // that matches no arm fails below with NotSupportedException, so callers can tell the two
        // cases apart.
        if (string.IsNullOrWhiteSpace(driverKey))
        {
            throw new ArgumentException("PLC driver key cannot be empty.", nameof(driverKey));
        }

        // Two keys, "mitsubishi-mc-net" and "mitsubishi-mc-qna-3e-binary", reach the same binary
        // MC builder. The Siemens, XinJE and Inovance arms share one builder per vendor and differ
        // only in the model or series value they pass.
        return driverKey switch
        {
            "siemens-s7-200" => CreateSiemensClient(SiemensPLCS.S200, options),
            "siemens-s7-200-smart" => CreateSiemensClient(SiemensPLCS.S200Smart, options),
            "siemens-s7-300" => CreateSiemensClient(SiemensPLCS.S300, options),
            "siemens-s7-400" => CreateSiemensClient(SiemensPLCS.S400, options),
            "siemens-s7-1200" => CreateSiemensClient(SiemensPLCS.S1200, options),
            "siemens-s7-1500" => CreateSiemensClient(SiemensPLCS.S1500, options),
            "mitsubishi-mc-net" => CreateMitsubishiMcBinaryClient(options),
            "mitsubishi-mc-qna-3e-binary" => CreateMitsubishiMcBinaryClient(options),
            "mitsubishi-mc-qna-3e-ascii" => CreateMitsubishiMcAsciiClient(options),
            "mitsubishi-a1e-binary" => CreateMitsubishiA1EBinaryClient(options),
            "mitsubishi-a1e-ascii" => CreateMitsubishiA1EAsciiClient(options),
            "mitsubishi-a3c-over-tcp" => CreateMitsubishiA3CClient(options),
            "omron-fins-tcp" => CreateOmronFinsClient(options),
            "omron-cip" => CreateOmronCipClient(options),
            "keyence-mc-net" => CreateKeyenceClient(options),
            "panasonic-mc-net" => CreatePanasonicClient(options),
            "delta-tcp-net" => CreateDeltaClient(options),
            "xinje-xc-tcp" => CreateXinJeClient(XinJESeries.XC, options),
            "xinje-xd-xl-tcp" => CreateXinJeClient(XinJESeries.XD, options),
            "inovance-am-tcp" => CreateInovanceClient(InovanceSeries.AM, options),
            "inovance-h3u-tcp" => CreateInovanceClient(InovanceSeries.H3U, options),
            "ls-fast-enet" => CreateLsClient(options),
            "yokogawa-link-tcp" => CreateYokogawaClient(options),
            "fuji-sph-net" => CreateFujiSphClient(options),
            "fuji-spb-over-tcp" => CreateFujiSpbClient(options),
            _ => throw new NotSupportedException($"Unsupported PLC driver: {driverKey}")
        };
    }

    private static IReadWriteNet CreateSiemensClient(SiemensPLCS plcType, PlcConnectionOptions options)
    {
        // Unlike the other builders, the host goes to the constructor and the port is set as a
        // property. Math.Max turns a negative Rack or Slot into 0 before the byte cast, so Rack -1
        // becomes 0.
        return new SiemensS7Net(plcType, options.Host)
        {
            Port = options.Port,
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            Rack = (byte)Math.Max(0, options.Rack),
            Slot = (byte)Math.Max(0, options.Slot)
        };
    }

    private static IReadWriteNet CreateMitsubishiMcBinaryClient(PlcConnectionOptions options)
    {
        // Station has only a lower clamp here before the cast to ushort, so -3 becomes 0.
        return new MelsecMcNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            TargetIOStation = (ushort)Math.Max(0, options.Station)
        };
    }

    private static IReadWriteNet CreateMitsubishiMcAsciiClient(PlcConnectionOptions options)
    {
        return new MelsecMcAsciiNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            TargetIOStation = (ushort)Math.Max(0, options.Station)
        };
    }

    private static IReadWriteNet CreateMitsubishiA1EBinaryClient(PlcConnectionOptions options)
    {
        // Station is clamped at both ends before the byte cast, so -5 becomes 0 and 300 becomes
        // 255.
        return new MelsecA1ENet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            PLCNumber = (byte)Math.Max(0, Math.Min(255, options.Station))
        };
    }

    private static IReadWriteNet CreateMitsubishiA1EAsciiClient(PlcConnectionOptions options)
    {
        return new MelsecA1EAsciiNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            PLCNumber = (byte)Math.Max(0, Math.Min(255, options.Station))
        };
    }

    private static IReadWriteNet CreateMitsubishiA3CClient(PlcConnectionOptions options)
    {
        // Station is clamped to the range 0 to 255, the same as in the A1E builders.
        return new MelsecA3CNetOverTcp(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            Station = (byte)Math.Max(0, Math.Min(255, options.Station))
        };
    }

    private static IReadWriteNet CreateOmronFinsClient(PlcConnectionOptions options)
    {
        // CpuType is parsed case-insensitively into OmronPlcType. A null, empty or unrecognised
        // value falls back to CSCJ, so a mistyped CPU name does not raise an error. A numeric
        // string also parses as an enum value.
        return new OmronFinsNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            PlcType = Enum.TryParse<OmronPlcType>(options.CpuType, true, out var type) ? type : OmronPlcType.CSCJ
        };
    }

    private static IReadWriteNet CreateOmronCipClient(PlcConnectionOptions options)
    {
        // Only host, port and timeouts are used. Station, Slot and CpuType have no effect for this
        // key.
        return new OmronCipNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs
        };
    }

    private static IReadWriteNet CreateKeyenceClient(PlcConnectionOptions options)
    {
        // Only host, port and timeouts are used, as in the CIP builder.
        return new KeyenceMcNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs
        };
    }

    private static IReadWriteNet CreatePanasonicClient(PlcConnectionOptions options)
    {
        // Station, Slot and CpuType are ignored here as well.
        return new PanasonicMcNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs
        };
    }

    private static IReadWriteNet CreateDeltaClient(PlcConnectionOptions options)
    {
        // The station byte is passed as a constructor argument rather than set as a property.
        // Negatives are clamped to 0.
        return new DeltaTcpNet(options.Host, options.Port, (byte)Math.Max(0, options.Station))
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs
        };
    }

    private static IReadWriteNet CreateXinJeClient(XinJESeries series, PlcConnectionOptions options)
    {
        // The series comes from the matched key: XC for "xinje-xc-tcp" and XD for
        // "xinje-xd-xl-tcp". Station goes into the constructor, clamped at 0.
        return new XinJETcpNet(series, options.Host, options.Port, (byte)Math.Max(0, options.Station))
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs
        };
    }

    private static IReadWriteNet CreateInovanceClient(InovanceSeries series, PlcConnectionOptions options)
    {
        // The series comes from the matched key: AM for "inovance-am-tcp" and H3U for
        // "inovance-h3u-tcp". Negative stations become 0.
        return new InovanceTcpNet(series, options.Host, options.Port, (byte)Math.Max(0, options.Station))
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs
        };
    }

    private static IReadWriteNet CreateLsClient(PlcConnectionOptions options)
    {
        // CpuType is handed over as the raw string with no parsing or fallback, unlike the Omron
        // builder. Slot, clamped at 0, sets SlotNo.
        return new LSFastEnet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            SetCpuType = options.CpuType,
            SlotNo = (byte)Math.Max(0, options.Slot)
        };
    }

    private static IReadWriteNet CreateYokogawaClient(PlcConnectionOptions options)
    {
        // The general Station option is read as the CPU number, with negatives clamped to 0.
        return new YokogawaLinkTcp(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            CpuNumber = (byte)Math.Max(0, options.Station)
        };
    }

    private static IReadWriteNet CreateFujiSphClient(PlcConnectionOptions options)
    {
        // The Station option sets ConnectionID, so for this key it does not name a station.
        return new FujiSPHNet(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            ConnectionID = (byte)Math.Max(0, options.Station)
        };
    }

    private static IReadWriteNet CreateFujiSpbClient(PlcConnectionOptions options)
    {
        // Station maps straight to the client's Station property, with negatives clamped to 0.
        return new FujiSPBOverTcp(options.Host, options.Port)
        {
            ConnectTimeOut = options.ConnectTimeoutMs,
            ReceiveTimeOut = options.ReceiveTimeoutMs,
            Station = (byte)Math.Max(0, options.Station)
        };
    }
}
