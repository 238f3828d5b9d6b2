using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using MeldeTro.Application.Voice;
using Microsoft.Extensions.Options;

namespace MeldeTro.Infrastructure.Voice;

/// <summary>
/// Edge TTS voices (e.g. "es-MX-DaliaNeural") through the local Edge TTS service at <see cref="EdgeTtsOptions.BaseUrl"/>:
/// GET /voices lists them, POST /synthesize {text, voice, rate, pitch} returns a WAV.
/// </summary>
public sealed class EdgeTtsProvider : IVoiceProvider
{
    /// <summary>
    /// Matches names such as "es-MX-DaliaNeural": a language, a region, then a name ending in
    /// "Neural", in any letter case.
    /// </summary>
    private static readonly Regex EdgeVoiceNamePattern = new(@"^[a-z]{2,3}-[A-Za-z0-9]{2,4}-\w+Neural$", RegexOptions.IgnoreCase);
    private readonly HttpClient _http;

    public EdgeTtsProvider(IOptions<EdgeTtsOptions> options)
    {
        // A null BaseUrl falls back to the same local address as the options default.
        _http = new HttpClient { BaseAddress = new Uri(options.Value.BaseUrl?.TrimEnd('/') ?? "http://localhost:5010") };
    }

    public VoiceProviderType ProviderType => VoiceProviderType.EdgeTts;

    public string DisplayName => "Edge TTS";

    public static bool IsEdgeTtsVoice(string? voiceName) => voiceName is not null && EdgeVoiceNamePattern.IsMatch(voiceName);

    public async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Any success status on /voices counts as available. Only HttpRequestException maps to
            // false, so cancellation still throws.
            using var response = await _http.GetAsync("/voices", cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    public async Task<VoiceResult> GenerateAsync(VoiceRequest request, CancellationToken cancellationToken = default)
    {
        using var response = await _http.PostAsJsonAsync(
            "/synthesize",
            new { text = request.Text, voice = request.Speaker, rate = request.Speed, pitch = request.Pitch },
            cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The service's body text is passed on, so its own error reason reaches the caller.
            return VoiceResult.Fail($"Edge TTS respondió {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync().ConfigureAwait(false)}", ProviderType);
        }

        // Without an OutputFile, a uniquely named temp WAV is used. This method does not delete
        // it.
        var outputPath = string.IsNullOrWhiteSpace(request.OutputFile)
            ? Path.Combine(Path.GetTempPath(), $"meldetro-edge-tts-{Guid.NewGuid():N}.wav")
            : request.OutputFile;
        File.WriteAllBytes(outputPath, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));

        var (durationSeconds, sampleRate) = WaveFileInfo.Read(outputPath);
        return VoiceResult.Ok(outputPath, durationSeconds, sampleRate, ProviderType);
    }

    public async Task<IReadOnlyList<VoiceOption>> GetAvailableVoicesAsync(CancellationToken cancellationToken = default)
    {
        // Web defaults match JSON property names case-insensitively. A JSON null yields an empty
        // list.
        return await _http.GetFromJsonAsync<List<VoiceOption>>("/voices", new JsonSerializerOptions(JsonSerializerDefaults.Web), cancellationToken).ConfigureAwait(false) ?? [];
    }
}
