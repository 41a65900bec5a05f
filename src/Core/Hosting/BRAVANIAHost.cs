/*
 * Drives the plugin host lifecycle. StartAsync reads HostOptions, replaces the startup logger, and
 * finds plugin entry types by reflection. It builds the catalog from the enablement map, registers
 * core services in an Autofac container and lets each enabled plugin add registrations. It then
 * builds the container and calls InitializeAsync on all enabled plugins, then StartAsync on all of
 * them, in catalog order. NotifyApplicationReadyAsync is a separate later call. StopAsync stops
 * and disposes the plugins in reverse order, then disposes the container. The shared _running list
 * connects these steps, while State and Phase record progress.
 */
using System.Reflection;
using Autofac;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Config;
using BRAVANIA.Core.Config.Options;
using BRAVANIA.Core.Services;
using BRAVANIA.Plugin.SDK;

namespace BRAVANIA.Core.Hosting;

/// <summary>
/// 宿主：读取设置文件，发现插件入口，按 Plugins:EnabledById 构建插件目录，
/// 组装容器并依次驱动启用插件的生命周期；停机时逆序停止并释放。
/// </summary>
public sealed class BRAVANIAHost : ISDMHost
{
    private readonly string _settingsPath;
    private readonly Assembly[] _assemblies;
    /// <summary>
    /// Enabled plugins in start order: filled by StartAsync, walked forward by
    /// NotifyApplicationReadyAsync, walked backward and cleared by StopAsync.
    /// </summary>
    private readonly List<IPluginEntry> _running = [];
    private IContainer? _container;
    /// <summary>
    /// Default-level console logger used until StartAsync replaces it, so a failure while reading
    /// the settings file is still logged by the catch block.
    /// </summary>
    private ILogService _log = new ConsoleLogService();

    /// <param name="settingsPath">设置文件路径。</param>
    /// <param name="assemblies">查找插件入口的程序集；为空时取当前已加载的全部程序集。</param>
    public BRAVANIAHost(string settingsPath, params Assembly[] assemblies)
    {
        // Resolved against the current directory at construction, so a later directory change does
        // not move the settings file.
        _settingsPath = Path.GetFullPath(settingsPath);
        _assemblies = assemblies;
    }

    public BRAVANIAHostState State { get; private set; } = BRAVANIAHostState.NotStarted;

    /// <summary>当前生命周期阶段；启动前为 null。</summary>
    public HostLifecyclePhase? Phase { get; private set; }

    /// <summary>
    /// Throws if called before StartAsync has built the container.
    /// </summary>
    public ILifetimeScope Container => _container ?? throw new InvalidOperationException("宿主尚未启动。");

    /// <summary>插件目录（含未启用的条目）。</summary>
    public IPluginCatalog Catalog { get; private set; } = new PluginCatalog([]);

    public async Task StartAsync(CancellationToken ct = default)
    {
        // State moves to Faulted on any exception below, and to Running only after every plugin
        // has started.
        State = BRAVANIAHostState.Starting;
        try
        {
            // A missing settings file gives an empty JSON root, so HostOptions and every other
            // section bind to their defaults.
            var config = new JsonConfigService(_settingsPath);
            var hostOptions = config.Bind<HostOptions>();
            _log = new ConsoleLogService(hostOptions.LogLevel);
            _log.Info($"[Host] 设置文件: {_settingsPath}");
            // StorageRoot is joined to the settings file's directory; Path.Combine returns an
            // absolute StorageRoot unchanged.
            var storage = new StoragePathService(Path.Combine(config.BaseDirectory, hostOptions.StorageRoot));

            // Catalog building can write newly found plugin ids back into the settings file before
            // any container exists.
            Catalog = BuildCatalog(config, DiscoverEntries());
            var builder = new ContainerBuilder();
            // Core services are registered before any plugin's ConfigureContainer. Autofac
            // resolves the last registration by default, so a plugin registering the same service
            // type takes precedence.
            builder.RegisterInstance(_log).As<ILogService>();
            // AsSelf also exposes the concrete type, with its FilePath and BaseDirectory.
            builder.RegisterInstance(config).As<IConfigService>().AsSelf();
            builder.RegisterInstance(storage).As<IStoragePathService>();
            builder.RegisterInstance(new JsonStore()).As<IJsonStore>();
            builder.RegisterInstance(new FileStorageService()).As<IFileStorageService>();
            builder.RegisterInstance(new BRAVANIA.Flow.Services.FlowStoragePathService(storage)).As<BRAVANIA.Flow.Abstractions.IFlowStoragePathService>();
            builder.RegisterInstance(Catalog).As<IPluginCatalog>();
            foreach (var item in Catalog.Items)
            {
                // Every catalog item is logged, disabled ones included, but only enabled plugins
                // are configured and tracked.
                _log.Info($"[Host] 插件 {item.Metadata.Id}: {(item.IsEffectiveEnabled ? "启用" : "未启用")}");
                if (item.IsEffectiveEnabled)
                {
                    item.Plugin.ConfigureContainer(builder);
                    _running.Add(item.Plugin);
                }
            }

            // Plugins receive the container only after all enabled plugins have contributed their
            // registrations.
            _container = builder.Build();
            SetPhase(HostLifecyclePhase.ContainerBuilt);
            // All plugins finish InitializeAsync before any StartAsync runs. An exception ends the
            // loop and goes to the catch block.
            foreach (var plugin in _running)
            {
                await plugin.InitializeAsync(_container, ct);
            }

            SetPhase(HostLifecyclePhase.PluginsInitialized);
            foreach (var plugin in _running)
            {
                await plugin.StartAsync(ct);
            }

            SetPhase(HostLifecyclePhase.PluginsStarted);
            State = BRAVANIAHostState.Running;
        }
        catch (Exception ex)
        {
            // The failure is logged and rethrown, so the await in the caller sees it.
            State = BRAVANIAHostState.Faulted;
            _log.Error("[Host] 启动失败", ex);
            throw;
        }
    }

