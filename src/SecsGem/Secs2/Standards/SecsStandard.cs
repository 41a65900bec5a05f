/*
 * Named byte codes for SECS-II streams and functions. Because they are const bytes, they can serve
 * as case labels and compare directly with SecsMessage.Stream and Function. Function keeps the
 * numbers of every stream in one flat class, so only the stream gives a function value its
 * meaning.
 */
namespace BRAVANIA.SecsGem.Secs2.Standards;

public static class SecsStandard
{
    /// <summary>
    /// Every value is below HsmsStandard.MaxStream (127), so SecsMessage.Create accepts each of
    /// them.
    /// </summary>
    public static class Stream
    {
        public const byte EquipmentStatus = 1;
        public const byte EquipmentControl = 2;
        public const byte Alarm = 5;
        public const byte Event = 6;
        public const byte ProcessProgram = 7;
        public const byte Error = 9;
        public const byte Terminal = 10;
        public const byte ObjectServices = 14;
        public const byte RfidMaterial = 18;
    }

    /// <summary>
    /// Names are unique, but values repeat across streams: 13 is both
    /// EstablishCommunicationsRequest and EquipmentConstantRequest, and 1 is both AreYouThere and
    /// AlarmReportSend. Equal constants can't be separate case labels in one C# switch, so dispatch
    /// must match stream and function together.
    /// </summary>
    public static class Function
    {
        /// <summary>
        /// Names here fit Stream.EquipmentStatus (1). An odd value is a primary and the next even
        /// value its reply, following the SECS-II rule, so 1 pairs with 2 and 13 with 14.
        /// </summary>
        public const byte AreYouThere = 1;
        public const byte OnlineData = 2;
        public const byte SelectedEquipmentStatusRequest = 3;
        public const byte SelectedEquipmentStatusData = 4;
        public const byte SelectedEquipmentStatusWrite = 5;
        public const byte SelectedEquipmentStatusWriteAcknowledge = 6;
        public const byte StatusVariableNamelistRequest = 11;
        public const byte StatusVariableNamelistReply = 12;
        public const byte EstablishCommunicationsRequest = 13;
        public const byte EstablishCommunicationsAcknowledge = 14;
        public const byte RequestOffline = 15;
        public const byte OfflineAcknowledge = 16;
        public const byte RequestOnline = 17;
        public const byte OnlineAcknowledge = 18;

        /// <summary>
        /// These names fit Stream.EquipmentControl (2), and their values 13 to 18 repeat those of
        /// the group above.
        /// </summary>
        public const byte EquipmentConstantRequest = 13;
        public const byte EquipmentConstantData = 14;
        public const byte NewEquipmentConstantSend = 15;
        public const byte NewEquipmentConstantAcknowledge = 16;
        public const byte DateAndTimeRequest = 17;
        public const byte DateAndTimeData = 18;
        public const byte TraceInitializeSend = 23;
        public const byte TraceInitializeAcknowledge = 24;
        public const byte DateAndTimeSetRequest = 31;
        public const byte DateAndTimeSetAcknowledge = 32;
        public const byte DefineReport = 33;
        public const byte DefineReportAcknowledge = 34;
        public const byte LinkEventReport = 35;
        public const byte LinkEventReportAcknowledge = 36;
        public const byte EnableDisableEventReport = 37;
        public const byte EnableDisableEventReportAcknowledge = 38;
        public const byte SpoolingControl = 39;
        public const byte SpoolingControlAcknowledge = 40;
        public const byte RemoteCommandSend = 41;
        public const byte RemoteCommandAcknowledge = 42;
        public const byte SpoolingReset = 43;
        public const byte SpoolingResetAcknowledge = 44;

        /// <summary>
        /// Alarm names, for Stream.Alarm (5), in four request and reply pairs from 1 to 8.
        /// </summary>
        public const byte AlarmReportSend = 1;
        public const byte AlarmReportAcknowledge = 2;
        public const byte EnableDisableAlarmSend = 3;
        public const byte EnableDisableAlarmAcknowledge = 4;
        public const byte ListAlarmsRequest = 5;
        public const byte ListAlarmsData = 6;
        public const byte ListEnabledAlarmsRequest = 7;
        public const byte ListEnabledAlarmsData = 8;

