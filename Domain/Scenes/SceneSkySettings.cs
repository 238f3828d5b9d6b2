/*
 * Holds sky rendering settings for a scene: colour strings, sun angles, and cloud and star levels.
 * The constructor and Update run the same normalisation on every field. CreateDefault supplies a
 * baseline with the sky turned off. Blank strings fall back to fixed defaults, and numbers are
 * clamped or wrapped into range, so every property holds a usable value after either call.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneSkySettings
{
    public SceneSkySettings(
        bool enabled,
        string preset,
        string topColorHex,
        string horizonColorHex,
        bool sunEnabled,
        float sunElevationDeg,
        float sunAzimuthDeg,
        string sunColorHex,
        bool cloudsEnabled,
        float cloudCoverage,
        float cloudSpeed,
        bool starsEnabled,
        float starDensity,
        bool affectLighting)
    {
        Enabled = enabled;
        // A null or whitespace preset becomes "ClearDay". Any other text is only trimmed and is
        // not checked against a known list.
        Preset = NormalizeToken(preset, "ClearDay");
        TopColorHex = NormalizeColor(topColorHex, "#3d7ac9");
        HorizonColorHex = NormalizeColor(horizonColorHex, "#bfe0f5");
        SunEnabled = sunEnabled;
        // Elevation is limited to 0..90 degrees, so the sun sits between the horizon and straight
        // overhead. For example, 120 becomes 90 and -10 becomes 0.
        SunElevationDeg = Math.Clamp(sunElevationDeg, 0f, 90f);
        SunAzimuthDeg = NormalizeAzimuth(sunAzimuthDeg);
        SunColorHex = NormalizeColor(sunColorHex, "#fff4d6");
        CloudsEnabled = cloudsEnabled;
        // Coverage and star density are clamped to a 0..1 fraction. Cloud speed has its own
        // ceiling of 4.
        CloudCoverage = Math.Clamp(cloudCoverage, 0f, 1f);
        CloudSpeed = Math.Clamp(cloudSpeed, 0f, 4f);
        StarsEnabled = starsEnabled;
        StarDensity = Math.Clamp(starDensity, 0f, 1f);
        AffectLighting = affectLighting;
    }

    public bool Enabled { get; private set; }
    public string Preset { get; private set; }
    public string TopColorHex { get; private set; }
    public string HorizonColorHex { get; private set; }
    public bool SunEnabled { get; private set; }
    public float SunElevationDeg { get; private set; }
    public float SunAzimuthDeg { get; private set; }
    public string SunColorHex { get; private set; }
    public bool CloudsEnabled { get; private set; }
    public float CloudCoverage { get; private set; }
    public float CloudSpeed { get; private set; }
    public bool StarsEnabled { get; private set; }
    public float StarDensity { get; private set; }
    public bool AffectLighting { get; private set; }

    /// <summary>
    /// Every default is already inside its clamped range, so normalisation leaves these values
    /// unchanged.
    /// </summary>
    public static SceneSkySettings CreateDefault()
        => new(
            enabled: false,
            preset: "ClearDay",
            topColorHex: "#3d7ac9",
            horizonColorHex: "#bfe0f5",
            sunEnabled: true,
            sunElevationDeg: 35f,
            sunAzimuthDeg: 140f,
            sunColorHex: "#fff4d6",
            cloudsEnabled: true,
            cloudCoverage: 0.35f,
            cloudSpeed: 0.5f,
            starsEnabled: false,
            starDensity: 0.5f,
            affectLighting: true);

    /// <summary>
    /// Overwrites every field in place, using the same fallbacks and ranges as the constructor. A
    /// change to one set of rules has to be copied to the other, or objects built and objects
    /// updated will differ.
    /// </summary>
    public void Update(
        bool enabled,
        string preset,
        string topColorHex,
        string horizonColorHex,
        bool sunEnabled,
        float sunElevationDeg,
        float sunAzimuthDeg,
        string sunColorHex,
        bool cloudsEnabled,
        float cloudCoverage,
        float cloudSpeed,
        bool starsEnabled,
        float starDensity,
        bool affectLighting)
    {
        Enabled = enabled;
        Preset = NormalizeToken(preset, "ClearDay");
        TopColorHex = NormalizeColor(topColorHex, "#3d7ac9");
        HorizonColorHex = NormalizeColor(horizonColorHex, "#bfe0f5");
        SunEnabled = sunEnabled;
        SunElevationDeg = Math.Clamp(sunElevationDeg, 0f, 90f);
        SunAzimuthDeg = NormalizeAzimuth(sunAzimuthDeg);
        SunColorHex = NormalizeColor(sunColorHex, "#fff4d6");
        CloudsEnabled = cloudsEnabled;
        CloudCoverage = Math.Clamp(cloudCoverage, 0f, 1f);
        CloudSpeed = Math.Clamp(cloudSpeed, 0f, 4f);
        StarsEnabled = starsEnabled;
        StarDensity = Math.Clamp(starDensity, 0f, 1f);
        AffectLighting = affectLighting;
    }

    /// <summary>
    /// Wraps any angle into [0, 360). C# % keeps the sign of the dividend, so negatives need the
    /// +360 step. For example, -30 gives -30 and then 330, 725 gives 5, and 360 gives 0.
    /// </summary>
    private static float NormalizeAzimuth(float value)
    {
        var wrapped = value % 360f;
        return wrapped < 0f ? wrapped + 360f : wrapped;
    }

    private static string NormalizeToken(string? value, string fallback)
        => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

    /// <summary>
    /// Only blankness is checked: any non-blank text, hex or not, is kept after trimming.
    /// </summary>
    private static string NormalizeColor(string? value, string fallback)
        => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
}
