/*
 * Contract for listing available plugin descriptors and asynchronously registering a plugin
 * module.
 */
namespace MeldeTro.Application.Plugins;

public interface IPluginRegistry
{
    IReadOnlyCollection<PluginDescriptor> GetAvailable();
    Task RegisterAsync(IPluginModule pluginModule, CancellationToken cancellationToken = default);
}
