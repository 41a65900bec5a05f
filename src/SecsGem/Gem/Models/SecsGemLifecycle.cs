/*
 * Declares GEM state enums: communication state with a detailed form, control mode with a detailed
 * form, and process state. Each member has an explicit number, and only the process state carries
 * a case-insensitive JSON converter.
 */
using System.Text.Json.Serialization;

namespace BRAVANIA.SecsGem.Gem.Models;

public enum GemCommunicationState
{
    NotCommunicating = 0,
    Communicating = 1,
}

public enum GemCommunicationStateDetail
{
    Disabled = 0,
    WaitDelay = 1,
    WaitCra = 2,
    Communicating = 3,
}

public enum GemControlMode
{
    Offline = 0,
    OnlineLocal = 1,
    OnlineRemote = 2,
}

/// <summary>
/// Values here are numbered independently of GemControlMode, so OnlineRemote is 2 there but 4 here.
/// </summary>
public enum GemControlStateDetail
{
    EquipmentOffline = 0,
    AttemptOnline = 1,
    HostOffline = 2,
    OnlineLocal = 3,
    OnlineRemote = 4,
}

/// <summary>
/// Minimal SEMI E111 processing state tracking.
/// </summary>
[JsonConverter(typeof(BRAVANIA.Json.CaseInsensitiveEnumConverter<GemProcessState>))]
public enum GemProcessState
{
    Unknown = 0,
    Idle = 1,
    Setup = 2,
    Ready = 3,
    Executing = 4,
    Paused = 5,
    Completed = 6,
    Aborted = 7,
    Alarm = 8,
}
