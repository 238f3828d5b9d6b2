/*
 * Immutable records for light and virtual-camera settings; their trailing nullable parameters
 * default to null and may be omitted.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneLightSettingsDto(
    string ColorHex,
    float Intensity,
    float Range,
    bool CastShadows,
    string EffectPreset,
    string? AnimationPreset = null,
    float? AnimationSpeed = null,
    bool? ShowBeam = null,
    float? BeamOpacity = null);

/// <summary>
/// Only BackgroundColorHex is optional here, and none of the float values is range-checked.
/// </summary>
public sealed record SceneVirtualCameraSettingsDto(
    float FieldOfView,
    float NearClipPlane,
    float FarClipPlane,
    bool DepthOfFieldEnabled,
    float FocusDistance,
    float Aperture,
    string? BackgroundColorHex = null);
