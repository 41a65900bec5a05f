/*
 * Lists SECS messages by stream and function number with a readable name, as fixed values that
 * other code can use by field or enumerate through All. GemMessageDefinition is a small value type
 * whose Code and DisplayName are rebuilt from its parts on each access. GemMessageCatalog holds
 * one static readonly instance per message plus a hand-kept list of them. A new message needs both
 * the field and an entry in All, or enumeration will not see it.
 */
using System.Collections.Generic;

namespace BRAVANIA.SecsGem.Gem.Standards;

/// <summary>
/// As a record struct, two definitions are equal when stream, function and name all match; the byte
/// fields limit stream and function to 0 through 255.
/// </summary>
public readonly record struct GemMessageDefinition(byte Stream, byte Function, string Name)
{
    /// <summary>
    /// Numbers are written without padding: stream 1 function 13 gives "S1F13", stream 18 function
    /// 71 gives "S18F71".
    /// </summary>
    public string Code => $"S{Stream}F{Function}";

    /// <summary>
    /// Example: S1F13 gives "S1F13 Establish Communications Request".
    /// </summary>
    public string DisplayName => $"{Code} {Name}";
}

public static class GemMessageCatalog
{
    /// <summary>
    /// Most messages come in pairs, an odd function followed by the next even one for its reply or
    /// acknowledge, as S1F1 with S1F2; S18F71 and S18F75 are the only ones here without a partner.
    /// Stream 1 covers presence checks, status variable reads and writes, and switching
    /// communication, offline and online states.
    /// </summary>
    public static readonly GemMessageDefinition S1F1 = new(1, 1, "Are You There");
    public static readonly GemMessageDefinition S1F2 = new(1, 2, "Online Data");
    public static readonly GemMessageDefinition S1F3 = new(1, 3, "Selected Equipment Status Request");
    public static readonly GemMessageDefinition S1F4 = new(1, 4, "Selected Equipment Status Data");
    public static readonly GemMessageDefinition S1F5 = new(1, 5, "Selected Equipment Status Write");
    public static readonly GemMessageDefinition S1F6 = new(1, 6, "Selected Equipment Status Write Acknowledge");
    public static readonly GemMessageDefinition S1F11 = new(1, 11, "Status Variable Namelist Request");
    public static readonly GemMessageDefinition S1F12 = new(1, 12, "Status Variable Namelist Reply");
    public static readonly GemMessageDefinition S1F13 = new(1, 13, "Establish Communications Request");
    public static readonly GemMessageDefinition S1F14 = new(1, 14, "Establish Communications Acknowledge");
    public static readonly GemMessageDefinition S1F15 = new(1, 15, "Request Offline");
    public static readonly GemMessageDefinition S1F16 = new(1, 16, "Offline Acknowledge");
    public static readonly GemMessageDefinition S1F17 = new(1, 17, "Request Online");
    public static readonly GemMessageDefinition S1F18 = new(1, 18, "Online Acknowledge");

    /// <summary>
    /// Stream 2 covers equipment constants, date and time, trace setup, report definition and
    /// linking, event enabling and host commands.
    /// </summary>
    public static readonly GemMessageDefinition S2F13 = new(2, 13, "Equipment Constant Request");
    public static readonly GemMessageDefinition S2F14 = new(2, 14, "Equipment Constant Data");
    public static readonly GemMessageDefinition S2F15 = new(2, 15, "New Equipment Constant Send");
    public static readonly GemMessageDefinition S2F16 = new(2, 16, "New Equipment Constant Acknowledge");
    public static readonly GemMessageDefinition S2F17 = new(2, 17, "Date and Time Request");
    public static readonly GemMessageDefinition S2F18 = new(2, 18, "Date and Time Data");
    public static readonly GemMessageDefinition S2F23 = new(2, 23, "Trace Initialize Send");
    public static readonly GemMessageDefinition S2F24 = new(2, 24, "Trace Initialize Acknowledge");
    public static readonly GemMessageDefinition S2F29 = new(2, 29, "Equipment Constant Namelist Request");
    public static readonly GemMessageDefinition S2F30 = new(2, 30, "Equipment Constant Namelist");
    public static readonly GemMessageDefinition S2F31 = new(2, 31, "Date and Time Set Request");
    public static readonly GemMessageDefinition S2F32 = new(2, 32, "Date and Time Set Acknowledge");
    public static readonly GemMessageDefinition S2F33 = new(2, 33, "Define Report");
    public static readonly GemMessageDefinition S2F34 = new(2, 34, "Define Report Acknowledge");
    public static readonly GemMessageDefinition S2F35 = new(2, 35, "Link Event Report");
    public static readonly GemMessageDefinition S2F36 = new(2, 36, "Link Event Report Acknowledge");
    public static readonly GemMessageDefinition S2F37 = new(2, 37, "Enable/Disable Event Report");
    public static readonly GemMessageDefinition S2F38 = new(2, 38, "Enable/Disable Event Report Acknowledge");
    public static readonly GemMessageDefinition S2F41 = new(2, 41, "Host Command Send");
    public static readonly GemMessageDefinition S2F42 = new(2, 42, "Host Command Acknowledge");

