/*
 * Declares lookup of session contexts: all of them, the primary one, or one chosen by connection
 * ID or by purpose.
 */
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemSessionManager
{
    IReadOnlyList<ISecsGemSessionContext> GetSessions();

    ISecsGemSessionContext GetPrimarySession();

    bool TryGetSession(string connectionId, out ISecsGemSessionContext context);

    /// <summary>
    /// Find a single active session by purpose.
    /// </summary>
    bool TryGetSingleSessionByPurpose(SecsGemConnectionPurpose purpose, out ISecsGemSessionContext? context, out string? errorMessage);
}

/// <summary>
/// Groups one connection's ID, options, live session, session state and host dynamic state so
/// callers can read them together.
/// </summary>
public interface ISecsGemSessionContext
{
    string ConnectionId { get; }
    SecsGemConnectionOptions Options { get; }
    ISecsGemSession Session { get; }
    SecsGemSessionState SessionState { get; }
    SecsGemHostDynamicState HostDynamicState { get; }
}
