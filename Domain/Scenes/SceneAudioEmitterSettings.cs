/*
 * Holds the settings for a scene node's audio emitter. The constructor and Update normalize every
 * input the same way, so an instance never holds a volume outside 0..1, a negative minimum
 * distance or a maximum distance that is not above the minimum.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneAudioEmitterSettings
{
    public SceneAudioEmitterSettings(
        bool enabled,
        string? audioAssetId,
        string? audioAssetName,
        float volume,
        bool loop,
        float minDistance,
        float maxDistance,
        string rolloffMode,
        string targetMode,
        bool autoPlay,
        bool debugDrawRange)
    {
        Enabled = enabled;
        AudioAssetId = NormalizeOptionalToken(audioAssetId);
        AudioAssetName = NormalizeOptionalToken(audioAssetName);
        Volume = Math.Clamp(volume, 0f, 1f);
        Loop = loop;
        MinDistance = Math.Max(minDistance, 0f);
        // Reads the already clamped MinDistance, so this line must come after the previous one.
        // For example, min -2 and max 0 give MinDistance 0 and MaxDistance 0.1, which keeps the
        // range at least 0.1 wide.
        MaxDistance = Math.Max(maxDistance, MinDistance + 0.1f);
        // Null or blank modes fall back to Linear and Camera. Any other text is only trimmed and
        // is not checked against a known set of modes.
        RolloffMode = NormalizeToken(rolloffMode, "Linear");
        TargetMode = NormalizeToken(targetMode, "Camera");
        AutoPlay = autoPlay;
        DebugDrawRange = debugDrawRange;
    }

    public bool Enabled { get; private set; }

    public string? AudioAssetId { get; private set; }

    public string? AudioAssetName { get; private set; }

    public float Volume { get; private set; }

    public bool Loop { get; private set; }

    public float MinDistance { get; private set; }

    public float MaxDistance { get; private set; }

    public string RolloffMode { get; private set; }

    public string TargetMode { get; private set; }

    public bool AutoPlay { get; private set; }

    public bool DebugDrawRange { get; private set; }

    public static SceneAudioEmitterSettings CreateDefault()
    {
        return new SceneAudioEmitterSettings(
            enabled: true,
            audioAssetId: null,
            audioAssetName: null,
            volume: 0.8f,
            loop: true,
            minDistance: 1.5f,
            maxDistance: 1000f,
            rolloffMode: "Linear",
            targetMode: "Camera",
            autoPlay: true,
            debugDrawRange: true);
    }

    /// <summary>
    /// Applies the same normalization as the constructor, step for step, so a change to the rules
    /// in one place must be repeated in the other.
    /// </summary>
    public void Update(
        bool enabled,
        string? audioAssetId,
        string? audioAssetName,
        float volume,
        bool loop,
        float minDistance,
        float maxDistance,
        string rolloffMode,
        string targetMode,
        bool autoPlay,
        bool debugDrawRange)
    {
        Enabled = enabled;
        AudioAssetId = NormalizeOptionalToken(audioAssetId);
        AudioAssetName = NormalizeOptionalToken(audioAssetName);
        Volume = Math.Clamp(volume, 0f, 1f);
        Loop = loop;
        MinDistance = Math.Max(minDistance, 0f);
        MaxDistance = Math.Max(maxDistance, MinDistance + 0.1f);
        RolloffMode = NormalizeToken(rolloffMode, "Linear");
        TargetMode = NormalizeToken(targetMode, "Camera");
        AutoPlay = autoPlay;
        DebugDrawRange = debugDrawRange;
    }

    private static string NormalizeToken(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }

    private static string? NormalizeOptionalToken(string? value)
    {
        // Whitespace-only ids or names become null, so a missing asset can be detected with a
        // single null check.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
