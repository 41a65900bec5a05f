/*
 * Thin wrapper over System.IO. The delete helpers check existence first, so missing paths are
 * ignored, and directory deletion is recursive. GetFiles returns an empty sequence for a missing
 * directory.
 */
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Core.Services;

/// <summary>
/// 本地文件系统存储。
/// </summary>
public sealed class FileStorageService : IFileStorageService
{
    /// <summary>
    /// CreateDirectory also creates missing parents and does nothing when the directory already
    /// exists.
    /// </summary>
    public void EnsureDirectory(string path) => Directory.CreateDirectory(path);

    public void SafeDeleteFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public void SafeDeleteDirectory(string path)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, recursive: true);
        }
    }

    public bool Exists(string path) => File.Exists(path) || Directory.Exists(path);

    public string ReadAllText(string path) => File.ReadAllText(path);

    public void WriteAllText(string path, string content) => File.WriteAllText(path, content);

    public IEnumerable<string> GetFiles(string path, string searchPattern)
        => Directory.Exists(path) ? Directory.GetFiles(path, searchPattern) : [];
}
