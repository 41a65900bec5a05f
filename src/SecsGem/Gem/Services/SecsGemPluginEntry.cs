/*
 * Builds the whole SECS/GEM stack in InitializeAsync, connects it in StartAsync and takes it down
 * in StopAsync. One set of shared objects is given to every connection: runtime state, repository,
 * variable registry, process program store, spool service and event publisher. Each connection
 * gets its own session state, host dynamic state, handler, HSMS session and state machines.
 * Circular dependencies are broken with Lazy wrappers and with locals captured in lambdas before
 * they are assigned. With no enabled connection, nothing is built, and StartAsync and StopAsync
 * loop over an empty list.
 */
using Autofac;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Config;
using BRAVANIA.Core.Services;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// SECS/GEM 插件入口：从程序设置文件的 SecsGem 段读取 SECS/GEM 设置，为每个启用的连接建立会话状态、
/// Host 动态状态、HSMS 会话、消息处理器、通信与控制状态机和会话上下文，再建立会话管理器、发送器与
/// 事件报告发布器；启动时连接（被动监听 / 主动连接），停止时断开。
/// </summary>
public sealed class SecsGemPluginEntry : IPluginEntry
{
    /// <summary>
    /// One entry per enabled connection, in settings order; only InitializeAsync fills it.
    /// </summary>
    private readonly List<Connection> _connections = [];
    private ILogService? _log;

    public PluginMetadata Metadata { get; } = new() { Id = "SecsGem", Name = "SECS/GEM", Version = "1.0.0" };

    /// <summary>
    /// 会话管理器；初始化后且至少有一个启用的连接时才有。
    /// </summary>
    public ISecsGemSessionManager? SessionManager { get; private set; }

    /// <summary>
    /// 在主会话上发送事件、报警与终端消息；初始化后且至少有一个启用的连接时才有。
    /// </summary>
    public ISecsGemMessageSender? Sender { get; private set; }

    /// <summary>
    /// Registers nothing; every object is built by hand in InitializeAsync.
    /// </summary>
    public void ConfigureContainer(ContainerBuilder builder)
    {
    }

