/*
 * Stores a scene camera's field of view, clip planes, depth of field, focus, aperture and
 * background color. The constructor and Update share the same checks. Field of view and clip
 * planes throw when out of range, focus distance and aperture are clamped silently, and the
 * background is normalized to a lowercase hash string or null.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneVirtualCameraSettings
{
    public SceneVirtualCameraSettings(
        float fieldOfView = 50f,
        float nearClipPlane = 0.01f,
        float farClipPlane = 500f,
        bool depthOfFieldEnabled = false,
        float focusDistance = 5f,
        float aperture = 2.8f,
        string? backgroundColorHex = null)
    {
        // Field of view must lie between 10 and 120 inclusive. The near clip must be strictly
        // positive, and the far clip must be strictly beyond it.
        ArgumentOutOfRangeException.ThrowIfLessThan(fieldOfView, 10f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(fieldOfView, 120f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(nearClipPlane, 0f);
        if (farClipPlane <= nearClipPlane)
        {
            throw new ArgumentException("Far clip must be greater than near clip.", nameof(farClipPlane));
        }

        FieldOfView = fieldOfView;
        NearClipPlane = nearClipPlane;
        FarClipPlane = farClipPlane;
        DepthOfFieldEnabled = depthOfFieldEnabled;
        // Focus distance is clamped to at least 0.01 rather than rejected, so 0 or a negative
        // value becomes 0.01.
        FocusDistance = Math.Max(focusDistance, 0.01f);
        Aperture = Math.Clamp(aperture, 0.1f, 64f);
        BackgroundColorHex = NormalizeBackgroundHex(backgroundColorHex);
    }

    public float FieldOfView { get; private set; }

    public float NearClipPlane { get; private set; }

    public float FarClipPlane { get; private set; }

    public bool DepthOfFieldEnabled { get; private set; }

    public float FocusDistance { get; private set; }

    public float Aperture { get; private set; }

    public string? BackgroundColorHex { get; private set; }

    public static SceneVirtualCameraSettings CreateDefault() =>
        new(50f, 0.01f, 500f, false, 5f, 2.8f, null);

    public void Update(
        float? fieldOfView = null,
        float? nearClipPlane = null,
        float? farClipPlane = null,
        bool? depthOfFieldEnabled = null,
        float? focusDistance = null,
        float? aperture = null,
        string? backgroundColorHex = null)
    {
        // Missing arguments fall back to current values before validation, so a new near clip is
        // checked against the existing far clip. For example, near 600 with far still 500 throws.
        var fov = fieldOfView ?? FieldOfView;
        var near = nearClipPlane ?? NearClipPlane;
        var far = farClipPlane ?? FarClipPlane;
        ArgumentOutOfRangeException.ThrowIfLessThan(fov, 10f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(fov, 120f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(near, 0f);
        if (far <= near)
        {
            throw new ArgumentException("Far clip must be greater than near clip.", nameof(farClipPlane));
        }

        // Fields are assigned only after every check passes, so a throw leaves all settings
        // unchanged.
        FieldOfView = fov;
        NearClipPlane = near;
        FarClipPlane = far;
        DepthOfFieldEnabled = depthOfFieldEnabled ?? DepthOfFieldEnabled;
        FocusDistance = Math.Max(focusDistance ?? FocusDistance, 0.01f);
        Aperture = Math.Clamp(aperture ?? Aperture, 0.1f, 64f);
        // Null keeps the current color, while a blank string clears it to null through
        // NormalizeBackgroundHex.
        BackgroundColorHex = backgroundColorHex is null ? BackgroundColorHex : NormalizeBackgroundHex(backgroundColorHex);
    }

    private static string? NormalizeBackgroundHex(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var normalized = value.Trim();
        if (!normalized.StartsWith("#", StringComparison.Ordinal))
        {
            normalized = "#" + normalized;
        }

        // Only lengths 4 and 7 (counting the hash) are kept. For example, " FFF " becomes "#fff"
        // and "ABCDEF" becomes "#abcdef", while "#abcd" yields null.
        return normalized.Length is 4 or 7
            ? normalized.ToLowerInvariant()
            : null;
    }
}
