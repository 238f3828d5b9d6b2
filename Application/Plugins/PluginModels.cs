/*
 * Immutable record describing a plugin's identity, version, publisher and description.
 */
namespace MeldeTro.Application.Plugins;

public sealed record PluginDescriptor(string PluginId, string DisplayName, string Version, string Publisher, string Description);
