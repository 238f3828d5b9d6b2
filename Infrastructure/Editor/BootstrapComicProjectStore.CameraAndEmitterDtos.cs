/*
 * Declares private record types nested in the static partial class that hold camera, waypoint
 * orientation, camera shot and emitter settings as flat sets of optional values. Every property is
 * nullable, so an unset value stays distinct from zero or false.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Every parameter defaults to null, so an instance can be built with only some settings; the
    /// background colour is kept as a string.
    /// </summary>
    private sealed record SceneVirtualCameraSettingsDto(
        float? FieldOfView = null,
        float? NearClipPlane = null,
        float? FarClipPlane = null,
        bool? DepthOfFieldEnabled = null,
        float? FocusDistance = null,
        float? Aperture = null,
        string? BackgroundColorHex = null);

    /// <summary>
    /// Nothing here makes the free-rotation and look-at fields exclusive, so both may be set at
    /// once whatever Mode says.
    /// </summary>
    private sealed record WaypointOrientationDto(
        string? Mode = null,
        Vector3Dto? FreeRotationEuler = null,
        string? LookAtTargetNodeId = null,
        Vector3Dto? LookAtOffset = null);

    /// <summary>
    /// This record does not check that StartNormalized and EndNormalized fall in any range or come
    /// in any order.
    /// </summary>
    private sealed record CameraRigShotDto(
        string? ShotId = null,
        string? Name = null,
        float? StartNormalized = null,
        float? EndNormalized = null,
        float? FieldOfViewOverride = null,
        float? FocusDistanceOverride = null,
        string? LookAtTargetNodeId = null,
        string? TransitionMode = null,
        float? TransitionSeconds = null);

    /// <summary>
    /// Unlike the other records, these parameters have no defaults, so the constructor needs all
    /// nineteen values, even if they are null.
    /// </summary>
    private sealed record SceneEmitterSettingsDto(
        bool? Enabled,
        string? Mode,
        string? Shape,
        string? Pattern,
        string? PayloadType,
        string? PayloadSourceId,
        string? PayloadSourceName,
        float? EmissionRate,
        int? BurstCount,
        int? MaxAliveCount,
        float? SpeedMin,
        float? SpeedMax,
        float? SpreadAngleDeg,
        float? LifetimeMinSeconds,
        float? LifetimeMaxSeconds,
        string? GravityMode,
        float? GravityScale,
        string? CollisionMode,
        bool? DebugDrawShape);
}
