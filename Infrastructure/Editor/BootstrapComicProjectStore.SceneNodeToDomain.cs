using System.Linq;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Maps one persisted node DTO to a bootstrap node definition. Guid.Parse throws on a missing
    /// or non-GUID NodeId, so a single bad node makes the whole mapping fail. Optional settings
    /// blocks that are absent stay null. Missing scalars inside a present block get fixed defaults.
    /// </summary>
    private static BootstrapSceneNodeDefinition MapSceneNode(SceneNodeDto node)
    {
        // A null or blank Name becomes "Node"; other names are trimmed. Light colour falls back to
        // "#ffd166" when blank, but water colour falls back only when null, so a whitespace water
        // colour passes through unchanged. Only the exact, case-sensitive "WalkerFPS" selects the
        // walker controller; null, "walkerfps" or any other text gives FreeCamera. Pose bone names
        // are passed through untrimmed here, unlike timeline clips, which default blank names to
        // "bone". A missing adjustment list becomes an empty list, while a missing
        // StateMachineParams map stays null.
        return new BootstrapSceneNodeDefinition(
            NodeId: new SceneNodeId(Guid.Parse(node.NodeId)),
            Name: node.Name?.Trim() is { Length: > 0 } nodeName ? nodeName : "Node",
            Kind: ParseNodeKind(node.Kind),
            Transform: MapTransform(node.Transform),
            AssetReference: MapAssetReference(node.AssetReference),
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
                    colorHex: string.IsNullOrWhiteSpace(node.LightSettings.ColorHex) ? "#ffd166" : node.LightSettings.ColorHex,
                    intensity: node.LightSettings.Intensity ?? 3f,
                    range: node.LightSettings.Range ?? 9f,
                    castShadows: node.LightSettings.CastShadows ?? true,
                    effectPreset: ParseSceneLightEffectPreset(node.LightSettings.EffectPreset),
                    animationPreset: node.LightSettings.AnimationPreset,
                    animationSpeed: node.LightSettings.AnimationSpeed ?? 1f,
                    showBeam: node.LightSettings.ShowBeam ?? false,
                    beamOpacity: node.LightSettings.BeamOpacity ?? 0.25f),
            EmitterSettings: node.EmitterSettings is null
                ? null
                : new SceneEmitterSettings(
                    enabled: node.EmitterSettings.Enabled ?? true,
                    mode: node.EmitterSettings.Mode ?? "Visual",
                    shape: node.EmitterSettings.Shape ?? "Point",
                    pattern: node.EmitterSettings.Pattern ?? "Continuous",
                    payloadType: node.EmitterSettings.PayloadType ?? "SpriteParticle",
                    payloadSourceId: node.EmitterSettings.PayloadSourceId,
                    payloadSourceName: node.EmitterSettings.PayloadSourceName,
                    emissionRate: node.EmitterSettings.EmissionRate ?? 16f,
                    burstCount: node.EmitterSettings.BurstCount ?? 12,
                    maxAliveCount: node.EmitterSettings.MaxAliveCount ?? 64,
                    speedMin: node.EmitterSettings.SpeedMin ?? 1.2f,
                    speedMax: node.EmitterSettings.SpeedMax ?? 2.4f,
                    spreadAngleDeg: node.EmitterSettings.SpreadAngleDeg ?? 18f,
                    lifetimeMinSeconds: node.EmitterSettings.LifetimeMinSeconds ?? 0.8f,
                    lifetimeMaxSeconds: node.EmitterSettings.LifetimeMaxSeconds ?? 1.6f,
                    gravityMode: node.EmitterSettings.GravityMode ?? "None",
                    gravityScale: node.EmitterSettings.GravityScale ?? 1f,
                    collisionMode: node.EmitterSettings.CollisionMode ?? "None",
                    debugDrawShape: node.EmitterSettings.DebugDrawShape ?? true),
            WaterSurfaceSettings: node.WaterSurfaceSettings is null
                ? null
                : new SceneWaterSurfaceSettings(
                    colorHex: node.WaterSurfaceSettings.ColorHex ?? "#4eb6ff",
                    opacity: node.WaterSurfaceSettings.Opacity ?? 0.84f,
                    width: node.WaterSurfaceSettings.Width ?? 3.4f,
                    depth: node.WaterSurfaceSettings.Depth ?? 3.4f,
                    waveHeight: node.WaterSurfaceSettings.WaveHeight ?? 0.08f,
                    waveSpeed: node.WaterSurfaceSettings.WaveSpeed ?? 1.1f,
                    foamAmount: node.WaterSurfaceSettings.FoamAmount ?? 0.22f,
                    debugDrawBounds: node.WaterSurfaceSettings.DebugDrawBounds ?? true),
            ExplorationStarterPointSettings: node.ExplorationStarterPointSettings is null
                ? null
                : new ExplorationStarterPointSettings(
                    controllerMode: (node.ExplorationStarterPointSettings.ControllerMode ?? "FreeCamera") == "WalkerFPS"
                        ? ExplorationControllerMode.WalkerFPS
                        : ExplorationControllerMode.FreeCamera,
                    moveSpeed: node.ExplorationStarterPointSettings.MoveSpeed ?? 6f,
                    turnSpeed: node.ExplorationStarterPointSettings.TurnSpeed ?? 3f,
                    lookSensitivity: node.ExplorationStarterPointSettings.LookSensitivity ?? 0.002f,
                    gravityEnabled: node.ExplorationStarterPointSettings.GravityEnabled ?? false,
                    jumpEnabled: node.ExplorationStarterPointSettings.JumpEnabled ?? false,
                    allowMouseLook: node.ExplorationStarterPointSettings.AllowMouseLook ?? true,
                    allowArrowMovement: node.ExplorationStarterPointSettings.AllowArrowMovement ?? true,
                    allowPointerLock: node.ExplorationStarterPointSettings.AllowPointerLock ?? true,
                    moveForwardKey: node.ExplorationStarterPointSettings.MoveForwardKey,
                    moveBackwardKey: node.ExplorationStarterPointSettings.MoveBackwardKey,
                    moveLeftKey: node.ExplorationStarterPointSettings.MoveLeftKey,
                    moveRightKey: node.ExplorationStarterPointSettings.MoveRightKey),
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
                    enabled: node.AudioEmitterSettings.Enabled ?? true,
                    audioAssetId: node.AudioEmitterSettings.AudioAssetId,
                    audioAssetName: node.AudioEmitterSettings.AudioAssetName,
                    volume: node.AudioEmitterSettings.Volume ?? 0.8f,
                    loop: node.AudioEmitterSettings.Loop ?? true,
                    minDistance: node.AudioEmitterSettings.MinDistance ?? 1.5f,
                    maxDistance: node.AudioEmitterSettings.MaxDistance ?? 1000f,
                    rolloffMode: node.AudioEmitterSettings.RolloffMode ?? "Linear",
                    targetMode: node.AudioEmitterSettings.TargetMode ?? "Camera",
                    autoPlay: node.AudioEmitterSettings.AutoPlay ?? true,
                    debugDrawRange: node.AudioEmitterSettings.DebugDrawRange ?? true),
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
                    fieldOfView: node.VirtualCameraSettings.FieldOfView ?? 50f,
                    nearClipPlane: node.VirtualCameraSettings.NearClipPlane ?? 0.01f,
                    farClipPlane: node.VirtualCameraSettings.FarClipPlane ?? 500f,
                    depthOfFieldEnabled: node.VirtualCameraSettings.DepthOfFieldEnabled ?? false,
                    focusDistance: node.VirtualCameraSettings.FocusDistance ?? 5f,
                    aperture: node.VirtualCameraSettings.Aperture ?? 2.8f,
                    backgroundColorHex: node.VirtualCameraSettings.BackgroundColorHex),
            CustomExpressions: MapCustomExpressions(node.CustomExpressions),
            RalbetixProps: MapRalbetixProps(node.RalbetixProps));
    }

    /// <summary>
    /// Throws for null or non-GUID input, so callers must pass a value known to be a GUID string.
    /// </summary>
    private static SceneNodeId ParseSceneNodeId(string value)
        => new SceneNodeId(Guid.Parse(value));

    /// <summary>
    /// A null array yields an empty result. A group is dropped without error when its GroupId is
    /// not a GUID or its Name is blank. Member ids that fail to parse are dropped one by one, so
    /// the group itself is kept. Duplicate member ids are kept as given, and a missing pivot stays
    /// null.
    /// </summary>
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

    /// <summary>
    /// A blank KeyframeId gets a new 32-hex-digit GUID ("N" format, no hyphens). Each load of such
    /// a keyframe therefore produces a different id until it is saved back. A blank name becomes
    /// "Punto". The default target (0, 1.25, 0) is the same one timeline camera frames use.
    /// </summary>
    private static ScenePathKeyframe MapScenePathKeyframe(ScenePathKeyframeDto keyframe)
    {
        return new ScenePathKeyframe(
            keyframeId: string.IsNullOrWhiteSpace(keyframe.KeyframeId) ? Guid.NewGuid().ToString("N") : keyframe.KeyframeId.Trim(),
            name: string.IsNullOrWhiteSpace(keyframe.Name) ? "Punto" : keyframe.Name.Trim(),
            zoom: keyframe.Zoom,
            rotation: keyframe.Rotation,
            height: keyframe.Height,
            distance: keyframe.Distance,
            perspective: keyframe.Perspective,
            target: new Vector3Value(
                x: keyframe.TargetX ?? 0f,
                y: keyframe.TargetY ?? 1.25f,
                z: keyframe.TargetZ ?? 0f),
            holdDurationSeconds: keyframe.HoldDurationSeconds ?? 1f,
            captionTitle: keyframe.CaptionTitle,
            captionText: keyframe.CaptionText,
            captionStyle: ParseScenePathTextStyle(keyframe.CaptionStyle),
            captionTargetNodeId: TryParseSceneNodeId(keyframe.CaptionTargetNodeId),
            captionSpeechEnabled: keyframe.CaptionSpeechEnabled ?? false,
            captionSpeechRate: keyframe.CaptionSpeechRate ?? 2f,
            captionSpeechPitch: keyframe.CaptionSpeechPitch ?? 1f,
            captionSpeechVoiceName: keyframe.CaptionSpeechVoiceName);
    }

    /// <summary>
    /// Only "NodeAnnotation" clips, matched case-insensitively, are excluded. A null or unknown
    /// ClipType still counts as renderable.
    /// </summary>
    private static bool IsRenderableTimelineClip(SceneTimelineClipDto clip)
        => !string.Equals(clip.ClipType, "NodeAnnotation", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// MapLayoutFormSlot trims Id and MeshName without null checks, so slots must pass this filter
    /// before being mapped.
    /// </summary>
    private static bool IsMappableFormSlot(FormSlotDto slot)
        => !string.IsNullOrWhiteSpace(slot.Id) && !string.IsNullOrWhiteSpace(slot.MeshName);

    /// <summary>
    /// A blank name falls back to the trimmed Id. Missing size defaults to 800×600 and missing
    /// update rate to 15 Hz. Bounds are copied as given, with no check that min ≤ max.
    /// </summary>
    private static FormSlotDefinition MapLayoutFormSlot(FormSlotDto slot)
    {
        return new FormSlotDefinition(
            id: slot.Id.Trim(),
            name: string.IsNullOrWhiteSpace(slot.Name) ? slot.Id.Trim() : slot.Name.Trim(),
            meshName: slot.MeshName.Trim(),
            boundsMin: new Vector3Value(slot.BoundsMinX, slot.BoundsMinY, slot.BoundsMinZ ),
            boundsMax: new Vector3Value(slot.BoundsMaxX, slot.BoundsMaxY, slot.BoundsMaxZ),
            width: slot.Width ?? 800,
            height: slot.Height ?? 600,
            interactionMode: ParseFormSlotInteractionMode(slot.InteractionMode),
            updateFrequencyHz: slot.UpdateFrequencyHz ?? 15,
            description: slot.Description,
            bezelMesh: slot.BezelMesh,
            hints: slot.Hints is null
                ? null
                : new FormSlotVsHints(slot.Hints.SuggestedFormType, slot.Hints.Category, slot.Hints.Priority ?? 0)
        );
    }
}
