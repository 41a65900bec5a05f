namespace BRAVANIA.Vision.Models;

/// <summary>
/// 模板信息
/// </summary>
public sealed class VisionTemplateInfo
{
    /// <summary>
    /// 模板ID
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// 模板名称
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 模板描述
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// 模板文件路径
    /// </summary>
    public string TemplatePath { get; set; } = string.Empty;

    /// <summary>
    /// 相机键值
    /// </summary>
    public string CameraKey { get; set; } = string.Empty;

    /// <summary>
    /// 模板创建时间
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// 模板修改时间
    /// </summary>
    public DateTime ModifiedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// 模板额外属性
    /// </summary>
    public Dictionary<string, string> Metadata { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
