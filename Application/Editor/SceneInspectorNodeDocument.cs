/*
 * Holds a snapshot of one scene node's state as a single immutable value: its identity, transform,
 * asset links, pose and animation playback, optional per-kind settings and editor flags. As a
 * positional record, it gets value equality and `with` copies from the language, so an edit
 * produces a new instance.
 */
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

/// <summary>
/// Parameters from Highlight onward have defaults, so callers may omit them. Omitted ones are null,
/// except ExpressionBlendWeight, which becomes 1.0f. Equality compares the list members by
/// reference, so two snapshots built with separately created lists holding identical items are not
/// equal.
/// </summary>
public sealed record SceneInspectorNodeDocument(
    SceneNodeId NodeId,
    string Name,
    string NodeType,
    TransformSnapshot Transform,
    AssetReferenceDocument? Asset,
    AssetId? PoseAssetId,
    string? ExpressionKey,
    AssetId? AnimationAssetId,
    float AnimationNormalizedTime,
    int AnimationRepeatCount,
    bool IsAnimationPlaying,
    IReadOnlyList<PoseBoneAdjustmentDocument> PoseBoneAdjustments,
    SceneLightSettingsDocument? LightSettings,
    SceneEmitterSettingsDocument? EmitterSettings,
    SceneWaterSurfaceSettingsDocument? WaterSurfaceSettings,
    ExplorationStarterPointSettingsDocument? ExplorationStarterPointSettings,
    bool IsVisible,
    bool IsLocked,
    bool IsWireframe,
    bool IsPhysicsEnabled,
    PhysicsConfig? PhysicsConfig,
    bool IsSelected,
    SceneNodeHighlight? Highlight = null,
    CutawaySettings? Cutaway = null,
    ObjectPath? ObjectPath = null,
    IReadOnlyList<ProximitySensor>? ProximitySensors = null,
    SceneNodeMaterial? Material = null,
    string? SubSceneSourceSceneId = null,
    string? SubSceneSourcePanelId = null,
    string? SubSceneSourceName = null,
    SceneAudioEmitterSettingsDocument? AudioEmitterSettings = null,
    SceneSprite2DSettingsDocument? Sprite2DSettings = null,
    float ExpressionBlendWeight = 1.0f,
    SceneVirtualCameraSettingsDocument? VirtualCameraSettings = null,
    IReadOnlyList<CustomExpression>? CustomExpressions = null,
    RalbetixNodeProps? RalbetixProps = null);
