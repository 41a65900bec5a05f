/*
 * Event types published for renames and other point configuration changes, all derived from
 * BRAVANIAEventBase. Their properties are set once in the constructor and have no setters.
 */
using BRAVANIA.Core.Events;

namespace BRAVANIA.Motion.Events;

/// <summary>
/// 模块标识重命名通知（携带 ModuleId 及新旧模块标识）。
/// </summary>
public sealed class ModuleKeyRenamedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 被重命名的模块 ID。
    /// </summary>
    public Guid ModuleId { get; }

    /// <summary>
    /// 旧模块标识。
    /// </summary>
    public string OldModuleKey { get; }

    /// <summary>
    /// 新模块标识。
    /// </summary>
    public string NewModuleKey { get; }

    public ModuleKeyRenamedEvent(Guid moduleId, string oldModuleKey, string newModuleKey)
    {
        ModuleId = moduleId;
        OldModuleKey = oldModuleKey;
        NewModuleKey = newModuleKey;
    }
}

/// <summary>
/// 点位名称修改通知（携带 ModuleId 及新旧点位名称）。
/// </summary>
public sealed class PointRenamedEvent : BRAVANIAEventBase
{
    public Guid? EquipmentModuleId { get; }
    public string ModuleId { get; }
    public string OldPointName { get; }
    public string NewPointName { get; }

    public PointRenamedEvent(string moduleId, string oldPointName, string newPointName)
    {
        // A string module ID that parses as a Guid also fills EquipmentModuleId; a name such as
        // "Feeder" leaves it null.
        EquipmentModuleId = Guid.TryParse(moduleId, out var parsedModuleId) ? parsedModuleId : null;
        ModuleId = moduleId;
        OldPointName = oldPointName;
        NewPointName = newPointName;
    }

    public PointRenamedEvent(Guid moduleId, string oldPointName, string newPointName)
    {
        EquipmentModuleId = moduleId;
        // The "D" format gives 32 hex digits with hyphens, which Guid.TryParse accepts, so
        // ModuleId keeps the same form as a Guid-like string passed to the other constructor.
        ModuleId = moduleId.ToString("D");
        OldPointName = oldPointName;
        NewPointName = newPointName;
    }
}

/// <summary>
/// 点位轴配置变更通知。
/// </summary>
public sealed class PointConfigurationChangedEvent : BRAVANIAEventBase
{
}

/// <summary>
/// 请求打开点位编辑界面的通知事件。
/// </summary>
public sealed class OpenPointEditorRequestEvent : BRAVANIAEventBase
{
    /// <summary>
    /// pointName is optional; when it is null, the event names only the module.
    /// </summary>
    public OpenPointEditorRequestEvent(Guid moduleId, string? pointName = null)
    {
        ModuleId = moduleId;
        PointName = pointName;
    }

    /// <summary>目标模块 ID。</summary>
    public Guid ModuleId { get; }

    /// <summary>指定点位名称（可选，为 null 时仅打开模块对应点位集）。</summary>
    public string? PointName { get; }
}
