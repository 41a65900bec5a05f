using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Config;

namespace BRAVANIA.Core.Rules.RuleSupport;

/// <summary>
/// 规则 CSV 路径解析：显式 configuredPath 优先，否则走 BRAVANIA json 目录约定。
/// </summary>
public static class RuleConfigPaths
{
    /// <param name="configuredPath">非空时解析为文件路径（绝对或相对默认配置目录）</param>
    /// <param name="defaultRelativeSegments">相对 json 配置根的路径段</param>
    public static string Resolve(
        IStoragePathService storagePathService,
        string? configuredPath,
        params string[] defaultRelativeSegments)
    {
        ArgumentNullException.ThrowIfNull(storagePathService);
        // A blank or whitespace configuredPath falls back to the storage convention instead of
        // resolving to the config directory itself.
        if (!string.IsNullOrWhiteSpace(configuredPath))
        {
            // Relative paths are anchored to the default config directory, not the working
            // directory, and both branches are normalized by GetFullPath.
            return Path.IsPathRooted(configuredPath)
                ? Path.GetFullPath(configuredPath)
                : Path.GetFullPath(Path.Combine(storagePathService.GetConfigRootPath(), configuredPath));
        }

        return storagePathService.GetJsonFilePath(defaultRelativeSegments);
    }

    public static void EnsureDirectory(IFileStorageService fileStorageService, string filePath)
    {
        ArgumentNullException.ThrowIfNull(fileStorageService);
        // A bare file name has no directory part, so nothing is created and the file lands in the
        // current directory.
        string? dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(dir))
        {
            fileStorageService.EnsureDirectory(dir);
        }
    }
}
