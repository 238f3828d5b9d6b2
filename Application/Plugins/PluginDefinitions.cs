/*
 * Defines a plugin module as a descriptor plus an initialize call, which receives services,
 * application version and plugin root path through IPluginContext, and a shutdown call.
 */
namespace MeldeTro.Application.Plugins;

public interface IPluginContext
{
    IServiceProvider Services { get; }

    string ApplicationVersion { get; }

    string PluginsRootPath { get; }
}

public interface IPluginModule
{
    PluginDescriptor Descriptor { get; }

    Task InitializeAsync(
        IPluginContext context,
        CancellationToken cancellationToken = default);

    Task ShutdownAsync(
        CancellationToken cancellationToken = default);
}
