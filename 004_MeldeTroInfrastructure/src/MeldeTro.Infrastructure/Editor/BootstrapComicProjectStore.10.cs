using System.Linq;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed record QuaternionDto(float X, float Y, float Z, float W);

    private static BootstrapSceneNodeDefinition MapSceneNode(SceneNodeDto node)
    {
        return new BootstrapSceneNodeDefinition(
            NodeId: new SceneNodeId(Guid.Parse(node.NodeId)),
            Name: node.Name?.Trim() is { Length: > 0 } nodeName ? nodeName : "Node",
            Kind: ParseNodeKind(node.NodeType),
            Transform: MapTransform(node.Transform),
            Asset: MapAssetReference(node.Asset),
            PoseAssetId: TryParseAssetId(node.PoseAssetId),
            ExpressionKey: string.IsNullOrWhiteSpace(node.ExpressionKey) ? null : node.ExpressionKey.Trim(),
            AnimationAssetId: TryParseAssetId(node.AnimationAssetId),
            AnimationNormalizedTime: node.AnimationNormalizedTime,
            AnimationRepeatCount: node.AnimationRepeatCount,
            IsAnimationPlaying: node.IsAnimationPlaying,
            PoseBoneAdjustments: (node.PoseBoneAdjustments ?? Array.Empty<PoseBoneAdjustmentDto>())
                .Select(adjustment => new PoseBoneAdjustment(
                    BoneName: adjustment.BoneName,
                    RotationX: adjustment.RotationX,
                    RotationY: adjustment.RotationY,
                    RotationZ: adjustment.RotationZ))
                .ToList(),
            LightSettings: node.LightSettings is null
                ? null
                : new SceneLightSettings(
                    ColorHex: string.IsNullOrWhiteSpace(node.LightSettings.ColorHex) ? "#ffd166" : node.LightSettings.ColorHex,
                    Intensity: node.LightSettings.Intensity ?? 3f,
                    Range: node.LightSettings.Range ?? 9f,
                    CastShadows: node.LightSettings.CastShadows ?? true,
                    EffectPreset: ParseSceneLightEffectPreset(node.LightSettings.EffectPreset),
                    AnimationPreset: node.LightSettings.AnimationPreset,
                    AnimationSpeed: node.LightSettings.AnimationSpeed ?? 1f,
                    ShowBeam: node.LightSettings.ShowBeam ?? false,
                    BeamOpacity: node.LightSettings.BeamOpacity ?? 0.25f),
            EmitterSettings: node.EmitterSettings is null
                ? null
                : new SceneEmitterSettings(
                    Enabled: node.EmitterSettings.Enabled ?? true,
                    Mode: node.EmitterSettings.Mode ?? "Visual",
                    Shape: node.EmitterSettings.Shape ?? "Point",
                    Pattern: node.EmitterSettings.Pattern ?? "Continuous",
                    PayloadType: node.EmitterSettings.PayloadType ?? "SpriteParticle",
                    PayloadSourceId: node.EmitterSettings.PayloadSourceId,
                    PayloadSourceName: node.EmitterSettings.PayloadSourceName,
                    EmissionRate: node.EmitterSettings.EmissionRate ?? 16f,
                    BurstCount: node.EmitterSettings.BurstCount ?? 12,
                    MaxAliveCount: node.EmitterSettings.MaxAliveCount ?? 64,
                    SpeedMin: node.EmitterSettings.SpeedMin ?? 1.2f,
                    SpeedMax: node.EmitterSettings.SpeedMax ?? 2.4f,
                    SpreadAngleDeg: node.EmitterSettings.SpreadAngleDeg ?? 18f,
                    LifetimeMinSeconds: node.EmitterSettings.LifetimeMinSeconds ?? 0.8f,
                    LifetimeMaxSeconds: node.EmitterSettings.LifetimeMaxSeconds ?? 1.6f,
                    GravityMode: node.EmitterSettings.GravityMode ?? "None",
                    GravityScale: node.EmitterSettings.GravityScale ?? 1f,
                    CollisionMode: node.EmitterSettings.CollisionMode ?? "None",
                    DebugDrawShape: node.EmitterSettings.DebugDrawShape ?? true),
            WaterSurfaceSettings: node.WaterSurfaceSettings is null
                ? null
                : new SceneWaterSurfaceSettings(
                    ColorHex: node.WaterSurfaceSettings.ColorHex ?? "#4eb6ff",
                    Opacity: node.WaterSurfaceSettings.Opacity ?? 0.84f,
                    Width: node.WaterSurfaceSettings.Width ?? 3.4f,
                    Depth: node.WaterSurfaceSettings.Depth ?? 3.4f,
                    WaveHeight: node.WaterSurfaceSettings.WaveHeight ?? 0.08f,
                    WaveSpeed: node.WaterSurfaceSettings.WaveSpeed ?? 1.1f,
                    FoamAmount: node.WaterSurfaceSettings.FoamAmount ?? 0.22f,
                    DebugDrawBounds: node.WaterSurfaceSettings.DebugDrawBounds ?? true),
            ExplorationStarterPointSettings: node.ExplorationStarterPointSettings is null
                ? null
                : new ExplorationStarterPointSettings(
                    ControllerMode: (node.ExplorationStarterPointSettings.ControllerMode ?? "FreeCamera") == "WalkerFPS"
                        ? ExplorationControllerMode.WalkerFPS
                        : ExplorationControllerMode.FreeCamera,
                    MoveSpeed: node.ExplorationStarterPointSettings.MoveSpeed ?? 6f,
                    TurnSpeed: node.ExplorationStarterPointSettings.TurnSpeed ?? 3f,
                    LookSensitivity: node.ExplorationStarterPointSettings.LookSensitivity ?? 0.002f,
                    GravityEnabled: node.ExplorationStarterPointSettings.GravityEnabled ?? false,
                    JumpEnabled: node.ExplorationStarterPointSettings.JumpEnabled ?? false,
                    AllowMouseLook: node.ExplorationStarterPointSettings.AllowMouseLook ?? true,
                    AllowArrowMovement: node.ExplorationStarterPointSettings.AllowArrowMovement ?? true,
                    AllowPointerLock: node.ExplorationStarterPointSettings.AllowPointerLock ?? true,
                    MoveForwardKey: node.ExplorationStarterPointSettings.MoveForwardKey,
                    MoveBackwardKey: node.ExplorationStarterPointSettings.MoveBackwardKey,
                    MoveLeftKey: node.ExplorationStarterPointSettings.MoveLeftKey,
                    MoveRightKey: node.ExplorationStarterPointSettings.MoveRightKey),
            IsLocked: node.IsLocked,
            IsVisible: node.IsVisible,
            IsWireframe: node.IsWireframe ?? false,
            IsPhysicsEnabled: node.IsPhysicsEnabled ?? false,
            PhysicsConfig: MapPhysicsConfig(node.PhysicsConfig),
            Highlight: MapHighlight(node.Highlight),
            Cutaway: MapCutaway(node.Cutaway),
            ObjectPath: MapObjectPath(node.ObjectPath),
            ProximitySensors: MapProximitySensors(node.ProximitySensors),
            Material: MapNodeMaterial(node.Material),
            SubSceneSourceSceneId: node.SubSceneSourceSceneId,
            SubSceneSourcePanelId: node.SubSceneSourcePanelId,
            SubSceneSourceName: node.SubSceneSourceName,
            AudioEmitterSettings: node.AudioEmitterSettings is null
                ? null
                : new SceneAudioEmitterSettings(
                    Enabled: node.AudioEmitterSettings.Enabled ?? true,
                    AudioAssetId: node.AudioEmitterSettings.AudioAssetId,
                    AudioAssetName: node.AudioEmitterSettings.AudioAssetName,
                    Volume: node.AudioEmitterSettings.Volume ?? 0.8f,
                    Loop: node.AudioEmitterSettings.Loop ?? true,
                    MinDistance: node.AudioEmitterSettings.MinDistance ?? 1.5f,
                    MaxDistance: node.AudioEmitterSettings.MaxDistance ?? 1000f,
                    RolloffMode: node.AudioEmitterSettings.RolloffMode ?? "Linear",
                    TargetMode: node.AudioEmitterSettings.TargetMode ?? "Camera",
                    AutoPlay: node.AudioEmitterSettings.AutoPlay ?? true,
                    DebugDrawRange: node.AudioEmitterSettings.DebugDrawRange ?? true),
            Sprite2DSettings: node.Sprite2DSettings is null
                ? null
                : new Sprite2DSettings(
                    InitialAnimation: node.Sprite2DSettings.InitialAnimation,
                    Billboard3D: node.Sprite2DSettings.Billboard3D ?? true,
                    FlipX: node.Sprite2DSettings.FlipX ?? false,
                    AutoFlipByDirection: node.Sprite2DSettings.AutoFlipByDirection ?? false,
                    StateMachineEnabled: node.Sprite2DSettings.StateMachineEnabled ?? true,
                    StateMachineInitialState: node.Sprite2DSettings.StateMachineInitialState,
                    StateMachineParams: node.Sprite2DSettings.StateMachineParams?.ToDictionary(
                        entry => entry.Key,
                        entry => new SpriteStateValue(entry.Value.BooleanValue, entry.Value.NumberValue))),
            ExpressionBlendWeight: node.ExpressionBlendWeight ?? 1f,
            VirtualCameraSettings: node.VirtualCameraSettings is null
                ? null
                : new SceneVirtualCameraSettings(
                    FieldOfView: node.VirtualCameraSettings.FieldOfView ?? 50f,
                    NearClipPlane: node.VirtualCameraSettings.NearClipPlane ?? 0.01f,
                    FarClipPlane: node.VirtualCameraSettings.FarClipPlane ?? 500f,
                    DepthOfFieldEnabled: node.VirtualCameraSettings.DepthOfFieldEnabled ?? false,
                    FocusDistance: node.VirtualCameraSettings.FocusDistance ?? 5f,
                    Aperture: node.VirtualCameraSettings.Aperture ?? 2.8f,
                    BackgroundColorHex: node.VirtualCameraSettings.BackgroundColorHex),
            CustomExpressions: MapCustomExpressions(node.CustomExpressions),
            RalbetixProps: MapRalbetixProps(node.RalbetixProps));
    }

    private static SceneNodeId ParseSceneNodeId(string value)
        => new SceneNodeId(Guid.Parse(value));

    private static IReadOnlyList<BootstrapSceneGroupDefinition> MapSceneGroups(SceneGroupDocumentDto[]? groups)
        => (groups ?? Array.Empty<SceneGroupDocumentDto>())
            .Where(static group => Guid.TryParse(group.GroupId, out _) && !string.IsNullOrWhiteSpace(group.Name))
            .Select(group => new BootstrapSceneGroupDefinition(
                GroupId: new SceneNodeGroupId(Guid.Parse(group.GroupId)),
                Name: group.Name.Trim(),
                MemberNodeIds: (group.MemberNodeIds ?? Array.Empty<string>())
                    .Where(static value => Guid.TryParse(value, out _))
                    .Select(static value => new SceneNodeId(Guid.Parse(value)))
                    .ToList(),
                Pivot: group.Pivot is null ? null : new Vector3Value(group.Pivot.X, group.Pivot.Y, group.Pivot.Z),
                ObjectPath: MapObjectPath(group.ObjectPath)))
            .ToArray();

    private static ScenePathKeyframe MapScenePathKeyframe(ScenePathKeyframeDto keyframe)
    {
        return new ScenePathKeyframe(
            KeyframeId: string.IsNullOrWhiteSpace(keyframe.KeyframeId) ? Guid.NewGuid().ToString("N") : keyframe.KeyframeId.Trim(),
            Name: string.IsNullOrWhiteSpace(keyframe.Name) ? "Punto" : keyframe.Name.Trim(),
            Zoom: keyframe.Zoom,
            Rotation: keyframe.Rotation,
            Height: keyframe.Height,
            Distance: keyframe.Distance,
            Perspective: keyframe.Perspective,
            CameraTarget: new Vector3Value(
                x: keyframe.TargetX ?? 0f,
                y: keyframe.TargetY ?? 1.25f,
                z: keyframe.TargetZ ?? 0f),
            HoldDurationSeconds: keyframe.HoldDurationSeconds ?? 1f,
            CaptionTitle: keyframe.CaptionTitle,
            CaptionText: keyframe.CaptionText,
            CaptionStyle: ParseScenePathTextStyle(keyframe.CaptionStyle),
            CaptionTargetNodeId: TryParseSceneNodeId(keyframe.CaptionTargetNodeId),
            CaptionSpeechEnabled: keyframe.CaptionSpeechEnabled ?? false,
            CaptionSpeechRate: keyframe.CaptionSpeechRate ?? 2f,
            CaptionSpeechPitch: keyframe.CaptionSpeechPitch ?? 1f,
            CaptionSpeechVoiceName: keyframe.CaptionSpeechVoiceName);
    }

    private static bool IsRenderableTimelineClip(SceneTimelineClipDto clip)
        => !string.Equals(clip.ClipType, "NodeAnnotation", StringComparison.OrdinalIgnoreCase);

    private static bool IsMappableFormSlot(FormSlotDto slot)
        => !string.IsNullOrWhiteSpace(slot.Id) && !string.IsNullOrWhiteSpace(slot.MeshName);

    private static FormSlotDefinition MapLayoutFormSlot(FormSlotDto slot)
    {
        return new FormSlotDefinition(
            SlotId: slot.Id.Trim(),
            DisplayName: string.IsNullOrWhiteSpace(slot.Name) ? slot.Id.Trim() : slot.Name.Trim(),
            MeshName: slot.MeshName.Trim(),
            BoundsMin: new Vector3Value(slot.BoundsMinX, slot.BoundsMinY, slot.BoundsMinZ ),
            BoundsMax: new Vector3Value(slot.BoundsMaxX, slot.BoundsMaxY, slot.BoundsMaxZ),
            Width: slot.Width ?? 800,
            Height: slot.Height ?? 600,
            InteractionMode: ParseFormSlotInteractionMode(slot.InteractionMode),
            UpdateFrequencyHz: slot.UpdateFrequencyHz ?? 15,
            Description: slot.Description,
            BezelMesh: slot.BezelMesh,
            Hints: slot.Hints is null
                ? null
                : new FormSlotVsHints(slot.Hints.SuggestedFormType, slot.Hints.Category, slot.Hints.Priority ?? 0)
        );
    }
}
