/*
 * Checks BRAVANIAHost's plugin lifecycle. Three recording entries write every call into one shared
 * list, so the full sequence across plugins can be compared. The settings file enables Alpha,
 * disables Beta and does not mention Gamma. The host must run only the enabled entries through
 * configure, initialize, start and ready in catalog order, then stop and dispose them in reverse.
 * A settings file that is not valid JSON must leave the host Faulted.
 */
using Autofac;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Config.Options;
using BRAVANIA.Core.Hosting;
using BRAVANIA.Core.Services;
using BRAVANIA.Plugin.SDK;

namespace BRAVANIA.Tests.Hosting;

public abstract class RecordingEntry(string id) : IPluginEntry
{
    /// <summary>
    /// The list is static and shared by all entries, so calls from different plugins interleave in
    /// one list. The lifecycle test clears it before starting the host.
    /// </summary>
    public static readonly List<string> Calls = [];

    public PluginMetadata Metadata { get; } = new() { Id = id };

    public void ConfigureContainer(ContainerBuilder builder) => Calls.Add($"{id}.Configure");

    public Task InitializeAsync(ILifetimeScope scope, CancellationToken ct)
    {
        // Records whether the scope handed to InitializeAsync can already resolve the log service.
        Calls.Add($"{id}.Initialize:{scope.Resolve<ILogService>() is not null}");
        return Task.CompletedTask;
    }

    public Task StartAsync(CancellationToken ct) => Record("Start");

    public Task OnApplicationReadyAsync(CancellationToken ct) => Record("Ready");

    public Task StopAsync(CancellationToken ct) => Record("Stop");

    public void Dispose() => Calls.Add($"{id}.Dispose");

    private Task Record(string call)
    {
        Calls.Add($"{id}.{call}");
        return Task.CompletedTask;
    }
}

/// <summary>
/// The entries differ only by id. The host finds them by scanning this assembly.
/// </summary>
public sealed class AlphaEntry() : RecordingEntry("Alpha");

public sealed class BetaEntry() : RecordingEntry("Beta");

public sealed class GammaEntry() : RecordingEntry("Gamma");

public class HostTests
{
    [Fact]
    public async Task EnabledEntriesRunThroughEveryPhaseAndStopInReverse()
    {
        using var dir = new TempDir();
        string settings = Path.Combine(dir.Path, "bravania.json");
        File.WriteAllText(settings, """{ "Plugins": { "EnabledById": { "Alpha": true, "Beta": false } } }""");
        RecordingEntry.Calls.Clear();
        var host = new BRAVANIAHost(settings, typeof(AlphaEntry).Assembly);

        await host.StartAsync();
        Assert.Equal((BRAVANIAHostState.Running, HostLifecyclePhase.PluginsStarted), (host.State, host.Phase));
        await host.NotifyApplicationReadyAsync();
        Assert.Equal(HostLifecyclePhase.ApplicationReady, host.Phase);
        // Beta stays in the catalog but is not effectively enabled, so none of its calls appear in
        // the list.
        Assert.Equal(["Alpha", "Beta", "Gamma"], host.Catalog.Items.Select(i => i.Metadata.Id));
        Assert.False(host.Catalog.Items[1].IsEffectiveEnabled);
        await host.StopAsync();

        Assert.Equal((BRAVANIAHostState.Stopped, HostLifecyclePhase.Stopped), (host.State, host.Phase));
        // Each phase runs for every enabled entry before the next phase begins. On stop, each
        // entry is stopped and then disposed before the host moves to the previous entry.
        Assert.Equal(
        [
            "Alpha.Configure", "Gamma.Configure", "Alpha.Initialize:True", "Gamma.Initialize:True",
            "Alpha.Start", "Gamma.Start", "Alpha.Ready", "Gamma.Ready",
            "Gamma.Stop", "Gamma.Dispose", "Alpha.Stop", "Alpha.Dispose",
        ], RecordingEntry.Calls);
        // The entry missing from the map was added to the settings file, enabled.
        Assert.True(new JsonConfigService(settings).Bind<PluginEnablementOptions>().EnabledById["Gamma"]);
    }

    [Fact]
    public async Task BrokenSettingsFaultTheHost()
    {
        using var dir = new TempDir();
        string settings = Path.Combine(dir.Path, "bravania.json");
        File.WriteAllText(settings, "{ not json");
        var host = new BRAVANIAHost(settings, typeof(AlphaEntry).Assembly);

        // The failure surfaces from StartAsync, and the host state records it as Faulted.
        await Assert.ThrowsAnyAsync<Exception>(() => host.StartAsync());
        Assert.Equal(BRAVANIAHostState.Faulted, host.State);
    }
}
