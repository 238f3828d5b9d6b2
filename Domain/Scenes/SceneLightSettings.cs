/*
 * Holds one light's colour, intensity, range, shadow flag, effect preset, animation and beam
 * settings. Colour, intensity and range are validated and throw on bad input, while animation
 * speed and beam opacity are clamped. Colour normalization is the first assignment, so its
 * exception also leaves the object unchanged.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneLightSettings
{
    /// <summary>
    /// Intensity may be zero, but range must be strictly positive.
    /// </summary>
    public SceneLightSettings(
        string colorHex,
        float intensity,
        float range,
        bool castShadows,
        SceneLightEffectPreset effectPreset = SceneLightEffectPreset.Soft,
        string? animationPreset = null,
        float animationSpeed = 1f,
        bool showBeam = false,
        float beamOpacity = 0.25f)
    {
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            throw new ArgumentException("Light color is required.", nameof(colorHex));
        }

        if (intensity < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(intensity));
        }

        if (range <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(range));
        }

        ColorHex = NormalizeColorHex(colorHex);
        Intensity = intensity;
        Range = range;
        CastShadows = castShadows;
        EffectPreset = effectPreset;
        // A blank animation preset is stored as "Static".
        AnimationPreset = string.IsNullOrWhiteSpace(animationPreset) ? "Static" : animationPreset.Trim();
        // Speed is kept within 0.1 to 10, so 0 becomes 0.1 and 25 becomes 10.
        AnimationSpeed = Math.Clamp(animationSpeed, 0.1f, 10f);
        ShowBeam = showBeam;
        BeamOpacity = Math.Clamp(beamOpacity, 0f, 1f);
    }

    public string ColorHex { get; private set; }

    public float Intensity { get; private set; }

    public float Range { get; private set; }

    public bool CastShadows { get; private set; }
    
    public SceneLightEffectPreset EffectPreset { get; private set; }

    public string AnimationPreset { get; private set; }

    public float AnimationSpeed { get; private set; }

    public bool ShowBeam { get; private set; }

    public float BeamOpacity { get; private set; }

    public static SceneLightSettings CreateDefault()
    {
        return new SceneLightSettings(
            colorHex: "#ffd166",
            intensity: 3f,
            range: 9f,
            castShadows: true,
            effectPreset: SceneLightEffectPreset.Soft,
            animationPreset: null,
            animationSpeed: 1f,
            showBeam: false,
            beamOpacity: 0.25f);
    }

    /// <summary>
    /// The optional arguments fall back to their defaults instead of keeping the current values, so
    /// omitting beamOpacity resets it to 0.25.
    /// </summary>
    public void Update(
        string colorHex,
        float intensity,
        float range,
        bool castShadows,
        SceneLightEffectPreset effectPreset,
        string? animationPreset = null,
        float animationSpeed = 1f,
        bool showBeam = false,
        float beamOpacity = 0.25f)
    {
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            throw new ArgumentException("Light color is required.", nameof(colorHex));
        }

        if (intensity < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(intensity));
        }

        if (range <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(range));
        }

        ColorHex = NormalizeColorHex(colorHex);
        Intensity = intensity;
        Range = range;
        CastShadows = castShadows;
        EffectPreset = effectPreset;
        AnimationPreset = string.IsNullOrWhiteSpace(animationPreset) ? "Static" : animationPreset.Trim();
        AnimationSpeed = Math.Clamp(animationSpeed, 0.1f, 10f);
        ShowBeam = showBeam;
        BeamOpacity = Math.Clamp(beamOpacity, 0f, 1f);
    }

    /// <summary>
    /// Adds a leading '#' when it is missing, then accepts only a total length of 4 or 7 and
    /// lowercases the result. "FFD166" becomes "#ffd166", while "#abcd" (length 5) throws. The
    /// characters after '#' are not checked to be hex digits.
    /// </summary>
    private static string NormalizeColorHex(string value)
    {
        var normalized = value.Trim();
        if (!normalized.StartsWith('#'))
        {
            normalized = $"#{normalized}";
        }

        return normalized.Length switch
        {
            4 or 7 => normalized.ToLowerInvariant(),
            _ => throw new ArgumentException("Light color must be a valid hex value.", nameof(value))
        };
    }
}
