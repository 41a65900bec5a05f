namespace BRAVANIA.Core.Config;

/// <summary>
/// 配置聚合 JSON 文件的显式 schema 版本契约。
/// 文件顶层携带字段 <c>"$schemaVersion": N</c>。
/// </summary>
public static class ConfigSchemaVersions
{
    /// <summary>App.json 文件级格式版本。</summary>
    public const int App = 1;

    /// <summary>Machine.json 文件级格式版本。</summary>
    public const int Machine = 1;

    /// <summary>文件顶层版本字段名。</summary>
    public const string FieldName = "$schemaVersion";
}
