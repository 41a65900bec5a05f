/*
 * Connection ID constants, where Primary equals Eap and CreateRfid(2) yields "RfidHost2" with no
 * separator.
 */
namespace BRAVANIA.SecsGem.Gem.Definitions;

public static class SecsGemConnectionIds
{
    public const string Eap = "EapHost";

    public const string RfidPrefix = "RfidHost";

    public const string Primary = Eap;

    public static string CreateRfid(int index) => $"{RfidPrefix}{index}";
}
