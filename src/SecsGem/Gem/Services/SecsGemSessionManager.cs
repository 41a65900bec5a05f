/*
 * Keeps a fixed list of session contexts and finds them by position, by connection ID, or by a
 * single enabled connection for a purpose.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
namespace BRAVANIA.SecsGem.Gem.Services;
/// <summary>
/// GEM 会话集合管理器。
/// </summary>
public sealed class SecsGemSessionManager : ISecsGemSessionManager
{
    private readonly IReadOnlyList<ISecsGemSessionContext> _sessions;
    public SecsGemSessionManager(IEnumerable<ISecsGemSessionContext> sessions)
    {
        // The sequence is copied once, so later changes to the source don't affect lookups; the
        // copied order decides which context GetPrimarySession returns at index 0, and that call
        // throws on an empty list.
        _sessions = [.. sessions];
    }
    /// <summary>
    /// 返回全部会话。
    /// </summary>
    public IReadOnlyList<ISecsGemSessionContext> GetSessions() => _sessions;
    /// <summary>
    /// 返回主会话。
    /// </summary>
    public ISecsGemSessionContext GetPrimarySession() => _sessions[0];
    /// <summary>
    /// 按 Connection ID 获取会话。
    /// </summary>
    public bool TryGetSession(string connectionId, out ISecsGemSessionContext context)
    {
        // Comparison ignores case, and the first match wins when two IDs differ only in case; a
        // null ID matches a context whose ID is also null.
        context = _sessions.FirstOrDefault(session => string.Equals(session.ConnectionId, connectionId, StringComparison.OrdinalIgnoreCase));
        return context is not null;
    }
    /// <summary>
    /// 按用途获取唯一启用的会话。
    /// </summary>
    public bool TryGetSingleSessionByPurpose(SecsGemConnectionPurpose purpose, out ISecsGemSessionContext context, out string errorMessage)
    {
        // Disabled connections are ignored, so one enabled entry plus two disabled ones for the
        // same purpose still succeeds.
        var matches = _sessions.Where(session => session.Options.Enabled && session.Options.Purpose == purpose).ToList();
        if (matches.Count == 1)
        {
            context = matches[0];
            errorMessage = string.Empty;
            return true;
        }
        context = null;
        // No match and several matches get different messages; context is null in both failure
        // cases.
        errorMessage = matches.Count == 0
            ? $"未配置启用的 {purpose} 连接。"
            : $"存在多个启用的 {purpose} 连接，请只保留一个。";
        return false;
    }
}
