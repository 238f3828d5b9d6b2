/*
 * Holds four scene-wide lighting levels that are clamped, never rejected. The constructor and
 * Update apply the same bounds.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneLightingSettings
{
    /// <summary>
    /// Intensities are kept within 0 to 2 and exposure within 0.1 to 2, so exposure is never zero.
    /// For example, exposure 0 becomes 0.1 and ambient 3 becomes 2.
    /// </summary>
    public SceneLightingSettings(
        float ambientIntensity,
        float hemisphereIntensity,
        float directionalIntensity,
        float exposure)
    {
        AmbientIntensity = Math.Clamp(ambientIntensity, 0f, 2f);
        HemisphereIntensity = Math.Clamp(hemisphereIntensity, 0f, 2f);
        DirectionalIntensity = Math.Clamp(directionalIntensity, 0f, 2f);
        Exposure = Math.Clamp(exposure, 0.1f, 2f);
    }

    public float AmbientIntensity { get; private set; }

    public float HemisphereIntensity { get; private set; }

    public float DirectionalIntensity { get; private set; }

    public float Exposure { get; private set; }

    public static SceneLightingSettings CreateDefault()
    {
        return new SceneLightingSettings(
            ambientIntensity: 0.5f,
            hemisphereIntensity: 1.2f,
            directionalIntensity: 1f,
            exposure: 1f);
    }

    public void Update(
        float ambientIntensity,
        float hemisphereIntensity,
        float directionalIntensity,
        float exposure)
    {
        AmbientIntensity = Math.Clamp(ambientIntensity, 0f, 2f);
        HemisphereIntensity = Math.Clamp(hemisphereIntensity, 0f, 2f);
        DirectionalIntensity = Math.Clamp(directionalIntensity, 0f, 2f);
        Exposure = Math.Clamp(exposure, 0.1f, 2f);
    }
}
