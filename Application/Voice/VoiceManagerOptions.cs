namespace MeldeTro.Application.Voice;

/// <summary>
/// Configuration options for <see cref="VoiceManager"/>.
/// </summary>
public sealed class VoiceManagerOptions
{
    /// <summary>
    /// The default provider to use when no explicit provider is selected.
    /// </summary>
    public VoiceProviderType DefaultProvider { get; set; }
}
