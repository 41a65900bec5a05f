/*
 * Contract for path-based storage operations: directory creation, deletion, existence checks, text
 * reads and writes, and listing files by search pattern.
 */
namespace BRAVANIA.Core.Abstractions;

public interface IFileStorageService
{
    void EnsureDirectory(string path);
    void SafeDeleteFile(string path);
    void SafeDeleteDirectory(string path);
    bool Exists(string path);
    string ReadAllText(string path);
    void WriteAllText(string path, string content);
    IEnumerable<string> GetFiles(string path, string searchPattern);
}