        /// <summary>
        /// Event names, for Stream.Event (6); the spooled requests 23 and 25 pair with 24 and 26.
        /// </summary>
        public const byte TraceDataSend = 1;
        public const byte TraceDataAcknowledge = 2;
        public const byte EventReportSend = 11;
        public const byte EventReportAcknowledge = 12;
        public const byte RequestSpooledData = 23;
        public const byte RequestSpooledDataAcknowledge = 24;
        public const byte RequestSpooledStreamFunction = 25;
        public const byte RequestSpooledStreamFunctionAcknowledge = 26;

        /// <summary>
        /// Only one terminal request and its reply are defined, for Stream.Terminal (10).
        /// </summary>
        public const byte TerminalDisplaySingle = 3;
        public const byte TerminalDisplaySingleAcknowledge = 4;

        /// <summary>
        /// Error names, for Stream.Error (9), take only odd values from 1 to 11, and no reply
        /// constants follow them.
        /// </summary>
        public const byte UnrecognizedDeviceId = 1;
        public const byte UnrecognizedStream = 3;
        public const byte UnrecognizedFunction = 5;
        public const byte IllegalData = 7;
        public const byte TransactionTimeout = 9;
        public const byte DataTooLong = 11;

        /// <summary>
        /// Process program names, for Stream.ProcessProgram (7), run in pairs from 1 to 28, with
        /// gaps at 7 and 8, 11 to 16, and 21 and 22.
        /// </summary>
        public const byte ProcessProgramUploadInquire = 1;
        public const byte ProcessProgramUploadInquireAcknowledge = 2;
        public const byte ProcessProgramSend = 3;
        public const byte ProcessProgramSendAcknowledge = 4;
        public const byte ProcessProgramRequest = 5;
        public const byte ProcessProgramRequestAcknowledge = 6;
        public const byte CurrentEppdRequest = 9;
        public const byte CurrentEppdData = 10;
        public const byte DeleteProcessProgram = 17;
        public const byte DeleteProcessProgramAcknowledge = 18;
        public const byte DirectoryRequest = 19;
        public const byte DirectoryRequestAcknowledge = 20;
        public const byte FormattedProcessProgramSend = 23;
        public const byte FormattedProcessProgramSendAcknowledge = 24;
        public const byte FormattedProcessProgramRequest = 25;
        public const byte FormattedProcessProgramRequestAcknowledge = 26;
        public const byte ProcessProgramVerificationSend = 27;
        public const byte ProcessProgramVerificationAcknowledge = 28;

        /// <summary>
        /// Object services names, for Stream.ObjectServices (14), in five pairs: 1/2, 5/6, 7/8,
        /// 11/12 and 13/14.
        /// </summary>
        public const byte GetAttributes = 1;
        public const byte GetAttributesData = 2;
        public const byte CarrierReadRequest = 5;
        public const byte CarrierReadAcknowledge = 6;
        public const byte CarrierStateRequest = 7;
        public const byte CarrierStateData = 8;
        public const byte CarrierClearRequest = 11;
        public const byte CarrierClearAcknowledge = 12;
        public const byte GetAttributeNames = 13;
        public const byte GetAttributeNamesData = 14;

        /// <summary>
        /// Material id names, for Stream.RfidMaterial (18): read is 9 and 10, and write is 11 and
        /// 12.
        /// </summary>
        public const byte ReadMaterialIdRequest = 9;
        public const byte ReadMaterialIdData = 10;
        public const byte WriteMaterialIdRequest = 11;
        public const byte WriteMaterialIdAcknowledge = 12;
        /// <summary>
        /// Both event values, 71 and 75, are odd and have no reply constant.
        /// </summary>
        public const byte RfidAutoReadEvent = 71;
        public const byte RfidRedButtonEvent = 75;
    }
}
