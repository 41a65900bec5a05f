using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
namespace BRAVANIA.SecsGem.Gem.Services;
/// <summary>
/// GEM 会话上下文。
/// </summary>
public sealed class SecsGemSessionContext : ISecsGemSessionContext
{
    /// <summary>
    /// Holds the five parts of one host connection together. The constructor stores them exactly as
    /// given and checks none for null, so callers must pass complete values.
    /// </summary>
    public SecsGemSessionContext(string connectionId, SecsGemConnectionOptions options, ISecsGemSession session, SecsGemSessionState sessionState, SecsGemHostDynamicState hostDynamicState)
    {
        ConnectionId = connectionId;
        Options = options;
        Session = session;
        SessionState = sessionState;
        HostDynamicState = hostDynamicState;
    }
    /// <summary>
    /// 连接标识。
    /// </summary>
    public string ConnectionId { get; }
    /// <summary>
    /// 连接配置。
    /// </summary>
    public SecsGemConnectionOptions Options { get; }
    /// <summary>
    /// SECS 会话。
    /// </summary>
    public ISecsGemSession Session { get; }
    /// <summary>
    /// GEM 会话状态。
    /// </summary>
    public SecsGemSessionState SessionState { get; }
    /// <summary>
    /// Host 动态状态。
    /// </summary>
    public SecsGemHostDynamicState HostDynamicState { get; }
}
