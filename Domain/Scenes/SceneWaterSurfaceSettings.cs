/*
 * Stores a water surface's color, opacity, size and wave settings, clamping each number into a
 * fixed range instead of throwing. The constructor and Update apply identical rules and overwrite
 * every field, so a range change must be made in both.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneWaterSurfaceSettings
{
    public SceneWaterSurfaceSettings(
        string colorHex,
        float opacity,
        float width,
        float depth,
        float waveHeight,
        float waveSpeed,
        float foamAmount,
        bool debugDrawBounds)
    {
        // A null or blank color falls back to the default hex. Any other value is only trimmed,
        // with no hash or length normalization.
        ColorHex = NormalizeColor(colorHex, "#4eb6ff");
        Opacity = Math.Clamp(opacity, 0.05f, 1f);
        // Width and depth have only a lower bound, so large sizes pass through unchanged while 0
        // becomes 0.25.
        Width = Math.Max(width, 0.25f);
        Depth = Math.Max(depth, 0.25f);
        WaveHeight = Math.Clamp(waveHeight, 0f, 1.5f);
        WaveSpeed = Math.Clamp(waveSpeed, 0f, 8f);
        FoamAmount = Math.Clamp(foamAmount, 0f, 1f);
        DebugDrawBounds = debugDrawBounds;
    }

    public string ColorHex { get; private set; }

    public float Opacity { get; private set; }

    public float Width { get; private set; }

    public float Depth { get; private set; }

    public float WaveHeight { get; private set; }

    public float WaveSpeed { get; private set; }

    public float FoamAmount { get; private set; }

    public bool DebugDrawBounds { get; private set; }

    public static SceneWaterSurfaceSettings CreateDefault() =>
        new("#4eb6ff", 0.84f, 3.4f, 3.4f, 0.08f, 1.1f, 0.22f, true);

    public void Update(
        string colorHex,
        float opacity,
        float width,
        float depth,
        float waveHeight,
        float waveSpeed,
        float foamAmount,
        bool debugDrawBounds)
    {
        ColorHex = NormalizeColor(colorHex, "#4eb6ff");
        Opacity = Math.Clamp(opacity, 0.05f, 1f);
        Width = Math.Max(width, 0.25f);
        Depth = Math.Max(depth, 0.25f);
        WaveHeight = Math.Clamp(waveHeight, 0f, 1.5f);
        WaveSpeed = Math.Clamp(waveSpeed, 0f, 8f);
        FoamAmount = Math.Clamp(foamAmount, 0f, 1f);
        DebugDrawBounds = debugDrawBounds;
    }

    private static string NormalizeColor(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }
}
