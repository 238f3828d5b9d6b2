using System.ComponentModel;

namespace MeldeTro.Application.Voice;

/// <summary>
/// Describes a TTS voice available from a provider.
/// </summary>
public sealed record VoiceOption
{
    /// <summary>
    /// Required, unlike Language, Gender and Description, which may be left unset.
    /// </summary>
    public required string Id { get; init; }

    public required string DisplayName { get; init; }

    public string Language { get; init; }

    public string Gender { get; init; }

    public string Description { get; init; }
}
