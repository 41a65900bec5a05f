/*
 * Reads and writes JSON files with Newtonsoft using indented output. A missing file reads as
 * default(T). A write goes to a .tmp file beside the target, which then replaces the target.
 */
using BRAVANIA.Core.Abstractions;
using Newtonsoft.Json;

namespace BRAVANIA.Core.Services;

/// <summary>
/// Newtonsoft JSON 文件存储：缺失文件返回默认值；写入先写临时文件再替换。
/// </summary>
public sealed class JsonStore : IJsonStore
{
    private static readonly JsonSerializerSettings Settings = new() { Formatting = Formatting.Indented };

    public T ReadOrDefault<T>(string path)
    {
        if (!File.Exists(path))
        {
            return default!;
        }

        return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings)!;
    }

    public void WriteAtomic<T>(string path, T value)
    {
        string? directory = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(directory))
        {
            // Creates the parent folder, so the first write into a new storage location does not
            // fail for lack of a directory.
            Directory.CreateDirectory(directory);
        }

        string temp = path + ".tmp";
        File.WriteAllText(temp, JsonConvert.SerializeObject(value, Settings));
        // The target is replaced only after serialization and the temp write succeed, so a failure
        // before this point leaves the old file as it was.
        File.Move(temp, path, overwrite: true);
    }
}
