/*
 * Builds a read-only inspector snapshot of one panel's scene for the editor.
 * GetSceneInspectorAsync finds the scene, keeps the requested nodes (or every node when none are
 * requested), and copies each node, the scene's composition, its groups and its form slots into
 * document records from the application layer. The node documents' selection flags are not read
 * from the nodes themselves; they are worked out here from the scene's selected-id list. All work
 * runs synchronously on the calling thread, and the result is wrapped in an already completed
 * task, so awaiting it continues without yielding.
 */
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// Returns the inspector document for the panel identified by projectId, pageId and panelId,
    /// with nodeIds acting as a filter: an empty collection means every node, and a non-empty one
    /// keeps only matching nodes. The method is not marked async, so an exception thrown while
    /// looking up or mapping the scene reaches the caller directly at the call, not later through
    /// the returned task.
    /// </summary>
    public Task<SceneInspectorDocument> GetSceneInspectorAsync(ProjectId projectId, PageId pageId, PanelId panelId, IReadOnlyCollection<SceneNodeId> nodeIds, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once, before any lookup. After that the mapping runs to the end
        // even if the token is cancelled, so a long node or clip list cannot be stopped partway.
        cancellationToken.ThrowIfCancellationRequested();
        // GetRequiredScene resolves the scene from all three ids together. How a missing project,
        // page or panel is reported is decided there, and nothing in this method checks for it.
        var scene = GetRequiredScene(projectId, pageId, panelId);
        // An empty nodeIds falls back to every node id in the scene, and a null collection would
        // fail at .Count with a NullReferenceException. Example: with scene nodes A, B and C, an
        // empty request yields A, B, C. A request of {C, X, A} yields A then C, because the filter
        // walks scene.Nodes and so keeps scene order. X is dropped without error, and a node
        // appears at most once even if its id is requested twice.
        var requestedNodeIds = nodeIds.Count > 0
            ? nodeIds
            : scene.Nodes.Select(node => node.Id).ToArray();
        // Selected ids go into a HashSet so each node's selection flag is a constant-time lookup,
        // and repeated ids collapse. A selected id that is not among the returned nodes has no
        // effect. requestedNodeIds.Contains is the LINQ Contains, which uses the collection's own
        // Contains when it has one and otherwise scans. Its cost per node therefore depends on the
        // collection type the caller passes.
        var selectedIds = scene.SelectedNodeIds.ToHashSet();
        // Each node is mapped field by field into a SceneInspectorNodeDocument. Kind, AssetType
        // and the starter point ControllerMode are turned into strings with ToString. The asset
        // reference and each optional settings block (light, emitter, water, starter point, audio,
        // sprite and virtual camera) stay null when the node has none; otherwise they become a new
        // document holding the same values. Pose adjustments and custom expressions are copied
        // into new lists. Sprite state-machine params become a new dictionary with the same keys,
        // or null if absent. Physics config, highlight, cutaway, object path, sensors, material
        // and RalbetixProps are passed on as they are.
        var nodes = scene.Nodes
            .Where(node => requestedNodeIds.Contains(node.Id))
            .Select(node => new SceneInspectorNodeDocument(
                node.Id,
                node.Name,
                node.Kind.ToString(),
                MapTransform(node.Transform),
                node.AssetReference is null ? null : new AssetReferenceDocument(node.AssetReference.AssetId, node.AssetReference.AssetType.ToString()),
                node.PoseAssetId,
                node.ExpressionKey,
                node.AnimationAssetId,
                node.AnimationNormalizedTime,
                node.AnimationRepeatCount,
                node.IsAnimationPlaying,
                node.PoseBoneAdjustments
                    .Select(adjustment => new PoseBoneAdjustmentDocument(adjustment.BoneName, adjustment.RotationX, adjustment.RotationY, adjustment.RotationZ))
                    .ToList(),
                LightSettings: node.LightSettings is null
                    ? null
                    : new SceneLightSettingsDocument(
                        node.LightSettings.ColorHex,
                        node.LightSettings.Intensity,
                        node.LightSettings.Range,
                        node.LightSettings.CastShadows,
                        node.LightSettings.EffectPreset,
                        node.LightSettings.AnimationPreset,
                        node.LightSettings.AnimationSpeed,
                        node.LightSettings.ShowBeam,
                        node.LightSettings.BeamOpacity),
                EmitterSettings: node.EmitterSettings is null
                    ? null
                    : new SceneEmitterSettingsDocument(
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
                WaterSurfaceSettings: node.WaterSurfaceSettings is null
                    ? null
                    : new SceneWaterSurfaceSettingsDocument(
                        node.WaterSurfaceSettings.ColorHex,
                        node.WaterSurfaceSettings.Opacity,
                        node.WaterSurfaceSettings.Width,
                        node.WaterSurfaceSettings.Depth,
                        node.WaterSurfaceSettings.WaveHeight,
                        node.WaterSurfaceSettings.WaveSpeed,
                        node.WaterSurfaceSettings.FoamAmount,
                        node.WaterSurfaceSettings.DebugDrawBounds),
                ExplorationStarterPointSettings: node.ExplorationStarterPointSettings is null
                    ? null
                    : new ExplorationStarterPointSettingsDocument(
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
                node.IsVisible,
                node.IsLocked,
                node.IsWireframe,
                node.IsPhysicsEnabled,
                node.PhysicsConfig,
                selectedIds.Contains(node.Id),
                node.Highlight,
                node.Cutaway,
                node.ObjectPath,
                node.ProximitySensors,
                node.Material,
                node.SubSceneSourceSceneId,
                node.SubSceneSourcePanelId,
                node.SubSceneSourceName,
                AudioEmitterSettings: node.AudioEmitterSettings is null
                    ? null
                    : new SceneAudioEmitterSettingsDocument(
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
                Sprite2DSettings: node.Sprite2DSettings is null
                    ? null
                    : new SceneSprite2DSettingsDocument(
                        node.Sprite2DSettings.InitialAnimation,
                        node.Sprite2DSettings.Billboard3D,
                        node.Sprite2DSettings.FlipX,
                        node.Sprite2DSettings.AutoFlipByDirection,
                        node.Sprite2DSettings.StateMachineEnabled,
                        node.Sprite2DSettings.StateMachineInitialState,
                        node.Sprite2DSettings.StateMachineParams?.ToDictionary(
                            entry => entry.Key,
                            entry => new MeldeTro.Application.Assets.SpriteStateValueDocument(entry.Value.BooleanValue, entry.Value.NumberValue))),
                ExpressionBlendWeight: node.ExpressionBlendWeight,
                VirtualCameraSettings: node.VirtualCameraSettings is null
                    ? null
                    : new SceneVirtualCameraSettingsDocument(
                        node.VirtualCameraSettings.FieldOfView,
                        node.VirtualCameraSettings.NearClipPlane,
                        node.VirtualCameraSettings.FarClipPlane,
                        node.VirtualCameraSettings.DepthOfFieldEnabled,
                        node.VirtualCameraSettings.FocusDistance,
                        node.VirtualCameraSettings.Aperture,
                        node.VirtualCameraSettings.BackgroundColorHex),
                CustomExpressions: node.CustomExpressions.ToList(),
                RalbetixProps: node.RalbetixProps))
            .ToList();

        // The composition is rebuilt as a SceneCompositionDocument. The target vectors on the
        // composition, its path keyframes and the clip camera frames are split into separate X, Y
        // and Z values. Timeline clips are rebuilt one by one, with null camera frames kept null.
        // Runtime variables and scripts, including each script's actions, are copied into new
        // lists. Captured pose bone rotations, blendshape weights and form slots turn an empty
        // collection into null rather than an empty list, so readers must treat null as none.
        // Existing form slots are each cloned, and group member ids are copied into a new list.
        return Task.FromResult(new SceneInspectorDocument(
            projectId,
            pageId,
            panelId,
            new SceneCompositionDocument(
                scene.Composition.Zoom,
                scene.Composition.Rotation,
                scene.Composition.Height,
                scene.Composition.Distance,
                scene.Composition.Perspective,
                scene.Composition.ProjectionMode,
                scene.Composition.BackgroundFitMode,
                scene.Composition.BackgroundAssetId,
                scene.Composition.BackgroundMusicAssetId,
                scene.Composition.BackgroundMusicVolume,
                scene.Composition.BackgroundMusicLoop,
                scene.Composition.PresentationMode,
                scene.Composition.Target.X,
                scene.Composition.Target.Y,
                scene.Composition.Target.Z,
                scene.Composition.MotionPreset,
                scene.Composition.MotionTargetNodeId,
                scene.Composition.MotionDurationSeconds,
                scene.Composition.PathTransitionSeconds,
                scene.Composition.PathKeyframes
                    .Select(keyframe => new ScenePathKeyframeDocument(
                        keyframe.KeyframeId,
                        keyframe.Name,
                        keyframe.Zoom,
                        keyframe.Rotation,
                        keyframe.Height,
                        keyframe.Distance,
                        keyframe.Perspective,
                        keyframe.Target.X,
                        keyframe.Target.Y,
                        keyframe.Target.Z,
                        keyframe.HoldDurationSeconds,
                        keyframe.CaptionTitle,
                        keyframe.CaptionText,
                        keyframe.CaptionStyle,
                        keyframe.CaptionTargetNodeId,
                        keyframe.CaptionSpeechEnabled,
                        keyframe.CaptionSpeechRate,
                        keyframe.CaptionSpeechPitch,
                        keyframe.CaptionSpeechVoiceName))
                    .ToList(),
                new SceneTimelineDocument(
                    scene.Composition.Timeline.DurationSeconds,
                    scene.Composition.Timeline.Clips
                        .Select(clip => new SceneTimelineClipDocument(
                            clip.ClipId,
                            clip.Name,
                            clip.ClipType,
                            clip.StartTimeSeconds,
                            clip.DurationSeconds,
                            clip.Easing,
                            clip.TargetNodeId,
                            clip.CameraStart is null
                                ? null
                                : new SceneTimelineCameraFrameDocument(
                                    clip.CameraStart.Zoom,
                                    clip.CameraStart.Rotation,
                                    clip.CameraStart.Height,
                                    clip.CameraStart.Distance,
                                    clip.CameraStart.Perspective,
                                    clip.CameraStart.Target.X,
                                    clip.CameraStart.Target.Y,
                                    clip.CameraStart.Target.Z),
                            clip.CameraEnd is null
                                ? null
                                : new SceneTimelineCameraFrameDocument(
                                    clip.CameraEnd.Zoom,
                                    clip.CameraEnd.Rotation,
                                    clip.CameraEnd.Height,
                                    clip.CameraEnd.Distance,
                                    clip.CameraEnd.Perspective,
                                    clip.CameraEnd.Target.X,
                                    clip.CameraEnd.Target.Y,
                                    clip.CameraEnd.Target.Z),
                            MapNullableTransform(clip.TransformStart),
                            MapNullableTransform(clip.TransformEnd),
                            clip.Visible,
                            clip.PoseAssetId,
                            clip.PoseBoneAdjustments
                                .Select(adjustment => new PoseBoneAdjustmentDocument(adjustment.BoneName, adjustment.RotationX, adjustment.RotationY, adjustment.RotationZ))
                                .ToList(),
                            clip.ExpressionKey,
                            clip.AnimationAssetId,
                            clip.AnimationStartNormalizedTime,
                            clip.AnimationSpeed,
                            clip.AnimationRepeatCount,
                            clip.AnimationLoop,
                            clip.AnimationPlaying,
                            clip.AudioAssetId,
                            clip.AudioVolume,
                            clip.AudioLoop,
                            clip.ImageAssetId,
                            clip.ImageScreenX,
                            clip.ImageScreenY,
                            clip.ImageWidth,
                            clip.ImageOpacity,
                            clip.ImageLayerOrder,
                            clip.LightColorHex,
                            clip.LightIntensity,
                            clip.LightDarkness,
                            clip.LightEffect,
                            clip.LightEffectSpeed,
                            clip.TextTitle,
                            clip.TextBody,
                            clip.TextStyle,
                            clip.TextFontFamily,
                            clip.TextFontSize,
                            clip.TextContainerWidth,
                            clip.TextBackgroundColor,
                            clip.TextColor,
                            clip.TextTargetNodeId,
                            clip.TextScreenX,
                            clip.TextScreenY,
                            clip.TextTailX,
                            clip.TextAnchorOffsetX,
                            clip.TextAnchorOffsetY,
                            clip.TextAlign,
                            clip.TextVerticalAlign,
                            clip.TextSpeechEnabled,
                            clip.TextSpeechRate,
                            clip.TextSpeechPitch,
                            clip.TextSpeechVoiceName,
                            clip.TextSpeechAudioBase64,
                            clip.TextSpeechAudioContentType,
                            clip.TextSpeechAudioFileName,
                            clip.TextSpeechAudioDurationSeconds,
                            clip.TextSpeechAudioSignature,
                            clip.TextSpeechMouthCues
                                .Select(cue => new SceneTimelineMouthCueDocument(cue.StartSeconds, cue.EndSeconds, cue.Value))
                                .ToList(),
                            clip.TextRevealMode,
                            clip.CameraCutMode,
                            clip.CameraCutTransitionSeconds,
                            clip.HighlightMode,
                            clip.HighlightColorHex,
                            clip.HighlightIntensity,
                            clip.CutawayMode,
                            clip.CutawayOpacityStart,
                            clip.CutawayOpacityEnd,
                            clip.CutawayClipPlaneNormal,
                            clip.CutawayClipPlanePositionStart,
                            clip.CutawayClipPlanePositionEnd,
                            clip.PathRepeatCount,
                            clip.PathDirection,
                            clip.PathStartNormalized,
                            clip.PathAlignModeOverride,
                            clip.PathVisible,
                            clip.AutoTransformSpeedDeg,
                            clip.AutoTransformAxisTiltX,
                            clip.AutoTransformAxisTiltZ,
                            clip.AutoTransformRepeatCount,
                            clip.AutoTransformPersistent,
                            clip.AutoTransformDriftX,
                            clip.AutoTransformDriftY,
                            clip.AutoTransformScaleAmplitude,
                            clip.CameraFollowSmoothing,
                            clip.CameraFollowOffset,
                            clip.ChoiceTitle,
                            clip.ChoiceOptions,
                            clip.ChoiceStyle,
                            clip.ChoiceInputMode,
                            clip.ChoiceTextInputPlaceholder,
                            clip.ChoiceTextInputValidationExpression,
                            clip.ChoiceTextInputResultVariableKey,
                            clip.ChoiceTextInputSubmitLabel,
                            clip.ScriptId,
                            clip.ScriptEventMode,
                            clip.VideoAssetId,
                            clip.VideoLoop,
                            clip.VideoMuted,
                            clip.VisibilityOpacityStart,
                            clip.VisibilityOpacityEnd,
                            clip.VisibilityPersistent,
                            clip.SpriteAnimationName,
                            clip.SpriteFlipX,
                            clip.SpriteAutoFlipByDirection,
                            clip.SpriteStateName,
                            clip.SpriteFacingPolicy,
                            clip.CapturedPoseId,
                            clip.CapturedPoseBoneRotations.Count > 0
                                ? clip.CapturedPoseBoneRotations
                                    .Select(rotation => new PoseBoneRotationDocument(rotation.BoneName, rotation.QuaternionX, rotation.QuaternionY, rotation.QuaternionZ, rotation.QuaternionW))
                                    .ToList()
                                : null,
                            clip.CapturedPoseBlendshapeWeights.Count > 0
                                ? clip.CapturedPoseBlendshapeWeights
                                    .Select(weight => new PoseBlendshapeWeightDocument(weight.ShapeName, weight.Weight))
                                    .ToList()
                                : null,
                            clip.ExpressionIntensity,
                            clip.ExpressionTransitionSeconds,
                            clip.CameraRigShots,
                            clip.CameraRigPlaybackMode,
                            clip.CameraRigCrossfadeSeconds,
                            clip.BeatGroupId))
                        .ToList(),
                    scene.Composition.Timeline.EditorPixelsPerSecond),
                scene.Composition.RuntimeVariables
                    .Select(variable => new RuntimeVariableDocument(
                        variable.Key,
                        variable.Type,
                        variable.NumberValue,
                        variable.StringValue,
                        variable.BooleanValue,
                        variable.Description))
                    .ToList(),
                scene.Composition.RuntimeScripts
                    .Select(script => new RuntimeScriptDocument(
                        script.ScriptId,
                        script.Name,
                        script.IsEnabled,
                        script.Trigger,
                        script.TargetSensorId,
                        script.Actions
                            .Select(action => new RuntimeScriptActionDocument(
                                action.Type,
                                action.VariableKey,
                                action.NumberValue,
                                action.StringValue,
                                action.BooleanValue,
                                action.TargetNodeId,
                                action.TimeSeconds,
                                action.Message,
                                action.OverlayId,
                                action.AssetId,
                                action.ColorHex,
                                action.Intensity,
                                action.Darkness,
                                action.Volume,
                                action.Loop,
                                action.Space,
                                action.X,
                                action.Y,
                                action.Z,
                                action.ParentNodeId,
                                action.DurationSeconds,
                                action.Easing,
                                action.LookAtContinuous,
                                action.LookAtAxisLock))
                            .ToList(),
                        script.OwnerNodeId))
                    .ToList(),
                scene.Composition.IsReusableTemplate,
                scene.Composition.ReusableTemplateName,
                MapExplorationSettingsToDocument(scene.Composition.ExplorationSettings),
                MapSkySettingsToDocument(scene.Composition.SkySettings),
                MapLightingSettingsToDocument(scene.Composition.LightingSettings),
                scene.Composition.ConstructionModeJson,
                scene.Composition.BrickModeJson),
            nodes,
            Groups: scene.Groups.Select(group => new MeldeTro.Application.Editor.SceneGroupDocument(group.Id, group.Name, group.MemberNodeIds.ToList(), group.Pivot, group.ObjectPath)).ToList(),
            FormSlots: scene.FormSlots.Count > 0
                ? scene.FormSlots.Select(slot => slot.Clone()).ToList()
                : null));
    }
}
