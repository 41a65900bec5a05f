/*
 * Tags a command class with a lock key; subclasses inherit it, and only one may be applied per
 * class.
 */
namespace BRAVANIA.Core.Commands;

/// <summary>
/// 命令级互斥锁标记。挂在命令类上。
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public sealed class MutexAttribute : Attribute
{
    public MutexAttribute(string key)
    {
        // A null key throws at once; an empty key is accepted.
        Key = key ?? throw new ArgumentNullException(nameof(key));
    }

    /// <summary>作用域 key，同一 key 共享一把锁。</summary>
    public string Key { get; }

    /// <summary>锁被占用时是否排队等待。默认 false。</summary>
    public bool WaitIfBusy { get; set; }
}
