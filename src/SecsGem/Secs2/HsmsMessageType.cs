/*
 * HSMS message kinds as byte codes 0 to 9; no member uses 8.
 */
namespace BRAVANIA.SecsGem.Secs2;

public enum HsmsMessageType : byte
{
    DataMessage = 0,
    SelectReq = 1,
    SelectRsp = 2,
    DeselectReq = 3,
    DeselectRsp = 4,
    LinktestReq = 5,
    LinktestRsp = 6,
    RejectReq = 7,
    SeparateReq = 9
}
