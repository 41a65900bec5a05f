namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 页面级未保存改动跟踪。页面调 <see cref="Register"/> 把脏检查委托交给壳层，
/// 释放返回的 token 即注销。
/// </summary>
public interface IUnsavedChangesTracker
{
    /// <summary>注册一个脏检查源；返回的 token 释放即注销。</summary>
    IDisposable Register(Func<bool> hasUnsavedChanges, Func<string> describe);

    /// <summary>任一已注册源报告脏。</summary>
    bool HasUnsavedChanges { get; }

    /// <summary>返回当前所有脏源的描述。</summary>
    IReadOnlyList<string> GetUnsavedDescriptions();
}
