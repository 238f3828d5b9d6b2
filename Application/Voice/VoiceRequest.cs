namespace MeldeTro.Application.Voice;

/// <summary>
/// Request to generate voice audio from text.
/// </summary>
public sealed record VoiceRequest
{
    /// <summary>The text to synthesize into speech. Must not be empty.</summary>
    public required string Text { get; init; }

    /// <summary>
    /// Language for speech synthesis (e.g. "es", "fr", "en", "zh").
    /// Providers map this to their native supported values.
    /// </summary>
    public string Language { get; init; } = "es";

    /// <summary>
    /// Speaker / voice identifier. The meaning depends on the provider:
    /// <list type="bullet">
    ///   <item><b>Index</b> — speaker_wav filename (without .wav) or pre-trained speaker label.</item>
    ///   <item><b>Windows</b> — name of an installed SAPI voice (e.g. "Spanish Female").</item>
    ///   <item><b>GPT-Sovits</b> — speaker / character name configured in the endpoint.</item>
    ///   <item><b>Coqui</b> — speaker name or cloned voice reference.</item>
    /// </list>
    /// When empty, the provider uses its default voice.
    /// </summary>
    public string Speaker { get; init; } = "";

    /// <summary>Playback speed multiplier. 1.0 = normal, &lt;1.0 = slower, &gt;1.0 = faster.</summary>
    public float Speed { get; init; } = 1.0f;

    /// <summary>
    /// Pitch multiplier (0 to 2).
    /// 1.0 = original, &lt;1.0 = lower, &gt;1.0 = higher.
    /// </summary>
    public float Pitch { get; init; } = 1.0f;

    /// <summary>
    /// Emotion / style tag forwarded to providers that support expressive output.
    /// Examples: "neutral", "happy", "sad", "angry", "excited", "whisper".
    /// Providers that do not support this are free to ignore it.
    /// </summary>
    public string Emotion { get; init; } = "";

    /// <summary>
    /// Optional path to a reference audio clip used for voice cloning
    /// (Index: speaker_wav; Coqui: speaker cloning input).
    /// Leave empty to use the provider's default voice.
    /// </summary>
    public string ReferenceAudioPath { get; init; } = "";

    /// <summary>
    /// Transcription of the reference audio clip.
    /// Some providers (e.g. Coqui VITS) use this to guide speaker cloning.
    /// </summary>
    public string ReferenceText { get; init; } = "";

    /// <summary>
    /// Override output wav path. When empty the provider decides its own temp file.
    /// </summary>
    public string OutputFile { get; init; } = "";
}
