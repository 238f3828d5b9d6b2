/*
 * Routes speech generation to one of several registered voice providers, chosen either by a
 * switchable active type or by an explicit type per call. Providers are held in a dictionary keyed
 * by their own ProviderType, and the active type is shared mutable state changed only by
 * SetProvider. A generation request goes to the chosen provider; on an unsuccessful result or an
 * unexpected exception it is retried once on the Windows provider through TryFallbackAsync.
 * Failures are reported as VoiceResult values rather than thrown, except for blank request text.
 */
using Microsoft.Extensions.Logging;

namespace MeldeTro.Application.Voice;

/// <summary>
/// Manages multiple <see cref="IVoiceProvider"/> instances and routes voice generation
/// to the active provider. Supports fallback to <see cref="VoiceProviderType.Windows"/>
/// if the active provider fails.
/// </summary>
public sealed class VoiceManager
{
    private readonly IReadOnlyDictionary<VoiceProviderType, IVoiceProvider> _providers;
    private readonly ILogger<VoiceManager> _logger;
    /// <summary>
    /// Starts as the configured default and is not checked against the registered providers, so an
    /// unregistered default makes GenerateAsync return a failure until SetProvider is called.
    /// </summary>
    private VoiceProviderType _activeProvider;

    public VoiceManager(
        IEnumerable<IVoiceProvider> providers,
        VoiceManagerOptions options,
        ILogger<VoiceManager> logger)
    {
        _logger = logger;
        _activeProvider = options.DefaultProvider;

        // ToDictionary throws ArgumentException if two providers report the same ProviderType, so
        // each type can be registered only once.
        _providers = providers.ToDictionary(p => p.ProviderType);

        // With no providers the manager still constructs, but every lookup misses: generation
        // returns a failure, availability is false and the voice list is empty.
        if (_providers.Count == 0)
        {
            _logger.LogWarning("No se registró ningún proveedor de voz.");
            return;
        }

        _logger.LogInformation(
            "VoiceManager inicializado con {Count} proveedor(es): {Providers}. Activo: {Active}",
            _providers.Count,
            string.Join(", ", _providers.Keys),
            _activeProvider);
    }

    /// <summary>Gets the currently active voice provider.</summary>
    public VoiceProviderType ActiveProvider => _activeProvider;

    /// <summary>Gets all registered provider types.</summary>
    public IReadOnlyCollection<VoiceProviderType> AvailableProviders => _providers.Keys.ToList();

    /// <summary>
    /// Switches the active voice provider.
    /// </summary>
    /// <param name="providerType">The provider to activate.</param>
    /// <exception cref="InvalidOperationException">The provider is not registered.</exception>
    public void SetProvider(VoiceProviderType providerType)
    {
        // Rejecting unknown types here keeps _activeProvider pointing at a registered provider
        // after any successful switch.
        if (!_providers.ContainsKey(providerType))
        {
            var available = string.Join(", ", _providers.Keys);
            throw new InvalidOperationException(
                $"El proveedor '{providerType}' no está registrado. Disponibles: {available}");
        }

        _activeProvider = providerType;
        _logger.LogInformation("Proveedor de voz cambiado a: {Provider}", providerType);
    }

    /// <summary>
    /// Generates voice from the specified request using the active provider, or <paramref name="providerType"/> when given.
    /// Falls back to <see cref="VoiceProviderType.Windows"/> if the active provider fails.
    /// </summary>
    public async Task<VoiceResult> GenerateAsync(VoiceRequest request, CancellationToken cancellationToken = default, VoiceProviderType? providerType = null)
    {
        // This throws instead of returning a failure result, and it runs before any provider
        // lookup.
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Text);
        // An explicit type applies to this call only and leaves _activeProvider unchanged.
        var activeProvider = providerType ?? _activeProvider;

        if (!_providers.TryGetValue(activeProvider, out var provider))
            return VoiceResult.Fail($"El proveedor '{activeProvider}' no está registrado.", activeProvider);

        // Long text is cut for the log, so a 100-character text logs its first 80 characters
        // followed by an ellipsis.
        _logger.LogDebug(
            "Generando voz con {Provider}: \"{Text}\" (lang={Lang}, speaker={Speaker}, speed={Speed})",
            activeProvider,
            request.Text.Length > 80 ? request.Text[..80] + "…" : request.Text,
            request.Language,
            request.Speaker,
            request.Speed);

