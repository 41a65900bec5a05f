/*
 * Maps a control mode to its state detail: the two online modes map to the detail of the same
 * name, and every other mode maps to equipment offline.
 */
namespace BRAVANIA.SecsGem.Gem.Models;

public static class GemControlModeExtensions
{
    public static GemControlStateDetail ToStateDetail(this GemControlMode mode)
    {
        return mode switch
        {
            GemControlMode.OnlineLocal => GemControlStateDetail.OnlineLocal,
            GemControlMode.OnlineRemote => GemControlStateDetail.OnlineRemote,
            _ => GemControlStateDetail.EquipmentOffline,
        };
    }
}
