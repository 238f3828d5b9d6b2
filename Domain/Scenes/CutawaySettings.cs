using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Encapsulates cutaway display settings for the viewer and 3D document.
/// </summary>
public sealed record CutawaySettings
{
    /// <summary>
    /// These bounds feed the clamp in the constructor.
    /// </summary>
    private const float MinimumOpacity = 0f;
    private const float MaximumOpacity = 1f;

    /// <summary>
    /// Creates cutaway settings.
    /// </summary>
    /// <param name="mode">Cutaway reveal mode.</param>
    /// <param name="clipPlaneNormal">Optional world-space normal of the clipping plane; the up axis is used when null.</param>
    /// <param name="clipPlanePosition">Distance along the clipping plane normal where cutaway begins.</param>
    /// <param name="opacity">Opacity for nodes hidden above the cutaway boundary in X-Ray mode; clamped to 0..1.</param>
    public CutawaySettings(
        CutawayMode mode,
        Vector3Value? clipPlaneNormal = null,
        float clipPlanePosition = 0f,
        float opacity = 0.2f)
    {
        Mode = mode;
        // A null normal defaults to +Y (0, 1, 0). A supplied normal is stored as given.
        ClipPlaneNormal = clipPlaneNormal ?? new Vector3Value(0f, 1f, 0f);
        ClipPlanePosition = clipPlanePosition;
        // Out-of-range opacity is clamped instead of throwing, so 1.5 becomes 1 and -0.2 becomes
        // 0.
        Opacity = Math.Clamp(opacity, MinimumOpacity, MaximumOpacity);
    }

    /// <summary>
    /// Gets a cutaway settings instance with cutaway disabled.
    /// </summary>
    public static CutawaySettings None { get; } = new(CutawayMode.None);

    /// <summary>
    /// Gets the cutaway reveal mode.
    /// </summary>
    public CutawayMode Mode { get; }

    /// <summary>
    /// Gets the world-space normal of the active clipping plane.
    /// </summary>
    public Vector3Value ClipPlaneNormal { get; }

    /// <summary>
    /// Gets the distance along the clipping plane normal where cutaway begins.
    /// </summary>
    public float ClipPlanePosition { get; }

    /// <summary>
    /// Gets the opacity for nodes hidden above the cutaway boundary in X-Ray mode.
    /// </summary>
    public float Opacity { get; }

    /// <summary>
    /// Gets a value indicating whether cutaway mode is enabled.
    /// </summary>
    public bool IsActive => Mode != CutawayMode.None;

    /// <summary>
    /// Creates the default cutaway settings used when cutaway is first enabled.
    /// </summary>
    public static CutawaySettings CreateDefault()
    {
        // This gives XRay mode with a +Y normal, position 0 and opacity 0.2. It differs from None
        // only in mode, and a new instance is built on every call.
        return new CutawaySettings(CutawayMode.XRay);
    }
}
