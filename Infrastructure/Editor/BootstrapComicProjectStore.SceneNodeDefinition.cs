/*
 * Describes the scene nodes of a bootstrap comic project: one record holds a node's identity,
 * kind, transform and every optional per-node setting, and private records carry highlight,
 * cutaway, physics and path data with modes as strings and many numbers as nullable values.
 */
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// By default a node is visible, unlocked, not wireframe, not physics-enabled and not
    /// animating, with normalized time 0, repeat count 1 and expression blend weight 1. Settings
    /// left null are absent. Record equality compares the list members by reference, not by their
    /// contents.
    /// </summary>
    internal sealed record BootstrapSceneNodeDefinition(
        SceneNodeId NodeId,
        string Name,
        SceneNodeKind Kind,
        Transform3D Transform,
        AssetReference? AssetReference,
        AssetId? PoseAssetId = null,
        string? ExpressionKey = null,
        AssetId? AnimationAssetId = null,
        float AnimationNormalizedTime = 0,
        int AnimationRepeatCount = 1,
        bool IsAnimationPlaying = false,
        IReadOnlyList<PoseBoneAdjustment>? PoseBoneAdjustments = null,
        SceneLightSettings? LightSettings = null,
        SceneEmitterSettings? EmitterSettings = null,
        SceneWaterSurfaceSettings? WaterSurfaceSettings = null,
        ExplorationStarterPointSettings? ExplorationStarterPointSettings = null,
        bool IsLocked = false,
        bool IsVisible = true,
        bool IsWireframe = false,
        bool IsPhysicsEnabled = false,
        PhysicsConfig? PhysicsConfig = null,
        SceneNodeHighlight? Highlight = null,
        CutawaySettings? Cutaway = null,
        ObjectPath? ObjectPath = null,
        IReadOnlyList<ProximitySensor>? ProximitySensors = null,
        SceneNodeMaterial? Material = null,
        string? SubSceneSourceSceneId = null,
        string? SubSceneSourcePanelId = null,
        string? SubSceneSourceName = null,
        SceneAudioEmitterSettings? AudioEmitterSettings = null,
        Sprite2DSettings? Sprite2DSettings = null,
        float ExpressionBlendWeight = 1f,
        SceneVirtualCameraSettings? VirtualCameraSettings = null,
        IReadOnlyList<CustomExpression>? CustomExpressions = null,
        RalbetixNodeProps? RalbetixProps = null);
    
    /// <summary>
    /// Mode and colour are plain strings; a null Intensity marks a missing value rather than zero.
    /// </summary>
    private sealed record SceneNodeHighlightDto(string Mode, string ColorHex, float? Intensity);
    /// <summary>
    /// Clip plane position and opacity are nullable, so either can be absent while the normal is
    /// always present.
    /// </summary>
    private sealed record CutawaySettingsDto(string Mode, Vector3Dto ClipPlaneNormal, float? ClipPlanePosition, float? Opacity);
    /// <summary>
    /// Every physics field is nullable, so each can be present or absent on its own.
    /// </summary>
    private sealed record PhysicsConfigDto(float? Mass, float? Restitution, float? Friction, float? LinearDamping, float? AngularDamping, bool? LockRotation, float? ColliderScaleX, float? ColliderScaleY, float? ColliderScaleZ, float? ColliderOffsetX, float? ColliderOffsetY, float? ColliderOffsetZ, string? ColliderShape);
    /// <summary>
    /// HeightOffset defaults to 0, SurfaceFollowMode to "None" and WaypointOrientations to null.
    /// </summary>
    private sealed record ObjectPathDto(string PathId, string Name, IReadOnlyList<Vector3Dto> Waypoints, bool IsClosed, string Interpolation, string AlignMode, string? AlignTargetNodeId, float HeightOffset = 0f, string SurfaceFollowMode = "None", IReadOnlyList<WaypointOrientationDto>? WaypointOrientations = null);
}
