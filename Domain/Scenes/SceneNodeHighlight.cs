/*
 * Describes a node highlight as a mode, a color string and an intensity clamped to 0..4. None is a
 * shared "off" value, and CreateDefault gives a glow; IsActive is true only when a mode is set and
 * the intensity is above zero.
 */
namespace MeldeTro.Domain.Scenes;

public sealed record SceneNodeHighlight
{
    private const float MaximumIntensity = 4f;

    public static SceneNodeHighlight None { get; } = new(SceneNodeHighlightMode.None, "#ffaa00", 0f);

    public SceneNodeHighlight(SceneNodeHighlightMode mode, string colorHex, float intensity)
    {
        // The color must be non-blank and is trimmed; its format is not checked here.
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            throw new ArgumentException("Highlight color is required.", nameof(colorHex));
        }

        Mode = mode;
        ColorHex = colorHex.Trim();
        // For example, 5 becomes 4 and -1 becomes 0; zero intensity makes IsActive false even when
        // a mode is set.
        Intensity = Math.Clamp(intensity, 0f, MaximumIntensity);
    }

    public SceneNodeHighlightMode Mode { get; }
    public string ColorHex { get; }
    public float Intensity { get; }
    public bool IsActive => Mode != SceneNodeHighlightMode.None && Intensity > 0f;

    public static SceneNodeHighlight CreateDefault()
    {
        return new SceneNodeHighlight(SceneNodeHighlightMode.Glow, "#ffaa00", 1.2f);
    }
}
