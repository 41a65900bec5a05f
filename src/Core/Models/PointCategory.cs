namespace BRAVANIA.Core.Models;

/// <summary>
/// 点位类别。
/// </summary>
public enum PointCategory
{
    /// <summary>系统点：PLC、机械手、连接器、电源、仪器等。</summary>
    System = 0,

    /// <summary>工艺点：腔体、真空、气体、功率等。</summary>
    Work = 1
}
