/*
 * Describes taught motion points and the service that stores them. PointData holds a named point
 * for a module: parallel AxisIndices and Positions arrays, shared velocity and ramp values that
 * default to 100, 50 and 50, and an optional list of per-axis PointAxisExecutionData entries.
 * IPointService loads and saves points and looks modules up either by a string storage key or by a
 * runtime Guid, with TryGetStorageKey linking the two. IPointEquipmentReconciler adjusts point
 * data to match the equipment catalog.
 */
using BRAVANIA.Core.Models;
using BRAVANIA.Core.Resources;

using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;


namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 单个点位轴执行配置。
/// </summary>
public class PointAxisExecutionData
{
    /// <summary>
    /// Text fields start as empty strings, so a new entry never holds null unless a caller sets it.
    /// </summary>
    public string AxisKey { get; set; } = string.Empty;

    /// <summary>
    /// Addresses the axis by resource reference, in addition to the numeric CardNo and AxisNo
    /// below.
    /// </summary>
    public ResourceRef AxisRef { get; set; }

    public string CoordinateKey { get; set; } = string.Empty;

    public int CoordinateIndex { get; set; }

    public string AxisName { get; set; } = string.Empty;

    public int CardNo { get; set; }

    public int AxisNo { get; set; }

    /// <summary>
    /// Starts as false, so a new entry stays off until it is set explicitly.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Target position for this axis; Speed, Acceleration and Deceleration below are per-axis
    /// values, separate from PointData's shared ones.
    /// </summary>
    public double Target { get; set; }

    public double Speed { get; set; }

    public double Acceleration { get; set; }

    public double Deceleration { get; set; }

    /// <summary>
    /// Both ordering fields default to 0, so entries that are never assigned share the same order
    /// and group values.
    /// </summary>
    public int ExecutionOrder { get; set; }

    public int ExecutionGroup { get; set; }
}

/// <summary>
/// 点位数据。
/// </summary>
public class PointData
{
    /// <summary>点位唯一标识。</summary>
    public Guid Id { get; set; }

    /// <summary>点位名称。</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>所属模块 ID。</summary>
    public string ModuleId { get; set; } = string.Empty;

    /// <summary>
    /// 运动模式，默认为 "Linkage"（联动）。
    /// </summary>
    public string MotionMode { get; set; } = "Linkage";

    /// <summary>
    /// 配置轴索引。
    /// </summary>
    public int[] AxisIndices { get; set; } = Array.Empty<int>();

    /// <summary>
    /// 配置轴位置（mm）。
    /// 与 AxisIndices 一一对应。
    /// </summary>
    public double[] Positions { get; set; } = Array.Empty<double>();

    /// <summary>速度（mm/s）。</summary>
    public double Velocity { get; set; } = 100.0;

    /// <summary>加速度（mm/s²）。</summary>
    public double Acceleration { get; set; } = 50.0;

    /// <summary>减速度（mm/s²）。</summary>
    public double Deceleration { get; set; } = 50.0;

    /// <summary>每轴执行配置。</summary>
    public IReadOnlyList<PointAxisExecutionData> AxisExecutions { get; set; } = Array.Empty<PointAxisExecutionData>();
}

/// <summary>
/// 点位服务接口。
/// </summary>
public interface IPointService
{
    /// <summary>从配置文件加载点位数据。</summary>
    void Load();

    /// <summary>将点位数据保存到配置文件。</summary>
    void Save();

    /// <summary>配置文件名。</summary>
    string FileName { get; set; }

    /// <summary>示意图存储路径。</summary>
    string DiagramPath { get; set; }

    /// <summary>模块字典（只读）。键为 StorageKey。</summary>
    IReadOnlyDictionary<string, ModuleInfo> Modules { get; }

    /// <summary>按运行时模块 ID 获取模块信息。</summary>
    ModuleInfo? GetModule(Guid moduleId);

    /// <summary>按点位 ID 获取点位。</summary>
    PointData? GetPoint(Guid pointId);

    /// <summary>按运行时模块 ID 列出点位。</summary>
    IReadOnlyList<PointData> ListPoints(Guid moduleId);

    /// <summary>按运行时模块 ID 解析持久化存储标识。</summary>
    bool TryGetStorageKey(Guid moduleId, out string storageKey);

    /// <summary>按持久化存储标识获取模块信息。</summary>
    ModuleInfo? GetModule(string storageModuleKey);

    /// <summary>按 StorageKey 添加模块。</summary>
    void AddModule(string moduleId, ModuleInfo moduleInfo);

    /// <summary>移除模块。</summary>
    bool RemoveModule(string moduleId);

    /// <summary>添加点位示意图。</summary>
    void AddDiagramImage(string moduleId, string pointName);

    /// <summary>移除点位示意图。</summary>
    void RemoveDiagramImage(string moduleId, string pointName);

    /// <summary>按模块标识重命名点位。</summary>
    bool RenamePoint(string moduleId, string oldPointName, string newPointName);

    /// <summary>按名称异步获取点位数据。</summary>
    Task<PointData?> GetPointAsync(string pointName, CancellationToken ct = default);

    /// <summary>按名称异步保存点位数据。</summary>
    Task SetPointAsync(string pointName, PointData data, CancellationToken ct = default);
}

/// <summary>
/// 点位与设备目录的一致性校正。
/// </summary>
public interface IPointEquipmentReconciler
{
    /// <summary>按设备目录校正点位数据。</summary>
    void ReconcileWithEquipmentCatalog();
}
