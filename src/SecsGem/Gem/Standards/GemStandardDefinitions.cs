/*
 * Gathers named constants for GEM messaging: default identity strings, default ids, SECS data item
 * names and the byte values of each kind of acknowledge. Each group sits in its own nested static
 * class, so a use reads like GemStandard.OnlineAck.AlreadyOnline. Two lists, DataNames and
 * Acknowledgements, pair codes with a label and a description. Their descriptions are written by
 * hand, so only values interpolated into them follow a change to the constants.
 */
using System.Collections.Generic;

namespace BRAVANIA.SecsGem.Gem.Standards;

/// <summary>
/// Code is the key text, Name a short label and Description free text; in Acknowledgements, Name
/// holds the message code the acknowledge belongs to rather than a readable label.
/// </summary>
public readonly record struct GemStandardDefinition(string Code, string Name, string Description);

public static class GemStandard
{
    /// <summary>
    /// These are const, so their values are copied into compiled callers, and a change needs those
    /// callers rebuilt.
    /// </summary>
    public static class Defaults
    {
        public const string Mdln = "EQMODEL";
        public const string SoftRev = "V1.0.0";
    }

    public static class Id
    {
        public const uint DefaultDataId = 1;
        public const uint DefaultRptId = 6000;
        public const uint ControlModeEventId = 5000;
    }

    public static class DataName
    {
        public const string DataId = "DATAID";
        /// <summary>
        /// The field named Svid holds "VID" while StatusSvid holds "SVID"; the DataNames list
        /// labels the first Variable ID and the second Status Variable ID.
        /// </summary>
        public const string Svid = "VID";
        public const string StatusSvid = "SVID";
        public const string DvId = "DVID";
        public const string EcId = "ECID";
        public const string CeId = "CEID";
        public const string RptId = "RPTID";
        public const string AlId = "ALID";
        public const string ProcessProgramId = "PPID";
        public const string TraceId = "TRID";
        public const string RemoteCommand = "RCMD";
        public const string CommandParameterName = "CPNAME";
        public const string CommandParameterValue = "CPVAL";
    }

