namespace BRAVANIA.SecsGem.Hsms;

/// <summary>
/// HSMS link state: no TCP connection, connecting, TCP connected but not selected, selected.
/// </summary>
public enum HsmsConnectionState
{
    NotConnected = 0,
    Connecting = 1,
    Connected = 2,
    Selected = 3,
}
