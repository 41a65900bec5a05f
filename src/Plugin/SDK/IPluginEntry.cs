/*
 * Declares the hooks a plugin exposes: metadata, Autofac service registration, initialization with
 * a lifetime scope, cancellable start, ready and stop steps, and disposal.
 */
using Autofac;

namespace BRAVANIA.Plugin.SDK;

public interface IPluginEntry : IDisposable
{
    PluginMetadata Metadata { get; }

    void ConfigureContainer(ContainerBuilder builder);

    Task InitializeAsync(
        ILifetimeScope scope,
        CancellationToken ct);

    Task StartAsync(CancellationToken ct);

    Task OnApplicationReadyAsync(CancellationToken ct);

    Task StopAsync(CancellationToken ct);
}