    /// <summary>
    /// Stream 5 covers alarm reports and enabling, disabling and listing alarms.
    /// </summary>
    public static readonly GemMessageDefinition S5F1 = new(5, 1, "Alarm Report Send");
    public static readonly GemMessageDefinition S5F2 = new(5, 2, "Alarm Report Acknowledge");
    public static readonly GemMessageDefinition S5F3 = new(5, 3, "Enable/Disable Alarm Send");
    public static readonly GemMessageDefinition S5F4 = new(5, 4, "Enable/Disable Alarm Acknowledge");
    public static readonly GemMessageDefinition S5F5 = new(5, 5, "List Alarms Request");
    public static readonly GemMessageDefinition S5F6 = new(5, 6, "List Alarms Data");
    public static readonly GemMessageDefinition S5F7 = new(5, 7, "List Enabled Alarms Request");
    public static readonly GemMessageDefinition S5F8 = new(5, 8, "List Enabled Alarms Data");

    /// <summary>
    /// Stream 6 covers trace data, event reports and spooled data requests.
    /// </summary>
    public static readonly GemMessageDefinition S6F1 = new(6, 1, "Trace Data Send");
    public static readonly GemMessageDefinition S6F2 = new(6, 2, "Trace Data Acknowledge");
    public static readonly GemMessageDefinition S6F11 = new(6, 11, "Event Report Send");
    public static readonly GemMessageDefinition S6F12 = new(6, 12, "Event Report Acknowledge");
    public static readonly GemMessageDefinition S6F23 = new(6, 23, "Request Spooled Data");
    public static readonly GemMessageDefinition S6F24 = new(6, 24, "Request Spooled Data Acknowledge");
    public static readonly GemMessageDefinition S6F25 = new(6, 25, "Request Spooled Stream Function");
    public static readonly GemMessageDefinition S6F26 = new(6, 26, "Request Spooled Stream Function Acknowledge");

    /// <summary>
    /// Stream 7 covers fetching one process program and the program directory.
    /// </summary>
    public static readonly GemMessageDefinition S7F5 = new(7, 5, "Process Program Request");
    public static readonly GemMessageDefinition S7F6 = new(7, 6, "Process Program Data");
    public static readonly GemMessageDefinition S7F19 = new(7, 19, "Process Program Directory Request");
    public static readonly GemMessageDefinition S7F20 = new(7, 20, "Process Program Directory Data");

    /// <summary>
    /// Stream 10 holds only the single terminal display pair.
    /// </summary>
    public static readonly GemMessageDefinition S10F3 = new(10, 3, "Terminal Display Single");
    public static readonly GemMessageDefinition S10F4 = new(10, 4, "Terminal Display Single Acknowledge");

    /// <summary>
    /// Stream 14 covers object attribute queries and carrier read, state and clear requests.
    /// </summary>
    public static readonly GemMessageDefinition S14F1 = new(14, 1, "Get Attributes");
    public static readonly GemMessageDefinition S14F2 = new(14, 2, "Get Attributes Data");
    public static readonly GemMessageDefinition S14F5 = new(14, 5, "Carrier Read Request");
    public static readonly GemMessageDefinition S14F6 = new(14, 6, "Carrier Read Acknowledge");
    public static readonly GemMessageDefinition S14F7 = new(14, 7, "Carrier State Request");
    public static readonly GemMessageDefinition S14F8 = new(14, 8, "Carrier State Data");
    public static readonly GemMessageDefinition S14F11 = new(14, 11, "Carrier Clear Request");
    public static readonly GemMessageDefinition S14F12 = new(14, 12, "Carrier Clear Acknowledge");
    public static readonly GemMessageDefinition S14F13 = new(14, 13, "Get Attribute Names");
    public static readonly GemMessageDefinition S14F14 = new(14, 14, "Get Attribute Names Data");

    /// <summary>
    /// Stream 18 covers material id read and write pairs plus two RFID event messages that have no
    /// reply entry here.
    /// </summary>
    public static readonly GemMessageDefinition S18F9 = new(18, 9, "Read Material ID Request");
    public static readonly GemMessageDefinition S18F10 = new(18, 10, "Read Material ID Data");
    public static readonly GemMessageDefinition S18F11 = new(18, 11, "Write Material ID Request");
    public static readonly GemMessageDefinition S18F12 = new(18, 12, "Write Material ID Acknowledge");
    public static readonly GemMessageDefinition S18F71 = new(18, 71, "RFID Auto Read Event");
    public static readonly GemMessageDefinition S18F75 = new(18, 75, "RFID Red Button Event");

    /// <summary>
    /// Static initializers run in textual order, so All, declared after the fields, captures their
    /// initialized values; if it were moved above them it would hold default entries with stream 0,
    /// function 0 and a null name. It holds every field declared above, 72 in all, ordered by
    /// stream and then function.
    /// </summary>
    public static IReadOnlyList<GemMessageDefinition> All { get; } =
    [
        S1F1, S1F2, S1F3, S1F4, S1F5, S1F6, S1F11, S1F12, S1F13, S1F14, S1F15, S1F16, S1F17, S1F18,
        S2F13, S2F14, S2F15, S2F16, S2F17, S2F18, S2F23, S2F24, S2F29, S2F30, S2F31, S2F32, S2F33, S2F34,
        S2F35, S2F36, S2F37, S2F38, S2F41, S2F42,
        S5F1, S5F2, S5F3, S5F4, S5F5, S5F6, S5F7, S5F8,
        S6F1, S6F2, S6F11, S6F12, S6F23, S6F24, S6F25, S6F26,
        S7F5, S7F6, S7F19, S7F20,
        S10F3, S10F4,
        S14F1, S14F2, S14F5, S14F6, S14F7, S14F8, S14F11, S14F12, S14F13, S14F14,
        S18F9, S18F10, S18F11, S18F12, S18F71, S18F75
    ];
}
