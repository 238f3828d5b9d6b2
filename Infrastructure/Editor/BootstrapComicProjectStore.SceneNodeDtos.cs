/*
 * Turns the editor's bootstrap scene definitions into serializable records for the project
 * document, and declares several of those record shapes. MapSceneNodeDto is the main path. It
 * copies each node field in constructor order, turning identifiers and enums into strings with
 * ToString and splitting vectors and quaternions into component records. It builds a nested
 * settings record only when the source settings object is present. Sensors, custom expressions,
 * physics, highlight, cutaway, object path, material and Ralbetix props are handed to companion
 * Map methods. Groups and form slots have their own smaller mappers, and none of the methods keep
 * state between calls.
 */
using System.Globalization;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using System.Text.Json;
using MeldeTro.Shared;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{

    /// <summary>
    /// Flat serialized form of one scene node. MapSceneNodeDto fills it by position, so reordering
    /// parameters would silently swap values between same-typed neighbours, such as the three
    /// sub-scene strings. Parameters after IsLocked have defaults so callers may omit them.
    /// IsVisible defaults to true, while IsWireframe and IsPhysicsEnabled default to null, which
    /// keeps an unset value distinct from false.
    /// </summary>
    [Serializable]
    private sealed record SceneNodeDto(
        string? NodeId,
        string? Name,
        string? Kind,
        TransformDto? Transform,
        AssetReferenceDto? AssetReference,
        string? PoseAssetId,
        string? ExpressionKey,
        string? AnimationAssetId,
        float AnimationNormalizedTime,
        int AnimationRepeatCount,
        bool IsAnimationPlaying,
        IReadOnlyList<PoseBoneAdjustmentDto>? PoseBoneAdjustments,
        SceneLightSettingsDto? LightSettings,
        SceneEmitterSettingsDto? EmitterSettings,
        SceneWaterSurfaceSettingsDto? WaterSurfaceSettings,
        ExplorationStarterPointSettingsDto? ExplorationStarterPointSettings,
        bool IsLocked,
        bool IsVisible = true,
        bool? IsWireframe = null,
        bool? IsPhysicsEnabled = null,
        PhysicsConfigDto? PhysicsConfig = null,
        SceneNodeHighlightDto? Highlight = null,
        CutawaySettingsDto? Cutaway = null,
        ObjectPathDto? ObjectPath = null,
        IReadOnlyList<ProximitySensorDto>? ProximitySensors = null,
        SceneNodeMaterialDto? Material = null,
        string? SubSceneSourceSceneId = null,
        string? SubSceneSourcePanelId = null,
        string? SubSceneSourceName = null,
        SceneAudioEmitterSettingsDto? AudioEmitterSettings = null,
        Sprite2DSettingsDto? Sprite2DSettings = null,
        float? ExpressionBlendWeight = null,
        SceneVirtualCameraSettingsDto? VirtualCameraSettings = null,
        IReadOnlyList<CustomExpressionDto>? CustomExpressions = null,
        RalbetixNodePropsDto? RalbetixProps = null);

    /// <summary>
    /// Every member is nullable. MapSceneNodeDto copies each one from the node's audio emitter
    /// settings without ToString, including RolloffMode and TargetMode.
    /// </summary>
    [Serializable]
    private sealed record SceneAudioEmitterSettingsDto(
        bool? Enabled,
        string? AudioAssetId,
        string? AudioAssetName,
        float? Volume,
        bool? Loop,
        float? MinDistance,
        float? MaxDistance,
        string? RolloffMode,
        string? TargetMode,
        bool? AutoPlay,
        bool? DebugDrawRange);

    /// <summary>
    /// Serialized group with member node ids held as strings. Pivot and ObjectPath default to null,
    /// and MapSceneGroupDto leaves them null when the group has none.
    /// </summary>
    [Serializable]
    private sealed record SceneGroupDocumentDto(
        string? GroupId,
        string? Name,
        IReadOnlyList<string>? MemberNodeIds,
        Vector3Dto? Pivot = null,
        ObjectPathDto? ObjectPath = null);

    /// <summary>
    /// All values are nullable and are copied one-to-one from the node's water surface settings,
    /// with no conversion or range checks here.
    /// </summary>
    [Serializable]
    private sealed record SceneWaterSurfaceSettingsDto(
        string? ColorHex,
        float? Opacity,
        float? Width,
        float? Depth,
        float? WaveHeight,
        float? WaveSpeed,
        float? FoamAmount,
        bool? DebugDrawBounds);

    /// <summary>
    /// ControllerMode holds the enum name produced by ToString in MapSceneNodeDto. The movement key
    /// names are stored exactly as the source gives them.
    /// </summary>
    [Serializable]
    private sealed record ExplorationStarterPointSettingsDto(
        string? ControllerMode,
        float? MoveSpeed,
        float? TurnSpeed,
        float? LookSensitivity,
        bool? GravityEnabled,
        bool? JumpEnabled,
        bool? AllowMouseLook,
        bool? AllowArrowMovement,
        bool? AllowPointerLock,
        string? MoveForwardKey,
        string? MoveBackwardKey,
        string? MoveLeftKey,
        string? MoveRightKey);

    /// <summary>
    /// Position, rotation and scale of a node, with rotation in X, Y, Z, W component order. The
    /// members are typed nullable, but MapSceneNodeDto always supplies all three.
    /// </summary>
    [Serializable]
    private sealed record TransformDto(
        Vector3Dto? Position,
        QuaternionDto? Rotation,
        Vector3Dto? Scale);

    /// <summary>
    /// Null and empty inputs both return null, so a node with zero sensors is written the same as
    /// one with no sensor list. TargetType, ZoneShape, TriggerMode and each action's Type are
    /// stored as enum names via ToString, and HalfExtents is split into a Vector3Dto. Each sensor's
    /// actions become an array, so a sensor with two actions yields two ProximitySensorActionDto
    /// entries in the same order.
    /// </summary>
    private static IReadOnlyList<ProximitySensorDto>? MapProximitySensorsDto(
        IReadOnlyList<ProximitySensor>? sensors) =>
        sensors is null || sensors.Count == 0
            ? null
            : sensors.Select(s => new ProximitySensorDto(
                s.SensorId, s.Name, s.Enabled, s.TargetType.ToString(), s.TargetNodeId, s.ZoneShape.ToString(), s.Radius,
                new Vector3Dto(s.HalfExtents.X, s.HalfExtents.Y, s.HalfExtents.Z), s.TriggerMode.ToString(), s.HysteresisFactor,
                s.Actions.Select(a => new ProximitySensorActionDto(a.Type.ToString(), a.ScriptId)).ToArray())).ToArray();

    /// <summary>
    /// A null expression maps to null. Otherwise the name and MorphTargetWeights are passed into
    /// the record as they are, with no conversion here.
    /// </summary>
    private static CustomExpressionDto? MapCustomExpressionDto(CustomExpression? expression) =>
        expression is null ? null : new CustomExpressionDto(
            expression.Name,
            expression.MorphTargetWeights);

    /// <summary>
    /// Null or empty input returns null instead of an empty array. OfType drops the nulls that
    /// MapCustomExpressionDto returns for null elements, so an input of [a, null, b] yields a
    /// two-element array.
    /// </summary>
    private static IReadOnlyList<CustomExpressionDto>? MapCustomExpressionsDto(
        IReadOnlyList<CustomExpression>? expressions) =>
        expressions is null || expressions.Count == 0
            ? null
            : expressions.Select(MapCustomExpressionDto).OfType<CustomExpressionDto>().ToArray();

    /// <summary>
    /// Required identifiers become strings with ToString, while optional ones use ?.ToString() so a
    /// missing pose or animation asset stays null. Unlike sensors and custom expressions, pose bone
    /// adjustments always become a list, so zero adjustments serialize as an empty list rather than
    /// null. Sprite state machine parameters map only when present, and each entry becomes a
    /// SpriteStateValueDto carrying both its boolean and number values.
    /// </summary>
    private static SceneNodeDto MapSceneNodeDto(BootstrapSceneNodeDefinition node) =>
        new SceneNodeDto(
            node.NodeId.ToString(),
            node.Name,
            node.Kind.ToString(),
            new TransformDto(
                new Vector3Dto(node.Transform.Position.X, node.Transform.Position.Y, node.Transform.Position.Z),
                new QuaternionDto(node.Transform.Rotation.X, node.Transform.Rotation.Y, node.Transform.Rotation.Z, node.Transform.Rotation.W),
                new Vector3Dto(node.Transform.Scale.X, node.Transform.Scale.Y, node.Transform.Scale.Z)),
            node.AssetReference is null
                ? null
                : new AssetReferenceDto(
                    node.AssetReference.AssetId.ToString(),
                    node.AssetReference.AssetType.ToString(),
                    node.AssetReference.SourcePackageId,
                    node.AssetReference.Version,
                    node.AssetReference.Variant),
            node.PoseAssetId?.ToString(),
            node.ExpressionKey,
            node.AnimationAssetId?.ToString(),
            node.AnimationNormalizedTime,
            node.AnimationRepeatCount,
            node.IsAnimationPlaying,
            node.PoseBoneAdjustments
                .Select(adjustment => new PoseBoneAdjustmentDto(
                    adjustment.BoneName, adjustment.RotationX, adjustment.RotationY, adjustment.RotationZ))
                .ToList(),
            node.LightSettings is null
                ? null
                : new SceneLightSettingsDto(
                    node.LightSettings.ColorHex,
                    node.LightSettings.Intensity,
                    node.LightSettings.Range,
                    node.LightSettings.CastShadows,
                    node.LightSettings.EffectPreset.ToString(),
                    node.LightSettings.AnimationPreset,
                    node.LightSettings.AnimationSpeed,
                    node.LightSettings.ShowBeam,
                    node.LightSettings.BeamOpacity),
            node.EmitterSettings is null
                ? null
                : new SceneEmitterSettingsDto(
                    node.EmitterSettings.Enabled,
                    node.EmitterSettings.Mode,
                    node.EmitterSettings.Shape,
                    node.EmitterSettings.Pattern,
                    node.EmitterSettings.PayloadType,
                    node.EmitterSettings.PayloadSourceId,
                    node.EmitterSettings.PayloadSourceName,
                    node.EmitterSettings.EmissionRate,
                    node.EmitterSettings.BurstCount,
                    node.EmitterSettings.MaxAliveCount,
                    node.EmitterSettings.SpeedMin,
                    node.EmitterSettings.SpeedMax,
                    node.EmitterSettings.SpreadAngleDeg,
                    node.EmitterSettings.LifetimeMinSeconds,
                    node.EmitterSettings.LifetimeMaxSeconds,
                    node.EmitterSettings.GravityMode,
                    node.EmitterSettings.GravityScale,
                    node.EmitterSettings.CollisionMode,
                    node.EmitterSettings.DebugDrawShape),
            node.WaterSurfaceSettings is null
                ? null
                : new SceneWaterSurfaceSettingsDto(
                    node.WaterSurfaceSettings.ColorHex,
                    node.WaterSurfaceSettings.Opacity,
                    node.WaterSurfaceSettings.Width,
                    node.WaterSurfaceSettings.Depth,
                    node.WaterSurfaceSettings.WaveHeight,
                    node.WaterSurfaceSettings.WaveSpeed,
                    node.WaterSurfaceSettings.FoamAmount,
                    node.WaterSurfaceSettings.DebugDrawBounds),
            node.ExplorationStarterPointSettings is null
                ? null
                : new ExplorationStarterPointSettingsDto(
                    node.ExplorationStarterPointSettings.ControllerMode.ToString(),
                    node.ExplorationStarterPointSettings.MoveSpeed,
                    node.ExplorationStarterPointSettings.TurnSpeed,
                    node.ExplorationStarterPointSettings.LookSensitivity,
                    node.ExplorationStarterPointSettings.GravityEnabled,
                    node.ExplorationStarterPointSettings.JumpEnabled,
                    node.ExplorationStarterPointSettings.AllowMouseLook,
                    node.ExplorationStarterPointSettings.AllowArrowMovement,
                    node.ExplorationStarterPointSettings.AllowPointerLock,
                    node.ExplorationStarterPointSettings.MoveForwardKey,
                    node.ExplorationStarterPointSettings.MoveBackwardKey,
                    node.ExplorationStarterPointSettings.MoveLeftKey,
                    node.ExplorationStarterPointSettings.MoveRightKey),
            node.IsLocked,
            node.IsVisible,
            node.IsWireframe,
            node.IsPhysicsEnabled,
            MapPhysicsConfigDto(node.PhysicsConfig),
            MapHighlightDto(node.Highlight),
            MapCutawayDto(node.Cutaway),
            MapObjectPathDto(node.ObjectPath),
            MapProximitySensorsDto(node.ProximitySensors),
            MapNodeMaterialDto(node.Material),
            node.SubSceneSourceSceneId,
            node.SubSceneSourcePanelId,
            node.SubSceneSourceName,
            node.AudioEmitterSettings is null
                ? null
                : new SceneAudioEmitterSettingsDto(
                    node.AudioEmitterSettings.Enabled,
                    node.AudioEmitterSettings.AudioAssetId,
                    node.AudioEmitterSettings.AudioAssetName,
                    node.AudioEmitterSettings.Volume,
                    node.AudioEmitterSettings.Loop,
                    node.AudioEmitterSettings.MinDistance,
                    node.AudioEmitterSettings.MaxDistance,
                    node.AudioEmitterSettings.RolloffMode,
                    node.AudioEmitterSettings.TargetMode,
                    node.AudioEmitterSettings.AutoPlay,
                    node.AudioEmitterSettings.DebugDrawRange),
            node.Sprite2DSettings is null
                ? null
                : new Sprite2DSettingsDto(
                    node.Sprite2DSettings.InitialAnimation,
                    node.Sprite2DSettings.Billboard3D,
                    node.Sprite2DSettings.FlipX,
                    node.Sprite2DSettings.AutoFlipByDirection,
                    node.Sprite2DSettings.StateMachineEnabled,
                    node.Sprite2DSettings.StateMachineInitialState,
                    node.Sprite2DSettings.StateMachineParams?.ToDictionary(
                        entry => entry.Key,
                        entry => new SpriteStateValueDto(entry.Value.BooleanValue, entry.Value.NumberValue))),
            node.ExpressionBlendWeight,
            node.VirtualCameraSettings is null
                ? null
                : new SceneVirtualCameraSettingsDto(
                    node.VirtualCameraSettings.FieldOfView,
                    node.VirtualCameraSettings.NearClipPlane,
                    node.VirtualCameraSettings.FarClipPlane,
                    node.VirtualCameraSettings.DepthOfFieldEnabled,
                    node.VirtualCameraSettings.FocusDistance,
                    node.VirtualCameraSettings.Aperture,
                    node.VirtualCameraSettings.BackgroundColorHex),
            MapCustomExpressionsDto(node.CustomExpressions),
            MapRalbetixPropsDto(node.RalbetixProps));

    /// <summary>
    /// Member ids are converted with ToString in their original order. The `is { } pivot` pattern
    /// yields null when there is no pivot; otherwise, for example, a pivot of (1, 2, 3) becomes
    /// Vector3Dto(1, 2, 3).
    /// </summary>
    private static SceneGroupDocumentDto MapSceneGroupDto(BootstrapSceneGroupDefinition group) =>
        new SceneGroupDocumentDto(
            group.GroupId.ToString(),
            group.Name,
            group.MemberNodeIds.Select(nodeId => nodeId.ToString()).ToList(),
            group.Pivot is { } pivot ? new Vector3Dto(pivot.X, pivot.Y, pivot.Z) : null,
            MapObjectPathDto(group.ObjectPath));

    /// <summary>
    /// Flattens the slot's bounds into six floats in positional order: BoundsMin X, Y, Z, then
    /// BoundsMax X, Y, Z. Swapping any of them would corrupt the stored box. InteractionMode is
    /// stored as its enum name, and Hints maps to null when absent; otherwise its three fields are
    /// copied.
    /// </summary>
    private static FormSlotDto MapFormSlotDto(FormSlotDefinition slot) =>
        new FormSlotDto(
            slot.Id, slot.Name, slot.Description,
            slot.MeshName,
            slot.BoundsMin.X, slot.BoundsMin.Y, slot.BoundsMin.Z,
            slot.BoundsMax.X, slot.BoundsMax.Y, slot.BoundsMax.Z,
            slot.Width, slot.Height,
            slot.InteractionMode.ToString(),
            slot.UpdateFrequencyHz,
            slot.BezelMesh,
            slot.Hints is null
                ? null
                : new FormSlotVsHintsDto(slot.Hints.SuggestedFormType, slot.Hints.Category, slot.Hints.Priority));
}
