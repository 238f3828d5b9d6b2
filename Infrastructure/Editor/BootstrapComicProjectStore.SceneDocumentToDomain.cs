/*
 * Converts one stored scene document, plus the panel that owns it, into the domain scene
 * definition the bootstrap project store builds on. A single static method walks the document from
 * top to bottom. It first fills in a default composition and camera when those are absent. It then
 * maps nodes, selection, groups and form slots, then the composition scalars, path keyframes and
 * timeline clips, and finally assembles everything in one constructor call. Most optional fields
 * fall back to fixed defaults one field at a time. Nested structures are handed to Map*, Parse*
 * and TryParse* helpers of the same partial class, and no state is kept between calls.
 */
using System.Text.Json;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SystemPath = System.IO.Path;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Builds the definition only from its two arguments, and the panel is read for just three
    /// things: the reusable-template flag, the template name and the fallback title. Malformed ids
    /// are handled in two ways. Guid.Parse on SceneId, any node's NodeId or any SelectedNodeIds
    /// entry throws FormatException and aborts the whole mapping. Bad group ids and group member
    /// ids are instead filtered out quietly.
    /// </summary>
    private static BootstrapSceneDefinition MapSceneDefinition(PagePanelDto panelDocument, SceneDocumentDto sceneDocument)
    {
        // A document saved without a composition gets this full default, so every later read of
        // composition can assume a non-null object. It copies the panel's template flag and name,
        // so a missing composition still keeps the panel's template state. The first five
        // positional numbers (1, 0, 1.6, 5.4, 50) are the same values the timeline camera frames
        // below use as their Zoom, Rotation, Height, Distance and Perspective fallbacks.
        var composition = sceneDocument.Composition ?? new SceneCompositionDto(
            1.0f,
            0f,
            1.6f,
            5.4f,
            50f,
            "Perspective",
            "Cover",
            BackgroundAssetId: null, BackgroundMusicAssetId: null, TargetX: null, TargetY: null, TargetZ: null, MotionTargetNodeId: null,
            BackgroundMusicVolume: 0.28f,
            BackgroundMusicLoop: true,
            PresentationMode: "Static",
            MotionPreset: "None",
            MotionDurationSeconds: 2.5f,
            PathTransitionSeconds: 1.4f,
            PathKeyframes: [],
            Timeline: new SceneTimelineDto(6f, []),
            IsReusableTemplate: panelDocument.IsReusableTemplate,
            ReusableTemplateName: panelDocument.ReusableTemplateName);
        // The composition value wins and the panel value is used only when the composition's is
        // null, with false as the last resort. Example: a composition with IsReusableTemplate null
        // on a panel marked true gives true, and a composition set to false gives false whatever
        // the panel says.
        var isReusableTemplate = composition.IsReusableTemplate ?? panelDocument.IsReusableTemplate ?? false;
        // The name has no final fallback, so it stays null when neither the composition nor the
        // panel supplies one.
        var reusableTemplateName = composition.ReusableTemplateName ?? panelDocument.ReusableTemplateName;
        // The default camera sits at (0, 1.5, 5) with an identity rotation and unit scale. Its
        // three trailing numbers are later read back as FieldOfView, NearClipPlane and
        // FarClipPlane when cameraState is built.
        var camera = sceneDocument.Camera ?? new CameraDto(
            new TransformDto(
                new Vector3Dto(0.0f, 1.5f, 5.0f),
                new QuaternionDto(0f, 0f, 0f, 1f),
                new Vector3Dto(1f, 1f, 1f)),
            50f,
            0.1f,
            1000f);

        // Each node maps to exactly one node definition, in document order. A null node list
        // becomes an empty one, and no node is filtered out.
        var nodes = (sceneDocument.Nodes ?? [])
            .Select(node =>
            {
                // There is no TryParse guard here, unlike groups, so a node id that is not a GUID
                // throws and stops the whole scene from loading.
                var nodeId = new SceneNodeId(Guid.Parse(node.NodeId));
                var name = node.Name?.Trim();
                // Example: "  Hero " becomes "Hero", while null, "" or "   " (which trims to
                // empty) become "Node".
                var nodeName = string.IsNullOrWhiteSpace(name) ? "Node" : name;
                // The kind string and the optional asset ids and references are interpreted by
                // helpers of this class. A node missing them still maps, with whatever those
                // helpers return for null.
                var nodeKind = ParseNodeKind(node.Kind);
                var transform = MapTransform(node.Transform);
                var assetRef = MapAssetReference(node.AssetReference);
                var poseAssetId = TryParseAssetId(node.PoseAssetId);
                // A blank expression key is normalised to null, so later code never sees an empty
                // or whitespace-only key.
                var expressionKey = string.IsNullOrWhiteSpace(node.ExpressionKey) ? null : node.ExpressionKey.Trim();
                var animationAssetId = TryParseAssetId(node.AnimationAssetId);
                var animationNormalizedTime = node.AnimationNormalizedTime;
                var animationRepeatCount = node.AnimationRepeatCount;
                var isAnimationPlaying = node.IsAnimationPlaying;
                // Bone adjustments are copied without touching the bone names. This differs from
                // timeline clips below, where a blank bone name becomes "bone".
                var poseBoneAdjustments = (node.PoseBoneAdjustments ?? [])
                    .Select(adjustment => new PoseBoneAdjustment(
                        adjustment.BoneName,
                        adjustment.RotationX,
                        adjustment.RotationY,
                        adjustment.RotationZ))
                    .ToList();
                // A null LightSettings means the node has no light. When it is present, each
                // missing field is replaced on its own. The colour falls back on
                // IsNullOrWhiteSpace, so an empty string also becomes "#ffd166". AnimationPreset
                // passes through unchanged, even when null.
                var lightSettings = node.LightSettings is null
                    ? null
                    : new SceneLightSettings(
                        string.IsNullOrWhiteSpace(node.LightSettings.ColorHex) ? "#ffd166" : node.LightSettings.ColorHex,
                        node.LightSettings.Intensity ?? 3.0f,
                        node.LightSettings.Range ?? 9.0f,
                        node.LightSettings.CastShadows ?? true,
                        ParseSceneLightEffectPreset(node.LightSettings.EffectPreset),
                        node.LightSettings.AnimationPreset,
                        node.LightSettings.AnimationSpeed ?? 1.0f,
                        node.LightSettings.ShowBeam ?? false,
                        node.LightSettings.BeamOpacity ?? 0.25f);
                // Only null fields get defaults here (rate 16, burst 12, up to 64 alive, speed
                // 1.2–2.4, lifetime 0.8–1.6 s). Empty strings are kept as they are. Min and max
                // pairs are not checked against each other, so a stored SpeedMin above SpeedMax is
                // carried over as it is.
                var emitterSettings = node.EmitterSettings is null
                    ? null
                    : new SceneEmitterSettings(
                        node.EmitterSettings.Enabled ?? true,
                        node.EmitterSettings.Mode ?? "Visual",
                        node.EmitterSettings.Shape ?? "Point",
                        node.EmitterSettings.Pattern ?? "Continuous",
                        node.EmitterSettings.PayloadType ?? "SpriteParticle",
                        node.EmitterSettings.PayloadSourceId,
                        node.EmitterSettings.PayloadSourceName,
                        node.EmitterSettings.EmissionRate ?? 16f,
                        node.EmitterSettings.BurstCount ?? 12,
                        node.EmitterSettings.MaxAliveCount ?? 64,
                        node.EmitterSettings.SpeedMin ?? 1.2f,
                        node.EmitterSettings.SpeedMax ?? 2.4f,
                        node.EmitterSettings.SpreadAngleDeg ?? 18f,
                        node.EmitterSettings.LifetimeMinSeconds ?? 0.8f,
                        node.EmitterSettings.LifetimeMaxSeconds ?? 1.6f,
                        node.EmitterSettings.GravityMode ?? "None",
                        node.EmitterSettings.GravityScale ?? 1f,
                        node.EmitterSettings.CollisionMode ?? "None",
                        node.EmitterSettings.DebugDrawShape ?? true);
                // Unlike the light colour, this colour uses ?? only, so an empty-string ColorHex
                // is kept rather than replaced with "#4eb6ff".
                var waterSurfaceSettings = node.WaterSurfaceSettings is null
                    ? null
                    : new SceneWaterSurfaceSettings(
                        node.WaterSurfaceSettings.ColorHex ?? "#4eb6ff",
                        node.WaterSurfaceSettings.Opacity ?? 0.84f,
                        node.WaterSurfaceSettings.Width ?? 3.4f,
                        node.WaterSurfaceSettings.Depth ?? 3.4f,
                        node.WaterSurfaceSettings.WaveHeight ?? 0.08f,
                        node.WaterSurfaceSettings.WaveSpeed ?? 1.1f,
                        node.WaterSurfaceSettings.FoamAmount ?? 0.22f,
                        node.WaterSurfaceSettings.DebugDrawBounds ?? true);
                // The controller mode is WalkerFps only for an exact, case-sensitive "WalkerFPS".
                // Null, "walkerfps" or any other text gives FreeCamera. The four movement keys
                // pass through unchanged, and may be null.
                var explorationStarterPointSettings = node.ExplorationStarterPointSettings is null
                    ? null
                    : new ExplorationStarterPointSettings(
                        node.ExplorationStarterPointSettings.ControllerMode == "WalkerFPS"
                            ? ExplorationControllerMode.WalkerFps
                            : ExplorationControllerMode.FreeCamera,
                        node.ExplorationStarterPointSettings.MoveSpeed ?? 6f,
                        node.ExplorationStarterPointSettings.TurnSpeed ?? 3f,
                        node.ExplorationStarterPointSettings.LookSensitivity ?? 0.002f,
                        node.ExplorationStarterPointSettings.GravityEnabled ?? false,
                        node.ExplorationStarterPointSettings.JumpEnabled ?? false,
                        node.ExplorationStarterPointSettings.AllowMouseLook ?? true,
                        node.ExplorationStarterPointSettings.AllowArrowMovement ?? true,
                        node.ExplorationStarterPointSettings.AllowPointerLock ?? true,
                        node.ExplorationStarterPointSettings.MoveForwardKey,
                        node.ExplorationStarterPointSettings.MoveBackwardKey,
                        node.ExplorationStarterPointSettings.MoveLeftKey,
                        node.ExplorationStarterPointSettings.MoveRightKey);
                // Lock and visibility are taken as stored with no fallback here, while wireframe
                // and physics default to false when absent.
                var isLocked = node.IsLocked;
                var isVisible = node.IsVisible;
                var isWireframe = node.IsWireframe ?? false;
                var isPhysicsEnabled = node.IsPhysicsEnabled ?? false;
                // Physics, highlight, cutaway, object path, proximity sensors and material are
                // each delegated to a same-class helper that receives the possibly-null DTO
                // directly.
                var physicsConfig = MapPhysicsConfig(node.PhysicsConfig);
                var highlight = MapHighlight(node.Highlight);
                var cutaway = MapCutaway(node.Cutaway);
                var objectPath = MapObjectPath(node.ObjectPath);
                var proximitySensors = MapProximitySensors(node.ProximitySensors);
                var material = MapNodeMaterial(node.Material);
                // The sub-scene source ids and name are copied as stored, without parsing or
                // validation.
                var subSceneSourceSceneId = node.SubSceneSourceSceneId;
                var subSceneSourcePanelId = node.SubSceneSourcePanelId;
                var subSceneSourceName = node.SubSceneSourceName;
                // A null AudioEmitterSettings means no audio emitter. Otherwise each null field
                // gets its own default: volume 0.8, looping, audible from 1.5 to 1000, linear
                // rolloff, targeting the camera, and auto-play on.
                var audioEmitterSettings = node.AudioEmitterSettings is null
                    ? null
                    : new SceneAudioEmitterSettings(
                        node.AudioEmitterSettings.Enabled ?? true,
                        node.AudioEmitterSettings.AudioAssetId,
                        node.AudioEmitterSettings.AudioAssetName,
                        node.AudioEmitterSettings.Volume ?? 0.8f,
                        node.AudioEmitterSettings.Loop ?? true,
                        node.AudioEmitterSettings.MinDistance ?? 1.5f,
                        node.AudioEmitterSettings.MaxDistance ?? 1000f,
                        node.AudioEmitterSettings.RolloffMode ?? "Linear",
                        node.AudioEmitterSettings.TargetMode ?? "Camera",
                        node.AudioEmitterSettings.AutoPlay ?? true,
                        node.AudioEmitterSettings.DebugDrawRange ?? true);
                // A null StateMachineParams stays null rather than becoming an empty dictionary.
                // Each entry's value is split into its boolean and number parts, with the key
                // kept.
                var sprite2DSettings = node.Sprite2DSettings is null
                    ? null
                    : new Sprite2DSettings(
                        node.Sprite2DSettings.InitialAnimation,
                        node.Sprite2DSettings.Billboard3D ?? true,
                        node.Sprite2DSettings.FlipX ?? false,
                        node.Sprite2DSettings.AutoFlipByDirection ?? false,
                        node.Sprite2DSettings.StateMachineEnabled ?? true,
                        node.Sprite2DSettings.StateMachineInitialState,
                        node.Sprite2DSettings.StateMachineParams is null
                            ? null
                            : node.Sprite2DSettings.StateMachineParams.ToDictionary(
                                entry => entry.Key,
                                entry => new SpriteStateValue(entry.Value.BooleanValue, entry.Value.NumberValue)));

                // The arguments are positional, so their order must match the node definition's
                // constructor exactly. The last four are built inline: blend weight (default 1.0),
                // optional virtual camera, custom expressions and the RalbetixProps helper result.
                return new BootstrapSceneNodeDefinition(
                    nodeId,
                    nodeName,
                    nodeKind,
                    transform,
                    assetRef,
                    poseAssetId,
                    expressionKey,
                    animationAssetId,
                    animationNormalizedTime,
                    animationRepeatCount,
                    isAnimationPlaying,
                    poseBoneAdjustments,
                    lightSettings,
                    emitterSettings,
                    waterSurfaceSettings,
                    explorationStarterPointSettings,
                    isLocked,
                    isVisible,
                    isWireframe,
                    isPhysicsEnabled,
                    physicsConfig,
                    highlight,
                    cutaway,
                    objectPath,
                    proximitySensors,
                    material,
                    subSceneSourceSceneId,
                    subSceneSourcePanelId,
                    subSceneSourceName,
                    audioEmitterSettings,
                    sprite2DSettings,
                    node.ExpressionBlendWeight ?? 1.0f,
                    node.VirtualCameraSettings is null
                        ? null
                        : new SceneVirtualCameraSettings(
                            node.VirtualCameraSettings.FieldOfView ?? 50f,
                            node.VirtualCameraSettings.NearClipPlane ?? 0.01f,
                            node.VirtualCameraSettings.FarClipPlane ?? 500f,
                            node.VirtualCameraSettings.DepthOfFieldEnabled ?? false,
                            node.VirtualCameraSettings.FocusDistance ?? 5f,
                            node.VirtualCameraSettings.Aperture ?? 2.8f,
                            node.VirtualCameraSettings.BackgroundColorHex),
                    MapCustomExpressions(node.CustomExpressions),
                    MapRalbetixProps(node.RalbetixProps));
            })
            .ToList();

        // Selected ids are parsed strictly, so one invalid entry throws. They are not checked
        // against the mapped nodes, and duplicates are kept.
        var selectedNodeIds = (sceneDocument.SelectedNodeIds ?? [])
            .Select(value => new SceneNodeId(Guid.Parse(value)))
            .ToList();

        // Groups with a non-GUID id or a blank name are dropped, so the Guid.Parse on the next
        // line cannot fail. Member ids that do not parse are skipped one at a time. Example:
        // ["abc", a valid GUID] keeps only the GUID member.
        var groups = (sceneDocument.Groups ?? [])
            .Where(group => Guid.TryParse(group.GroupId, out _) && !string.IsNullOrWhiteSpace(group.Name))
            .Select(group => new BootstrapSceneGroupDefinition(
                new SceneNodeGroupId(Guid.Parse(group.GroupId)),
                group.Name.Trim(),
                (group.MemberNodeIds ?? [])
                    .Where(value => Guid.TryParse(value, out _))
                    .Select(value => new SceneNodeId(Guid.Parse(value)))
                    .ToList(),
                group.Pivot is null
                    ? null
                    : new Vector3Value(group.Pivot.X, group.Pivot.Y, group.Pivot.Z),
                MapObjectPath(group.ObjectPath)))
            .ToList();

        // A slot needs both Id and MeshName to survive. Name falls back to the trimmed Id, so Id "
        // tv1 " with no Name gives "tv1" for both. Missing width, height, update rate and hint
        // priority become 800, 600, 15 Hz and 0.
        var formSlots = (sceneDocument.FormSlots ?? [])
            .Where(slot => !string.IsNullOrWhiteSpace(slot.Id) && !string.IsNullOrWhiteSpace(slot.MeshName))
            .Select(slot => new FormSlotDefinition(
                slot.Id.Trim(),
                string.IsNullOrWhiteSpace(slot.Name) ? slot.Id.Trim() : slot.Name.Trim(),
                slot.MeshName.Trim(),
                new Vector3Value(slot.BoundsMinX, slot.BoundsMinY, slot.BoundsMinZ),
                new Vector3Value(slot.BoundsMaxX, slot.BoundsMaxY, slot.BoundsMaxZ),
                slot.Width ?? 800,
                slot.Height ?? 600,
                ParseFormSlotInteractionMode(slot.InteractionMode),
                slot.UpdateFrequencyHz ?? 15,
                slot.Description,
                slot.BezelMesh,
                slot.Hints is null
                    ? null
                    : new FormSlotVsHints(
                        slot.Hints.SuggestedFormType,
                        slot.Hints.Category,
                        slot.Hints.Priority ?? 0)))
            .ToList();

        // Like node ids, the scene id is parsed strictly, and a malformed value throws.
        var sceneId = new SceneId(Guid.Parse(sceneDocument.SceneId));
        // The panel title is used untrimmed as the fallback, while a scene's own display name is
        // trimmed.
        var displayName = string.IsNullOrWhiteSpace(sceneDocument.DisplayName) ? panelDocument.Title : sceneDocument.DisplayName.Trim();
        var cameraState = new CameraState(
            MapTransform(camera.Transform),
            camera.FieldOfView,
            camera.NearClipPlane,
            camera.FarClipPlane);
        // These five composition values are copied with no fallback, so they come straight from
        // the stored or default composition.
        var zoom = composition.Zoom;
        var rotation = composition.Rotation;
        var height = composition.Height;
        var distance = composition.Distance;
        var perspective = composition.Perspective;
        var projectionMode = ParseProjectionMode(composition.ProjectionMode);
        var backgroundFitMode = ParseBackgroundFitMode(composition.BackgroundFitMode);
        var backgroundAssetId = TryParseAssetId(composition.BackgroundAssetId);
        var backgroundMusicAssetId = TryParseAssetId(composition.BackgroundMusicAssetId);
        // Volume 0.28 and looping match the default composition, so a partly filled composition
        // ends up with the same music behaviour as a missing one.
        var backgroundMusicVolume = composition.BackgroundMusicVolume ?? 0.28f;
        var backgroundMusicLoop = composition.BackgroundMusicLoop ?? true;
        // The target is set only when all three coordinates are present. Example: X=1, Y=2 with Z
        // missing yields no target at all, not (1, 2, 0).
        var target = composition.TargetX is not null && composition.TargetY is not null && composition.TargetZ is not null
            ? new Vector3Value(composition.TargetX.Value, composition.TargetY.Value, composition.TargetZ.Value)
            : (Vector3Value?)null;
        var presentationMode = ParsePresentationMode(composition.PresentationMode);
        var motionPreset = ParseCameraMotionPreset(composition.MotionPreset);
        var motionTargetNodeId = TryParseSceneNodeId(composition.MotionTargetNodeId);
        var motionDurationSeconds = composition.MotionDurationSeconds ?? 2.5f;
        var pathTransitionSeconds = composition.PathTransitionSeconds ?? 1.4f;
        // A keyframe without an id gets a fresh 32-hex-digit GUID on every load, so such ids
        // differ between loads until they are saved back. Missing names become "Punto", a missing
        // target becomes (0, 1.25, 0), and the hold time becomes 1 s.
        var pathKeyframes = (composition.PathKeyframes ?? [])
            .Select(keyframe => new ScenePathKeyframe(
                string.IsNullOrWhiteSpace(keyframe.KeyframeId) ? Guid.NewGuid().ToString("N") : keyframe.KeyframeId.Trim(),
                string.IsNullOrWhiteSpace(keyframe.Name) ? "Punto" : keyframe.Name.Trim(),
                keyframe.Zoom,
                keyframe.Rotation,
                keyframe.Height,
                keyframe.Distance,
                keyframe.Perspective,
                new Vector3Value(
                    keyframe.TargetX ?? 0f,
                    keyframe.TargetY ?? 1.25f,
                    keyframe.TargetZ ?? 0f),
                keyframe.HoldDurationSeconds ?? 1f,
                keyframe.CaptionTitle,
                keyframe.CaptionText,
                ParseScenePathTextStyle(keyframe.CaptionStyle),
                TryParseSceneNodeId(keyframe.CaptionTargetNodeId),
                keyframe.CaptionSpeechEnabled ?? false,
                keyframe.CaptionSpeechRate ?? 2f,
                keyframe.CaptionSpeechPitch ?? 1f,
                keyframe.CaptionSpeechVoiceName))
            .ToList();
        // The NodeAnnotation match ignores case, so "nodeannotation" is dropped too. Clip ids
        // follow the same fresh-GUID rule as keyframes. Camera frames fall back field by field to
        // the composition defaults, and transforms are mapped only when present. Mouth cues need
        // both times and a non-blank value, and a null cue list stays null. Rig shot modes use
        // case-insensitive Enum.TryParse, which also accepts numeric strings, and fall back to
        // Cut. Shot spans default to 0–1. The timeline duration defaults to 6 s, and
        // EditorPixelsPerSecond may stay null.
        var timeline = new SceneTimeline(
            composition.Timeline?.DurationSeconds ?? 6f,
            (composition.Timeline?.Clips ?? [])
                // NodeAnnotation clips are left out of this timeline.
                .Where(clip => !string.Equals(clip.ClipType, "NodeAnnotation", StringComparison.OrdinalIgnoreCase))
                .Select(clip => new SceneTimelineClip(
                    string.IsNullOrWhiteSpace(clip.ClipId) ? Guid.NewGuid().ToString("N") : clip.ClipId.Trim(),
                    string.IsNullOrWhiteSpace(clip.Name) ? "Clip" : clip.Name.Trim(),
                    ParseSceneTimelineClipType(clip.ClipType),
                    clip.StartTimeSeconds ?? 0f,
                    clip.DurationSeconds ?? 1f,
                    ParseSceneTimelineEasing(clip.Easing),
                    TryParseSceneNodeId(clip.TargetNodeId),
                    clip.CameraStart is null
                        ? null
                        : new SceneTimelineCameraFrame(
                            clip.CameraStart.Zoom ?? 1f,
                            clip.CameraStart.Rotation ?? 0f,
                            clip.CameraStart.Height ?? 1.6f,
                            clip.CameraStart.Distance ?? 5.4f,
                            clip.CameraStart.Perspective ?? 50f,
                            new Vector3Value(
                                clip.CameraStart.TargetX ?? 0f,
                                clip.CameraStart.TargetY ?? 1.25f,
                                clip.CameraStart.TargetZ ?? 0f)),
                    clip.CameraEnd is null
                        ? null
                        : new SceneTimelineCameraFrame(
                            clip.CameraEnd.Zoom ?? 1f,
                            clip.CameraEnd.Rotation ?? 0f,
                            clip.CameraEnd.Height ?? 1.6f,
                            clip.CameraEnd.Distance ?? 5.4f,
                            clip.CameraEnd.Perspective ?? 50f,
                            new Vector3Value(
                                clip.CameraEnd.TargetX ?? 0f,
                                clip.CameraEnd.TargetY ?? 1.25f,
                                clip.CameraEnd.TargetZ ?? 0f)),
                    clip.TransformStart is null ? null : MapTransform(clip.TransformStart),
                    clip.TransformEnd is null ? null : MapTransform(clip.TransformEnd),
                    clip.Visible,
                    TryParseAssetId(clip.PoseAssetId),
                    (clip.PoseBoneAdjustments ?? [])
                        .Select(adjustment => new PoseBoneAdjustment(
                            string.IsNullOrWhiteSpace(adjustment.BoneName) ? "bone" : adjustment.BoneName.Trim(),
                            adjustment.RotationX,
                            adjustment.RotationY,
                            adjustment.RotationZ))
                        .ToList(),
                    string.IsNullOrWhiteSpace(clip.ExpressionKey) ? null : clip.ExpressionKey.Trim(),
                    TryParseAssetId(clip.AnimationAssetId),
                    clip.AnimationStartNormalizedTime ?? 0f,
                    clip.AnimationSpeed ?? 1f,
                    clip.AnimationRepeatCount ?? 1,
                    clip.AnimationLoop ?? true,
                    clip.AnimationPlaying ?? true,
                    TryParseAssetId(clip.AudioAssetId),
                    clip.AudioVolume ?? 0.35f,
                    clip.AudioLoop ?? true,
                    TryParseAssetId(clip.ImageAssetId),
                    clip.ImageScreenX,
                    clip.ImageScreenY,
                    clip.ImageWidth,
                    clip.ImageOpacity ?? 1f,
                    clip.ImageLayerOrder ?? 0,
                    string.IsNullOrWhiteSpace(clip.LightColorHex) ? "#fff1dc" : clip.LightColorHex.Trim(),
                    clip.LightIntensity ?? 1f,
                    clip.LightDarkness ?? 0f,
                    string.IsNullOrWhiteSpace(clip.LightEffect) ? "Static" : clip.LightEffect.Trim(),
                    clip.LightEffectSpeed ?? 1f,
                    clip.TextTitle,
                    clip.TextBody,
                    ParseScenePathTextStyle(clip.TextStyle),
                    clip.TextFontFamily,
                    clip.TextFontSize,
                    clip.TextContainerWidth,
                    clip.TextBackgroundColor,
                    clip.TextColor,
                    TryParseSceneNodeId(clip.TextTargetNodeId),
                    clip.TextScreenX,
                    clip.TextScreenY,
                    clip.TextTailX,
                    clip.TextAnchorOffsetX,
                    clip.TextAnchorOffsetY,
                    clip.TextAlign,
                    clip.TextVerticalAlign,
                    clip.TextSpeechEnabled ?? false,
                    clip.TextSpeechRate ?? 2f,
                    clip.TextSpeechPitch ?? 1f,
                    clip.TextSpeechVoiceName,
                    clip.TextSpeechAudioBase64,
                    clip.TextSpeechAudioContentType,
                    clip.TextSpeechAudioFileName,
                    clip.TextSpeechAudioDurationSeconds,
                    clip.TextSpeechAudioSignature,
                    clip.TextSpeechMouthCues?
                        .Where(cue => cue.StartSeconds.HasValue && cue.EndSeconds.HasValue && !string.IsNullOrWhiteSpace(cue.Value))
                        .Select(cue => new SceneTimelineMouthCue(cue.StartSeconds!.Value, cue.EndSeconds!.Value, cue.Value!))
                        .ToList(),
                    clip.TextRevealMode,
                    ParseSceneTimelineCameraCutMode(clip.CameraCutMode),
                    clip.CameraCutTransitionSeconds ?? 0.8f,
                    clip.HighlightMode,
                    clip.HighlightColorHex,
                    clip.HighlightIntensity ?? 0f,
                    clip.CutawayMode,
                    clip.CutawayOpacityStart,
                    clip.CutawayOpacityEnd,
                    clip.CutawayClipPlaneNormal is null ? null : new Vector3Value(clip.CutawayClipPlaneNormal.X, clip.CutawayClipPlaneNormal.Y, clip.CutawayClipPlaneNormal.Z),
                    clip.CutawayClipPlanePositionStart,
                    clip.CutawayClipPlanePositionEnd,
                    clip.PathRepeatCount ?? 1,
                    clip.PathDirection,
                    clip.PathStartNormalized ?? 0f,
                    clip.PathAlignModeOverride,
                    clip.PathVisible,
                    clip.AutoTransformSpeedDeg ?? 90f,
                    clip.AutoTransformAxisTiltX ?? 0f,
                    clip.AutoTransformAxisTiltZ ?? 23.4f,
                    clip.AutoTransformRepeatCount ?? 1,
                    clip.AutoTransformPersistent ?? false,
                    clip.AutoTransformDriftX ?? 0f,
                    clip.AutoTransformDriftY ?? 0f,
                    clip.AutoTransformScaleAmplitude ?? 0f,
                    clip.VisibilityOpacityStart ?? 1f,
                    clip.VisibilityOpacityEnd ?? 0f,
                    clip.VisibilityPersistent ?? true,
                    clip.CameraFollowSmoothing ?? 0.5f,
                    clip.CameraFollowOffset is null ? null : new Vector3Value(clip.CameraFollowOffset.X, clip.CameraFollowOffset.Y, clip.CameraFollowOffset.Z),
                    clip.ChoiceTitle,
                    InteractiveChoiceDtoMapping.ToDomainOptions(clip.ChoiceOptions),
                    InteractiveChoiceDtoMapping.ToDomainStyle(clip.ChoiceStyle),
                    InteractiveChoiceDtoMapping.ToDomainInputMode(clip.ChoiceInputMode),
                    clip.ChoiceTextInputPlaceholder,
                    clip.ChoiceTextInputValidationExpression,
                    clip.ChoiceTextInputResultVariableKey,
                    clip.ChoiceTextInputSubmitLabel,
                    clip.ScriptId,
                    clip.ScriptEventMode,
                    TryParseAssetId(clip.VideoAssetId),
                    clip.VideoLoop ?? true,
                    clip.VideoMuted ?? false,
                    clip.SpriteAnimationName,
                    clip.SpriteFlipX ?? false,
                    clip.SpriteAutoFlipByDirection,
                    clip.SpriteStateName,
                    clip.SpriteFacingPolicy,
                    clip.CapturedPoseId,
                    clip.CapturedPoseBoneRotations?
                        .Select(rotation => new MeldeTro.Domain.Poses.PoseBoneRotation(
                            rotation.BoneName,
                            rotation.QuaternionX,
                            rotation.QuaternionY,
                            rotation.QuaternionZ,
                            rotation.QuaternionW))
                        .ToList(),
                    clip.CapturedPoseBlendshapeWeights?
                        .Select(weight => new MeldeTro.Domain.Poses.PoseBlendshapeWeight(
                            weight.ShapeName,
                            weight.Weight))
                        .ToList(),
                    clip.ExpressionIntensity ?? 1.0f,
                    clip.ExpressionTransitionSeconds ?? 0.25f,
                    clip.FacialKeyframes?
                        .Select(kf => new FacialKeyframeData(
                            kf.TimeOffset ?? 0f,
                            kf.Weights ?? new Dictionary<string, float>()))
                        .ToList(),
                    clip.CameraRigShots?
                        .Select(shot => new CameraRigShot(
                            string.IsNullOrWhiteSpace(shot.ShotId)
                                ? Guid.NewGuid().ToString("N")
                                : shot.ShotId.Trim(),
                            string.IsNullOrWhiteSpace(shot.Name)
                                ? "Shot"
                                : shot.Name.Trim(),
                            shot.StartNormalized ?? 0f,
                            shot.EndNormalized ?? 1f,
                            shot.FieldOfViewOverride,
                            shot.FocusDistanceOverride,
                            shot.LookAtTargetNodeId,
                            Enum.TryParse<CameraRigTransitionMode>(shot.TransitionMode, ignoreCase: true, out var transitionMode)
                                ? transitionMode
                                : CameraRigTransitionMode.Cut,
                            shot.TransitionSeconds ?? 0.5f))
                        .ToList(),
                    clip.CameraRigPlaybackMode,
                    clip.CameraRigCrossfadeSeconds ?? 0.5f,
                    clip.BeatGroupId))
                .ToList(),
            composition.Timeline?.EditorPixelsPerSecond);

        // Composition fields are passed in constructor order, with runtime variables, scripts and
        // exploration settings built by helpers. Sky and lighting stay null when absent, and the
        // construction and brick JSON strings pass through unparsed. An empty form-slot list is
        // stored as null, so consumers see either null or at least one slot.
        return new BootstrapSceneDefinition(
            sceneId,
            displayName,
            cameraState,
            new SceneComposition(
                zoom,
                rotation,
                height,
                distance,
                perspective,
                projectionMode,
                backgroundFitMode,
                backgroundAssetId,
                backgroundMusicAssetId,
                backgroundMusicVolume,
                backgroundMusicLoop,
                target,
                presentationMode,
                motionPreset,
                motionTargetNodeId,
                motionDurationSeconds,
                pathTransitionSeconds,
                pathKeyframes,
                timeline,
                MapRuntimeVariables(composition.RuntimeVariables),
                MapRuntimeScripts(composition.RuntimeScripts),
                isReusableTemplate,
                reusableTemplateName,
                MapExplorationSettings(composition.ExplorationSettings),
                composition.SkySettings is null
                    ? null
                    : new SceneSkySettings(
                        composition.SkySettings.Enabled ?? false,
                        composition.SkySettings.Preset ?? "ClearDay",
                        composition.SkySettings.TopColorHex ?? "#3d7ac9",
                        composition.SkySettings.HorizonColorHex ?? "#bfe0f5",
                        composition.SkySettings.SunEnabled ?? true,
                        composition.SkySettings.SunElevationDeg ?? 35f,
                        composition.SkySettings.SunAzimuthDeg ?? 140f,
                        composition.SkySettings.SunColorHex ?? "#fff4d6",
                        composition.SkySettings.CloudsEnabled ?? true,
                        composition.SkySettings.CloudCoverage ?? 0.35f,
                        composition.SkySettings.CloudSpeed ?? 0.5f,
                        composition.SkySettings.StarsEnabled ?? false,
                        composition.SkySettings.StarDensity ?? 0.5f,
                        composition.SkySettings.AffectLighting ?? true),
                composition.LightingSettings is null
                    ? null
                    : new SceneLightingSettings(
                        composition.LightingSettings.AmbientIntensity ?? 0.5f,
                        composition.LightingSettings.HemisphereIntensity ?? 1.2f,
                        composition.LightingSettings.DirectionalIntensity ?? 1.0f,
                        composition.LightingSettings.Exposure ?? 1.0f),
                composition.ConstructionModeJson,
                composition.BrickModeJson),
            nodes,
            selectedNodeIds,
            groups,
            formSlots.Count > 0 ? formSlots : null);
    }
}
