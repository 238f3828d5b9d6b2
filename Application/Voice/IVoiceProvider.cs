/*
 * Contract for one voice backend: it names itself, reports whether it is available, lists its
 * voices and generates a result for each request.
 */
namespace MeldeTro.Application.Voice;

public interface IVoiceProvider
{
    VoiceProviderType ProviderType { get; }
    string DisplayName { get; }
    Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default);
    Task<VoiceResult> GenerateAsync(VoiceRequest request, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<VoiceOption>> GetAvailableVoicesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Kinds of backend that a provider reports through ProviderType.
/// </summary>
public enum VoiceProviderType
{
    Windows,
    EdgeTts
}
