namespace MeldeTro.Infrastructure.Voice;

/// <summary>Settings of the local Edge TTS service.</summary>
public sealed class EdgeTtsOptions
{
    /// <summary>
    /// Used when configuration gives no "EdgeTts:BaseUrl".
    /// </summary>
    public string? BaseUrl { get; set; } = "http://localhost:5010";
}