    /// <summary>
    /// Every acknowledge class here uses 0 for accepted; nonzero values name other outcomes, and
    /// the meaning of each number differs from class to class.
    /// </summary>
    public static class Ack
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte AlreadyInRequestedState = 2;
    }

    public static class Alarm
    {
        /// <summary>
        /// Set and Clear differ only in the top bit of the byte, 128 against 0.
        /// </summary>
        public const byte Set = 128;
        public const byte Clear = 0;
    }

    public static class Commack
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
    }

    public static class OfflineAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte AlreadyOffline = 2;
    }

    public static class OnlineAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte AlreadyOnline = 2;
    }

    public static class TimeAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
    }

    public static class EquipmentConstantAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte UnknownEcid = 2;
        public const byte InvalidValue = 3;
    }

    public static class VariableWriteAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte UnknownSvid = 2;
        public const byte InvalidValue = 3;
    }

    public static class DefineReportAck
    {
        public const byte Accepted = 0;
        public const byte InsufficientSpace = 1;
        public const byte InvalidFormat = 2;
        public const byte RptIdAlreadyDefined = 3;
        public const byte UnknownVid = 4;
    }

    public static class LinkReportAck
    {
        public const byte Accepted = 0;
        public const byte InsufficientSpace = 1;
        public const byte InvalidFormat = 2;
        public const byte UnknownCeid = 3;
        public const byte UnknownRptid = 4;
    }

    public static class EnableEventAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte UnknownCeid = 2;
    }

    public static class TraceInitializeAck
    {
        public const byte Accepted = 0;
        public const byte TooManySvids = 1;
        public const byte NoMoreTracesAllowed = 2;
        public const byte InvalidPeriod = 3;
        public const byte UnknownSvid = 4;
        public const byte InvalidFormat = 5;
    }

    public static class SpoolingAck
    {
        public const byte Accepted = 0;
        public const byte InvalidFormat = 1;
        public const byte Unsupported = 2;
    }

    public static class HostCommandAck
    {
        public const byte Accepted = 0;
        public const byte CommandDoesNotExist = 1;
        public const byte CannotPerformNow = 2;
        public const byte AtLeastOneParameterInvalid = 3;
        /// <summary>
        /// Value 4 still means accepted, so a test for 0 alone would treat it as not accepted.
        /// </summary>
        public const byte AcceptedWithCompletionLater = 4;
        public const byte AlreadyInDesiredCondition = 5;
    }

    /// <summary>
    /// Acknowledgements lists this CPACK under S2F42 together with HCACK, so one reply can carry
    /// both kinds of code.
    /// </summary>
    public static class CommandParameterAck
    {
        public const byte Accepted = 0;
        public const byte UnknownParameterName = 1;
        public const byte IllegalParameterValue = 2;
        public const byte IllegalFormat = 3;
    }

    public static class AlarmAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte UnknownAlarm = 2;
    }

    /// <summary>
    /// Holds the same values as AlarmAck.
    /// </summary>
    public static class EnableAlarmAck
    {
        public const byte Accepted = 0;
        public const byte Denied = 1;
        public const byte UnknownAlarm = 2;
    }

    /// <summary>
    /// Codes come from the DataName constants, so changing a constant's value also changes the
    /// matching entry here.
    /// </summary>
    public static IReadOnlyList<GemStandardDefinition> DataNames { get; } =
    [
        new(DataName.DataId, "Data ID", "S6F11 事件报告数据 ID。"),
        new(DataName.Svid, "Variable ID", "通用变量 ID，报告 RPTID 引用 VID 列表。"),
        new(DataName.StatusSvid, "Status Variable ID", "S1F3/S1F11 查询的状态变量 ID。"),
        new(DataName.DvId, "Data Variable ID", "事件报告中的数据变量 ID。"),
        new(DataName.EcId, "Equipment Constant ID", "设备常量 ID，后续 S2 ECID 查询/修改使用。"),
        new(DataName.CeId, "Collection Event ID", "集合事件 ID，用于触发 S6F11。"),
        new(DataName.RptId, "Report ID", "报告 ID，定义一组 VID。"),
        new(DataName.AlId, "Alarm ID", "报警 ID，用于 S5F1 SET/CLEAR。"),
        new(DataName.ProcessProgramId, "Process Program ID", "工艺程序/配方 ID，后续 S7 使用。"),
        new(DataName.TraceId, "Trace ID", "Trace 数据采集 ID。"),
        new(DataName.RemoteCommand, "Remote Command", "远程命令名称，后续 S2F41 使用。"),
        new(DataName.CommandParameterName, "Command Parameter Name", "远程命令参数名。"),
        new(DataName.CommandParameterValue, "Command Parameter Value", "远程命令参数值。")
    ];

    /// <summary>
    /// Only COMMACK, OFLACK and ONLACK interpolate a constant; the others spell their numbers out
    /// as text and must be edited by hand if a constant changes. Code is not unique: ACKC5 appears
    /// twice, for S5F2 and for S5F4, so a lookup by Code alone finds both.
    /// </summary>
    public static IReadOnlyList<GemStandardDefinition> Acknowledgements { get; } =
    [
        new("COMMACK", "S1F14", $"0=Accepted，1=Denied。当前接受值：{Commack.Accepted}。"),
        new("OFLACK", "S1F16", $"0=Accepted，1=Denied，2=Already Offline。当前接受值：{OfflineAck.Accepted}。"),
        new("ONLACK", "S1F18", $"0=Accepted，1=Denied，2=Already Online。当前接受值：{OnlineAck.Accepted}。"),
        new("TIACK", "S2F32", "0=Accepted，1=Denied。当前仅校验时间格式，不修改系统时间。"),
        new("EAC", "S2F16", "0=Accepted，1=Denied，2=Unknown ECID，3=Invalid Value。"),
        new("SVWACK", "S1F6", "0=Accepted，1=Denied/Read-only，2=Unknown SVID，3=Invalid Value。"),
        new("DRACK", "S2F34", "0=Accepted，1=Insufficient Space，2=Invalid Format，3=RPTID Exists，4=Unknown VID。"),
        new("LRACK", "S2F36", "0=Accepted，1=Insufficient Space，2=Invalid Format，3=Unknown CEID，4=Unknown RPTID。"),
        new("ERACK", "S2F38", "0=Accepted，1=Denied，2=Unknown CEID。"),
        new("TIAACK", "S2F24", "0=Accepted，1=Too Many SVIDs，2=No More Traces Allowed，3=Invalid Period，4=Unknown SVID，5=Invalid Format。当前仅确认请求，不启动采样。"),
        new("SPACK", "S2F40/S2F44", "0=Accepted，1=Invalid Format，2=Unsupported。"),
        new("HCACK", "S2F42", "0=Accepted，1=Command Does Not Exist，2=Cannot Perform Now，3=At Least One Parameter Invalid，4=Accepted Later，5=Already In Desired Condition。"),
        new("CPACK", "S2F42", "0=Accepted，1=Unknown Parameter Name，2=Illegal Parameter Value，3=Illegal Format。"),
        new("ACKC5", "S5F2", "0=Accepted，1=Denied，2=Unknown Alarm。"),
        new("ACKC5", "S5F4", "0=Accepted，1=Denied，2=Unknown Alarm。")
    ];
}