    /// <summary>
    /// Meant to follow a successful StartAsync; it checks and changes no State, only Phase.
    /// </summary>
    public async Task NotifyApplicationReadyAsync(CancellationToken ct = default)
    {
        foreach (var plugin in _running)
        {
            await plugin.OnApplicationReadyAsync(ct);
        }

        SetPhase(HostLifecyclePhase.ApplicationReady);
    }

    public async Task StopAsync(CancellationToken ct = default)
    {
        State = BRAVANIAHostState.Stopping;
        SetPhase(HostLifecyclePhase.Stopping);
        // Reverse order stops the last started plugin first: with start order A, B, C, plugins
        // stop as C, B, A.
        for (int i = _running.Count - 1; i >= 0; i--)
        {
            _log.Info($"[Host] 停止插件 {_running[i].Metadata.Id}");
            await _running[i].StopAsync(ct);
            // Each plugin is disposed right after its own StopAsync, before the next one stops.
            _running[i].Dispose();
        }

        _running.Clear();
        // _container is still null if StopAsync runs before StartAsync has built it.
        _container?.Dispose();
        SetPhase(HostLifecyclePhase.Stopped);
        State = BRAVANIAHostState.Stopped;
    }

    public void Dispose()
    {
        // Only a Running or Starting host is stopped, synchronously. After Program's explicit
        // StopAsync, State is Stopped, so disposal does not stop the plugins a second time.
        if (State is BRAVANIAHostState.Running or BRAVANIAHostState.Starting)
        {
            StopAsync().GetAwaiter().GetResult();
        }
    }

    private void SetPhase(HostLifecyclePhase phase)
    {
        Phase = phase;
        // Every phase change is also logged at Info level.
        _log.Info($"[Host] 阶段: {phase}");
    }

    private IEnumerable<IPluginEntry> DiscoverEntries()
    {
        // With no assemblies passed, only the assemblies already loaded into the AppDomain at this
        // moment are searched.
        var assemblies = _assemblies.Length > 0 ? _assemblies : AppDomain.CurrentDomain.GetAssemblies();
        // Only concrete classes with a public parameterless constructor qualify. Ordinal sorting
        // by full name fixes catalog and start order regardless of load order. The query is lazy,
        // so instances are created while BuildCatalog enumerates it.
        return assemblies
            .SelectMany(a => a.GetTypes())
            .Where(t => typeof(IPluginEntry).IsAssignableFrom(t) && t is { IsClass: true, IsAbstract: false }
                && t.GetConstructor(Type.EmptyTypes) is not null)
            .OrderBy(t => t.FullName, StringComparer.Ordinal)
            .Select(t => (IPluginEntry)Activator.CreateInstance(t)!);
    }

    private static PluginCatalog BuildCatalog(IConfigService config, IEnumerable<IPluginEntry> entries)
    {
        // Binds the current enablement map; new entries are added to this object and written back
        // below.
        var enablement = config.Bind<PluginEnablementOptions>();
        var items = new List<PluginCatalogItem>();
        bool added = false;
        foreach (var entry in entries)
        {
            // An entry missing from the map is enabled and added to it.
            if (!enablement.EnabledById.TryGetValue(entry.Metadata.Id, out bool enabled))
            {
                enablement.EnabledById[entry.Metadata.Id] = enabled = true;
                added = true;
            }

            // Requested and effective flags get the same value, and a reason is given only for a
            // disabled entry. For example, with the map {A:false} and entries A and B, A is
            // disabled and B is enabled and added as true.
            items.Add(new PluginCatalogItem(entry, enabled, enabled, enabled ? null : "Plugins:EnabledById"));
        }

        // The settings file is rewritten only when at least one new id was added.
        if (added)
        {
            config.Update(enablement);
        }

        return new PluginCatalog(items);
    }
}