    public Task InitializeAsync(ILifetimeScope scope, CancellationToken ct)
    {
        _log = scope.Resolve<ILogService>();
        string settingsFile = scope.Resolve<JsonConfigService>().FilePath;
        var settings = new JsonSecsGemSettings(settingsFile, "SecsGem");
        // Disabled connections are dropped here and never built.
        List<SecsGemConnectionOptions> enabled = settings.LoadConnectionOptions().Where(connection => connection.Enabled).ToList();
        _log.Info($"[SecsGem] 设置: {settingsFile} (SecsGem)，启用连接 {enabled.Count} 个");
        if (enabled.Count == 0)
        {
            // SessionManager and Sender stay null in this case.
            return Task.CompletedTask;
        }

        var runtimeState = new SecsGemRuntimeState();
        var repository = new SecsGemModelRepository(settings, runtimeState);
        var registry = new SecsGemVariableRegistry(repository, settings);
        var errorReplyFactory = new SecsGemErrorReplyFactory();
        var processProgramStore = new LocalProcessProgramStore(settings);
        var spoolService = new SecsGemSpoolService();
        var prompt = new ConsoleUserPromptService();
        var contexts = new List<ISecsGemSessionContext>();
        // Stays null until after the loop; the publisher's Lazy reads it only when first used, so
        // that first use must come after InitializeAsync has finished.
        SecsGemMessageSender? sender = null;

        // Event reports go out on the primary (first) session, as the sender sends them.
        var primaryState = new SecsGemSessionState();
        // contexts is still empty here; the Lazy defers contexts[0] until the publisher first
        // needs the session.
        var publisher = new SecsGemEventReportPublisher(
            new Lazy<ISecsGemMessageSender>(() => sender!),
            primaryState,
            new Lazy<ISecsGemSession>(() => contexts[0].Session));
        foreach (SecsGemConnectionOptions connectionOptions in enabled)
        {
            // The session sends with Options.DeviceId, the device id the handlers accept.
            SecsGemConnectionOptions options = connectionOptions with { DeviceId = settings.LoadOptions().DeviceId };
            // The first connection reuses primaryState, so the publisher watches the same state as
            // the session it sends on.
            SecsGemSessionState sessionState = contexts.Count == 0 ? primaryState : new SecsGemSessionState();
            var hostDynamicState = new SecsGemHostDynamicState();
            var handler = new SecsGemMessageHandler(settings, registry, errorReplyFactory, runtimeState, sessionState, hostDynamicState, prompt, processProgramStore, spoolService, repository, publisher);
            // Still null when the session below is built; the session's lambda reads control only
            // when it is called, and control is assigned a few lines further down.
            SecsGemControlStateMachine? control = null;
            var session = new HsmsSession(options, sessionState, handler, (mode, reason) => control!.ResetTo(mode, reason));
            string connectionId = options.ConnectionId;
            session.DiagnosticReceived += diagnostic => Log(connectionId, diagnostic);
            // Wraps an instance that already exists, so the state machines share this exact
            // session.
            var lazySession = new Lazy<ISecsGemSession>(session);
            control = new SecsGemControlStateMachine(lazySession, sessionState);
            // The handler gets the control reset and the diagnostic callback only now, because
            // both were built after the handler.
            handler.AttachSessionCallbacks(control.ResetTo, session.RaiseDiagnostic);
            // Passes the LoadOptions method rather than its result, so the state machine reads the
            // current options each time.
            var communication = new SecsGemCommunicationStateMachine(lazySession, sessionState, settings.LoadOptions);
            var context = new SecsGemSessionContext(connectionId, options, session, sessionState, hostDynamicState);
            contexts.Add(context);
            _connections.Add(new Connection(context, communication, control));
        }

        SessionManager = new SecsGemSessionManager(contexts);
        // The sender is bound to the first connection's session and host dynamic state.
        sender = new SecsGemMessageSender(contexts[0].Session, repository, runtimeState, spoolService, settings, SessionManager, contexts[0].HostDynamicState);
        Sender = sender;
        return Task.CompletedTask;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        foreach (Connection connection in _connections)
        {
            SecsGemConnectionOptions options = connection.Context.Options;
            // The control mode is set before connecting, so it is already in place when the host
            // selects.
            connection.Control.ResetTo(options.InitialControlMode, "插件启动");
            // HsmsSession.ConnectAsync returns at once, so this loop does not wait for any link to
            // come up.
            await connection.Context.Session.ConnectAsync(ct).ConfigureAwait(false);
            if (options.AutoEnable)
            {
                // Without AutoEnable, this code leaves communication disabled.
                connection.Communication.Enable();
            }

            // LocalAddressHint is the configured Host:Port, not the endpoint that was actually
            // bound.
            _log?.Info($"[SecsGem] {options.ConnectionId}: {(options.IsActive ? "主动连接" : "被动监听")} {connection.Context.Session.LocalAddressHint}");
        }
    }

    public Task OnApplicationReadyAsync(CancellationToken ct) => Task.CompletedTask;

    public async Task StopAsync(CancellationToken ct)
    {
        foreach (Connection connection in _connections)
        {
            // The communication state machine is disposed before the session is disconnected.
            connection.Communication.Dispose();
            await connection.Context.Session.DisconnectAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Disposes only the communication state machines; the sessions are not disconnected here.
    /// </summary>
    public void Dispose()
    {
        foreach (Connection connection in _connections)
        {
            connection.Communication.Dispose();
        }
    }

    /// <summary>
    /// Message traffic goes to Debug, warnings to Warn, the rest to Info.
    /// </summary>
    private void Log(string connectionId, SecsGemDiagnosticEvent diagnostic)
    {
        // The detail is appended after " | " only when it is non-empty. For example, message "X"
        // with an empty detail gives "[SecsGem:A] X".
        string line = $"[SecsGem:{connectionId}] {diagnostic.Message}{(diagnostic.Detail.Length > 0 ? " | " + diagnostic.Detail : string.Empty)}";
        // Warnings are checked first, so a warning about inbound or outbound traffic still goes to
        // Warn.
        if (diagnostic.Level == SecsGemDiagnosticLevel.Warning)
        {
            _log?.Warn(line);
        }
        else if (diagnostic.Direction is SecsGemDiagnosticDirection.Inbound or SecsGemDiagnosticDirection.Outbound)
        {
            _log?.Debug(line);
        }
        else
        {
            _log?.Info(line);
        }
    }

    /// <summary>
    /// Holds what StartAsync and StopAsync need for one connection.
    /// </summary>
    private sealed record Connection(
        ISecsGemSessionContext Context,
        SecsGemCommunicationStateMachine Communication,
        SecsGemControlStateMachine Control);
}
