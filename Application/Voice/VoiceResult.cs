namespace MeldeTro.Application.Voice;

/// <summary>
/// Result of a voice generation operation.
/// </summary>
public sealed record VoiceResult
{
    /// <summary>Whether a wav file was generated successfully.</summary>
    public bool Success { get; init; }

    /// <summary>Absolute path to the generated wav file. Null on failure.</summary>
    public string? WavPath { get; init; }

    /// <summary>Duration in seconds. Calculated from the wav header, or from synthesis metadata.</summary>
    public double DurationSeconds { get; init; }

    /// <summary>Sample rate of the generated wav file in Hz.</summary>
    public int SampleRate { get; init; }

    /// <summary>Human-readable error description. Null on success.</summary>
    public string? ErrorMessage { get; init; }

    /// <summary>Identifies which provider produced this result.</summary>
    public VoiceProviderType Provider { get; init; }

    /// <summary>
    /// Builds a successful result with ErrorMessage left null. Duration and sample rate are taken
    /// as given; the wav file is not read here.
    /// </summary>
    public static VoiceResult Ok(
        string wavPath,
        double durationSeconds,
        int sampleRate,
        VoiceProviderType provider) => new()
        {
            Success = true,
            WavPath = wavPath,
            DurationSeconds = durationSeconds,
            SampleRate = sampleRate,
            Provider = provider,
        };

    /// <summary>
    /// Builds a failed result: WavPath stays null while DurationSeconds and SampleRate stay zero,
    /// so check Success before reading them.
    /// </summary>
    public static VoiceResult Fail(string errorMessage, VoiceProviderType provider) => new()
    {
        Success = false,
        ErrorMessage = errorMessage,
        Provider = provider,
    };
}
