/*
 * Three immutable records carry editor settings for a scene light, a virtual camera and an
 * emitter, and are compared by value.
 */
using MeldeTro.Domain.Scenes;
using Microsoft.Extensions.Logging;

namespace MeldeTro.Application.Editor;

/// <summary>
/// The last four parameters are optional; if omitted, there is no animation preset, speed is 1, the
/// beam is hidden and its opacity is 0.25.
/// </summary>
public sealed record SceneLightSettingsDocument(
    string ColorHex,
    float Intensity,
    float Range,
    bool CastShadows,
    SceneLightEffectPreset EffectPreset,
    string? AnimationPreset = null,
    float AnimationSpeed = 1f,
    bool ShowBeam = false,
    float BeamOpacity = 0.25f);

/// <summary>
/// BackgroundColorHex is null unless given.
/// </summary>
public sealed record SceneVirtualCameraSettingsDocument(
    float FieldOfView,
    float NearClipPlane,
    float FarClipPlane,
    bool DepthOfFieldEnabled,
    float FocusDistance,
    float Aperture,
    string? BackgroundColorHex = null);

/// <summary>
/// No parameter has a default, and the mode, shape, pattern, payload, gravity and collision choices
/// are plain strings.
/// </summary>
public sealed record SceneEmitterSettingsDocument(
    bool Enabled,
    string Mode,
    string Shape,
    string Pattern,
    string PayloadType,
    string? PayloadSourceId,
    string? PayloadSourceName,
    float EmissionRate,
    int BurstCount,
    int MaxAliveCount,
    float SpeedMin,
    float SpeedMax,
    float SpreadAngleDeg,
    float LifetimeMinSeconds,
    float LifetimeMaxSeconds,
    string GravityMode,
    float GravityScale,
    string CollisionMode,
    bool DebugDrawShape);
