/*
 * Keeps the settings JSON in memory and maps options classes to sections. A section is the
 * [ConfigPath] path, or else the type name, with colons marking nested objects. Bind reads from
 * the in-memory copy. Update reloads the file, replaces one section, stamps the schema version,
 * writes the file atomically, then calls the watchers registered for that exact type. Watch
 * returns a disposable that removes its callback. One lock guards both the root and the watcher
 * list.
 */
using System.Reflection;
using BRAVANIA.Core.Config;
using Newtonsoft.Json.Linq;

namespace BRAVANIA.Core.Services;

/// <summary>
/// JSON 设置文件：配置段由类型上的 [ConfigPath] 定位（冒号表示嵌套），缺失的段绑定为 new T()。
/// </summary>
public sealed class JsonConfigService : IConfigService
{
    private readonly object _sync = new();
    private readonly string _path;
    private JObject _root;
    private readonly List<(Type Type, Action<object> Callback)> _watchers = [];

    public JsonConfigService(string path)
    {
        _path = Path.GetFullPath(path);
        // A missing file starts as an empty object, so each section binds to new T() until Update
        // creates the file.
        _root = File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject();
    }

    public int SchemaVersion => ConfigSchemaVersions.App;

    /// <summary>设置文件的完整路径。</summary>
    public string FilePath => _path;

    /// <summary>设置文件所在目录。</summary>
    public string BaseDirectory => Path.GetDirectoryName(_path)!;

    public T Bind<T>() where T : class, new()
    {
        lock (_sync)
        {
            JToken? section = _root.SelectToken(JsonPathOf<T>());
            // A missing section or a JSON null gives new T(); keys present in the JSON overwrite
            // T's defaults, and absent keys keep them.
            return section?.ToObject<T>() ?? new T();
        }
    }

    public void Update<T>(T value) where T : class, new()
    {
        List<Action<object>> callbacks;
        lock (_sync)
        {
            // Other writers may have changed other sections of the file since it was read.
            if (File.Exists(_path))
            {
                _root = JObject.Parse(File.ReadAllText(_path));
            }

            string[] keys = SectionOf<T>().Split(':');
            JObject parent = _root;
            // For example, "IO:DI" walks to the IO object, creating it if absent or not an object,
            // then writes the DI key.
            foreach (string key in keys[..^1])
            {
                if (parent[key] is not JObject child)
                {
                    parent[key] = child = new JObject();
                }

                parent = child;
            }

            parent[keys[^1]] = JToken.FromObject(value);
            // The schema version field is written at the top level on every update.
            _root[ConfigSchemaVersions.FieldName] = SchemaVersion;
            new JsonStore().WriteAtomic(_path, _root);
            // Watchers match only the exact type T. The list is copied under the lock and called
            // after release, so a callback that disposes its subscription does not alter the list
            // being iterated.
            callbacks = _watchers.Where(w => w.Type == typeof(T)).Select(w => w.Callback).ToList();
        }

        foreach (var callback in callbacks)
        {
            callback(value);
        }
    }

    public IDisposable Watch<T>(Action<T> onChanged) where T : class, new()
    {
        // Each Watch wraps the handler in a new delegate, so Remove drops only this subscription
        // even when the same handler is registered twice.
        var entry = (typeof(T), (Action<object>)(v => onChanged((T)v)));
        lock (_sync)
        {
            _watchers.Add(entry);
        }

        return new Unsubscriber(() =>
        {
            lock (_sync)
            {
                _watchers.Remove(entry);
            }
        });
    }

    private static string SectionOf<T>()
        => typeof(T).GetCustomAttribute<ConfigPathAttribute>()?.Path ?? typeof(T).Name;

    /// <summary>
    /// For example, "IO:DI" becomes ['IO'].['DI'] for SelectToken, so each key is matched as a
    /// property name.
    /// </summary>
    private static string JsonPathOf<T>()
        => string.Join(".", SectionOf<T>().Split(':').Select(k => $"['{k}']"));

    private sealed class Unsubscriber(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}