        try
        {
            var result = await provider.GenerateAsync(request, cancellationToken).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation(
                    "Voz generada correctamente con {Provider}: {WavPath} ({Duration:F2}s, {SampleRate}Hz)",
                    activeProvider, result.WavPath, result.DurationSeconds, result.SampleRate);
                return result;
            }

            // A result with Success false is not returned directly; it goes through the same
            // fallback path as a thrown exception.
            _logger.LogWarning(
                "El proveedor {Provider} falló: {Error}. Intentando fallback...",
                activeProvider, result.ErrorMessage);

            return await TryFallbackAsync(request, activeProvider, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the call without fallback. This catch must come before the general
            // one, because OperationCanceledException derives from Exception.
            _logger.LogWarning("Generación de voz cancelada ({Provider}).", activeProvider);
            return VoiceResult.Fail("Operación cancelada.", activeProvider);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inesperado al generar voz con {Provider}.", activeProvider);
            return await TryFallbackAsync(request, activeProvider, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Gives one retry on the Windows provider. If Windows was the provider that failed, or Windows
    /// is not registered, it returns a failure tagged with the original provider.
    /// </summary>
    private async Task<VoiceResult> TryFallbackAsync(VoiceRequest request, VoiceProviderType activeProvider, CancellationToken cancellationToken)
    {
        if (activeProvider == VoiceProviderType.Windows)
            return VoiceResult.Fail($"El proveedor '{activeProvider}' falló y no hay fallback disponible.", activeProvider);

        if (!_providers.TryGetValue(VoiceProviderType.Windows, out var fallbackProvider))
            return VoiceResult.Fail(
                $"El proveedor '{activeProvider}' falló y el fallback '{VoiceProviderType.Windows}' no está registrado.",
                activeProvider);

        _logger.LogInformation("Usando fallback: {Fallback}", VoiceProviderType.Windows);

        try
        {
            // The fallback result is returned as is, so a failed Windows result reaches the caller
            // without any further retry.
            var result = await fallbackProvider.GenerateAsync(request, cancellationToken).ConfigureAwait(false);
            if (result.Success)
                _logger.LogInformation("Fallback {Provider} generó audio correctamente.", VoiceProviderType.Windows);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "El fallback {Provider} también falló.", VoiceProviderType.Windows);
            return VoiceResult.Fail($"Todos los proveedores fallaron. Último error: {ex.Message}", VoiceProviderType.Windows);
        }
    }

    /// <summary>
    /// Generates voice with a specific provider, bypassing the active provider.
    /// Falls back to Windows if the specified provider fails.
    /// </summary>
    public async Task<VoiceResult> GenerateWithAsync(
        VoiceProviderType providerType,
        VoiceRequest request,
        CancellationToken cancellationToken = default)
    {
        // An unregistered type fails here without fallback, the same result GenerateAsync would
        // give. Otherwise the call is GenerateAsync with providerType passed explicitly.
        if (!_providers.TryGetValue(providerType, out _))
            return VoiceResult.Fail($"El proveedor '{providerType}' no está registrado.", providerType);

        return await GenerateAsync(request, cancellationToken, providerType).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks whether the specified provider (or the active one) is available.
    /// </summary>
    public async Task<bool> IsProviderAvailableAsync(
        VoiceProviderType? providerType = null,
        CancellationToken cancellationToken = default)
    {
        var type = providerType ?? _activeProvider;
        // An unknown type yields false without asking any provider.
        if (!_providers.TryGetValue(type, out var provider))
            return false;

        return await provider.IsAvailableAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets available voices from the specified provider (or the active one).
    /// </summary>
    public async Task<IReadOnlyList<VoiceOption>> GetVoicesAsync(
        VoiceProviderType? providerType = null,
        CancellationToken cancellationToken = default)
    {
        var type = providerType ?? _activeProvider;
        // An unknown type yields an empty list rather than an exception.
        if (!_providers.TryGetValue(type, out var provider))
            return [];

        return await provider.GetAvailableVoicesAsync(cancellationToken).ConfigureAwait(false);
    }
}
