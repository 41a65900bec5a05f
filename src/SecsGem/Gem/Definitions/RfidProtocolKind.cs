namespace BRAVANIA.SecsGem.Gem.Definitions;

/// <summary>
/// Controls how S2F32 RFID tag reads are framed and parsed (GEM manual §RFID Control).
/// AEP (EAP) connections keep using standard S14 FAA regardless of this setting.
/// </summary>
public enum RfidProtocolKind
{
    /// <summary>
    /// Industry-standard SEMI S14-conformant format:
    /// S2F31 variables = ACCESSMODE(U1), TAGID(A), OFFSET(U4), COUNT(U4), DATA(B[]).
    /// </summary>
    StandardS14,

    /// <summary>
    /// Daoda ODLTAGRW (Operation Description Language for Tag ReadWriter) format:
    /// S2F31 variables = TAGDAT(B) = ODLTAGREAD [#Orbit ID message] or ODLTAGWRITE [#Orbit ID message].
    /// Returns raw ODL strings without parsing.
    /// </summary>
    DaodaS18,
}
