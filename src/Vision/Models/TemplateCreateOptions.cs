namespace BRAVANIA.Vision.Models;

/// <summary>
/// 模板创建选项。
/// </summary>
public sealed class TemplateCreateOptions
{
}
