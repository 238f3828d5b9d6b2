using MeldeTro.Application.Voice;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace MeldeTro.Infrastructure.Voice;

/// <summary>
/// Registers <see cref="VoiceManager"/> and one <see cref="IVoiceProvider"/> per <see cref="VoiceProviderType"/>.
/// Settings come from voice-config.json: "VoiceManager:DefaultProvider" (Windows | EdgeTts) and "EdgeTts:BaseUrl".
/// </summary>
public static class VoiceServiceCollectionExtensions
{
    public static IServiceCollection AddVoiceProviders(this IServiceCollection services, IConfiguration configuration)
    {
        // The parse result is not checked, so a missing or unknown value leaves defaultProvider at
        // default(VoiceProviderType).
        Enum.TryParse(configuration["VoiceManager:DefaultProvider"], ignoreCase: true, out VoiceProviderType defaultProvider);
        // Reading the fallback from a new EdgeTtsOptions keeps the default URL in one place.
        var edgeTtsOptions = new EdgeTtsOptions { BaseUrl = configuration["EdgeTts:BaseUrl"] ?? new EdgeTtsOptions().BaseUrl };

        services.AddSingleton(new VoiceManagerOptions { DefaultProvider = defaultProvider });
        services.AddSingleton(Options.Create(edgeTtsOptions));
        // Both providers are registered under IVoiceProvider, so resolving
        // IEnumerable<IVoiceProvider> yields both.
        services.AddSingleton<IVoiceProvider, WindowsVoiceProvider>();
        services.AddSingleton<IVoiceProvider, EdgeTtsProvider>();
        services.AddSingleton<VoiceManager>();
        return services;
    }
}
