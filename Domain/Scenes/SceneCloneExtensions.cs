/*
 * Deep-copies a panel scene under fresh panel, scene and node identifiers and keeps the references
 * between its nodes pointing inside the copy. CloneWithNewIds first reserves a new id for each
 * node, then passes that old-to-new map down through the composition, timeline, clips, path
 * keyframes, runtime scripts, exploration player, nodes, proximity sensors and object paths. Each
 * of these rewrites its node references through two helpers. Typed references to nodes outside the
 * map become null, while references stored as text that are not in the map are kept as written.
 * Clips, keyframes, sensors, paths, scripts and camera shots keep their own ids; only panel, scene
 * and node ids change.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public static class SceneCloneExtensions
{
    /// <summary>
    /// Callers may supply the new panel and scene ids, and either one left null is generated. A
    /// blank displayName keeps the source name; any other name is trimmed.
    /// </summary>
    public static PanelScene CloneWithNewIds(
        this PanelScene source,
        PanelId? newPanelId = null,
        SceneId? newSceneId = null,
        string? displayName = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        var panelId = newPanelId ?? PanelId.New();
        var sceneId = newSceneId ?? SceneId.New();
        var name = string.IsNullOrWhiteSpace(displayName) ? source.DisplayName : displayName.Trim();

        // The map must hold every node before anything else is cloned, because the composition and
        // each node's sensors and paths may refer to any node, including nodes that come later in
        // the list.
        var idRemap = new Dictionary<SceneNodeId, SceneNodeId>();
        foreach (var node in source.Nodes)
        {
            idRemap[node.Id] = SceneNodeId.New();
        }

        var camera = CloneCamera(source.Camera);
        // Cloned before the scene is built because PanelScene takes the composition in its
        // constructor; by this point the node map is already complete.
        var composition = source.Composition.CloneWithIdRemap(idRemap);

        var cloned = new PanelScene(panelId, sceneId, name, camera, composition);

        // Nodes are added in source order, each under the id reserved for it above. A node that
        // refers to another node therefore resolves to that node's new id regardless of the order
        // in which they are added.
        foreach (var node in source.Nodes)
        {
            var newId = idRemap[node.Id];
            var clonedNode = node.CloneWithNewId(newId, idRemap);
            cloned.AddNode(clonedNode);
        }

        foreach (var slot in source.FormSlots)
        {
            // Form slots are copied through their own Clone without the node map.
            cloned.AddFormSlot(slot.Clone());
        }

        // Selection is carried over by translating each selected id, and any id with no entry in
        // the map is dropped. For example, a selection of {A, X} where only A is a node gives the
        // clone a selection of just A's new id.
        var remappedSelectedIds = source.SelectedNodeIds
            .Where(id => idRemap.ContainsKey(id))
            .Select(id => idRemap[id])
            .ToList();

        // SelectNodes is skipped when no selected id maps, leaving the clone with whatever
        // selection its constructor sets.
        if (remappedSelectedIds.Count > 0)
        {
            cloned.SelectNodes(remappedSelectedIds);
        }

        return cloned;
    }

    /// <summary>
    /// Builds a copy of one node under newId and remaps the node references held by its proximity
    /// sensors and object path; all other values are passed through as they are. Pose bone
    /// adjustments get a new list through ToList, so the copy does not share the source's list
    /// instance.
    /// </summary>
    public static SceneNode CloneWithNewId(
        this SceneNode source,
        SceneNodeId newId,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        var clonedSensors = source.ProximitySensors
            .Select(sensor => sensor.CloneWithIdRemap(idRemap))
            .ToList();

        // A node without an object path keeps null, because the null-conditional operator skips
        // the clone call.
        var clonedObjectPath = source.ObjectPath?.CloneWithIdRemap(idRemap);

        var cloned = new SceneNode(
            newId,
            source.Name,
            source.Kind,
            source.Transform,
            source.AssetReference,
            source.PoseAssetId,
            source.ExpressionKey,
            source.AnimationAssetId,
            source.AnimationNormalizedTime,
            source.AnimationRepeatCount,
            source.IsAnimationPlaying,
            source.PoseBoneAdjustments.ToList(),
            source.LightSettings,
            source.EmitterSettings,
            source.WaterSurfaceSettings,
            source.ExplorationStarterPointSettings,
            source.IsLocked,
            source.IsWireframe,
            source.Highlight,
            source.Cutaway,
            clonedObjectPath,
            clonedSensors,
            source.IsPhysicsEnabled,
            source.PhysicsConfig,
            source.Material,
            source.SubSceneSourceSceneId,
            source.SubSceneSourcePanelId,
            source.SubSceneSourceName,
            source.AudioEmitterSettings,
            source.Sprite2DSettings,
            source.ExpressionBlendWeight,
            source.VirtualCameraSettings);

        // Custom expressions and visibility are applied after construction because the constructor
        // does not take them. An empty expression list and a visible node need no call.
        if (source.CustomExpressions.Count > 0)
        {
            cloned.SetCustomExpressions(source.CustomExpressions.ToList());
        }

        if (!source.IsVisible)
        {
            cloned.SetVisibility(false);
        }

        return cloned;
    }

    /// <summary>
    /// Rebuilds the composition with its node references translated: the motion target, path
    /// keyframe caption targets, timeline clips, runtime script targets, parents and owners, and
    /// the exploration player's spawn and visual nodes. Runtime variables are copied into a new
    /// list. Script actions and the exploration, sky and lighting settings are rebuilt field by
    /// field.
    /// </summary>
    public static SceneComposition CloneWithIdRemap(
        this SceneComposition source,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        // A motion target that is not among the cloned nodes becomes null rather than pointing at
        // a node in the source scene.
        SceneNodeId? remappedMotionTargetNodeId = RemapNullableId(source.MotionTargetNodeId, idRemap);

        var clonedPathKeyframes = source.PathKeyframes
            .Select(kf => kf.CloneWithIdRemap(idRemap))
            .ToList();

        var clonedTimeline = source.Timeline.CloneWithIdRemap(idRemap);

        // Runtime scripts keep their script ids and sensor ids. Only TargetNodeId, ParentNodeId
        // and OwnerNodeId, which are stored as text, pass through RemapNullableStringId, so
        // unknown or non-GUID values come through unchanged.
        return new SceneComposition(
            source.Zoom,
            source.Rotation,
            source.Height,
            source.Distance,
            source.Perspective,
            source.ProjectionMode,
            source.BackgroundFitMode,
            source.BackgroundAssetId,
            source.BackgroundMusicAssetId,
            source.BackgroundMusicVolume,
            source.BackgroundMusicLoop,
            new Vector3Value(source.Target.X, source.Target.Y, source.Target.Z),
            source.PresentationMode,
            source.MotionPreset,
            remappedMotionTargetNodeId,
            source.MotionDurationSeconds,
            source.PathTransitionSeconds,
            clonedPathKeyframes,
            clonedTimeline,
            source.RuntimeVariables.ToList(),
            source.RuntimeScripts.Select(script => new RuntimeScriptDefinition(
                script.ScriptId,
                script.Name,
                script.IsEnabled,
                script.Trigger,
                script.TargetSensorId,
                script.Actions.Select(action => new RuntimeScriptAction(
                    action.Type,
                    action.VariableKey,
                    action.NumberValue,
                    action.StringValue,
                    action.BooleanValue,
                    RemapNullableStringId(action.TargetNodeId, idRemap),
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
                    RemapNullableStringId(action.ParentNodeId, idRemap),
                    action.DurationSeconds,
                    action.Easing,
                    action.LookAtContinuous,
                    action.LookAtAxisLock)).ToList(),
                RemapNullableStringId(script.OwnerNodeId, idRemap))).ToList(),
            source.IsReusableTemplate,
            source.ReusableTemplateName,
            explorationSettings: new ExplorationSettings(
                source.ExplorationSettings.Enabled,
                source.ExplorationSettings.LoopTimeline,
                source.ExplorationSettings.AllowMouseLook,
                source.ExplorationSettings.AllowArrowMovement,
                source.ExplorationSettings.AllowPointerLock,
                player: new PlayerDefinition(
                    source.ExplorationSettings.Player.Enabled,
                    source.ExplorationSettings.Player.ControllerMode,
                    source.ExplorationSettings.Player.SpawnMode,
                    RemapNullableStringId(source.ExplorationSettings.Player.SpawnNodeId, idRemap),
                    source.ExplorationSettings.Player.MoveSpeed,
                    source.ExplorationSettings.Player.TurnSpeed,
                    source.ExplorationSettings.Player.LookSensitivity,
                    source.ExplorationSettings.Player.GravityEnabled,
                    source.ExplorationSettings.Player.JumpEnabled,
                    source.ExplorationSettings.Player.VisualAssetId,
                    RemapNullableStringId(source.ExplorationSettings.Player.VisualNodeId, idRemap))),
            skySettings: new SceneSkySettings(
                source.SkySettings.Enabled,
                source.SkySettings.Preset,
                source.SkySettings.TopColorHex,
                source.SkySettings.HorizonColorHex,
                source.SkySettings.SunEnabled,
                source.SkySettings.SunElevationDeg,
                source.SkySettings.SunAzimuthDeg,
                source.SkySettings.SunColorHex,
                source.SkySettings.CloudsEnabled,
                source.SkySettings.CloudCoverage,
                source.SkySettings.CloudSpeed,
                source.SkySettings.StarsEnabled,
                source.SkySettings.StarDensity,
                source.SkySettings.AffectLighting),
            lightingSettings: new SceneLightingSettings(
                source.LightingSettings.AmbientIntensity,
                source.LightingSettings.HemisphereIntensity,
                source.LightingSettings.DirectionalIntensity,
                source.LightingSettings.Exposure));
    }

    /// <summary>
    /// Copies a path keyframe and keeps its KeyframeId. Only the caption target node is remapped,
    /// and it becomes null if that node is not in the map.
    /// </summary>
    public static ScenePathKeyframe CloneWithIdRemap(
        this ScenePathKeyframe source,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        return new ScenePathKeyframe(
            source.KeyframeId,
            source.Name,
            source.Zoom,
            source.Rotation,
            source.Height,
            source.Distance,
            source.Perspective,
            source.Target,
            holdDurationSeconds: source.HoldDurationSeconds,
            captionTitle: source.CaptionTitle,
            captionText: source.CaptionText,
            captionStyle: source.CaptionStyle,
            captionTargetNodeId: RemapNullableId(source.CaptionTargetNodeId, idRemap),
            captionSpeechEnabled: source.CaptionSpeechEnabled,
            captionSpeechRate: source.CaptionSpeechRate,
            captionSpeechPitch: source.CaptionSpeechPitch,
            captionSpeechVoiceName: source.CaptionSpeechVoiceName);
    }

    /// <summary>
    /// Copies the timeline, cloning each clip through the map and keeping the duration and the
    /// editor pixels-per-second scale.
    /// </summary>
    public static SceneTimeline CloneWithIdRemap(
        this SceneTimeline source,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        var clipsCopy = source.Clips
            .Select(clip => clip.CloneWithIdRemap(idRemap))
            .ToList();

        return new SceneTimeline(
            source.DurationSeconds,
            clipsCopy,
            source.EditorPixelsPerSecond);
    }

    /// <summary>
    /// Copies a clip and keeps its ClipId. Pose adjustments, mouth cues and choice options get new
    /// lists. Each facial keyframe is rebuilt with a new dictionary copied from its weights, and
    /// camera-rig shots have their look-at targets remapped as text.
    /// </summary>
    public static SceneTimelineClip CloneWithIdRemap(
        this SceneTimelineClip source,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        // For example, a clip targeting node A, whose map entry is A2, now targets A2. A clip
        // targeting a node that is absent from the map ends up with no target.
        SceneNodeId? remappedTargetNodeId = RemapNullableId(source.TargetNodeId, idRemap);
        SceneNodeId? remappedTextTargetNodeId = RemapNullableId(source.TextTargetNodeId, idRemap);

        return new SceneTimelineClip(
            source.ClipId,
            source.Name,
            source.ClipType,
            source.StartTimeSeconds,
            source.DurationSeconds,
            source.Easing,
            remappedTargetNodeId,
            source.CameraStart,
            source.CameraEnd,
            source.TransformStart,
            source.TransformEnd,
            source.Visible,
            source.PoseAssetId,
            source.PoseBoneAdjustments.ToList(),
            source.ExpressionKey,
            source.AnimationAssetId,
            source.AnimationStartNormalizedTime,
            source.AnimationSpeed,
            source.AnimationRepeatCount,
            source.AnimationLoop,
            source.AnimationPlaying,
            source.AudioAssetId,
            source.AudioVolume,
            source.AudioLoop,
            source.ImageAssetId,
            source.ImageScreenX,
            source.ImageScreenY,
            source.ImageWidth,
            source.ImageOpacity,
            source.ImageLayerOrder,
            source.LightColorHex,
            source.LightIntensity,
            source.LightDarkness,
            source.LightEffect,
            source.LightEffectSpeed,
            source.TextTitle,
            source.TextBody,
            source.TextStyle,
            source.TextFontFamily,
            source.TextFontSize,
            source.TextContainerWidth,
            source.TextBackgroundColor,
            source.TextColor,
            remappedTextTargetNodeId,
            source.TextScreenX,
            source.TextScreenY,
            source.TextTailX,
            source.TextAnchorOffsetX,
            source.TextAnchorOffsetY,
            source.TextAlign,
            source.TextVerticalAlign,
            source.TextSpeechEnabled,
            source.TextSpeechRate,
            source.TextSpeechPitch,
            source.TextSpeechVoiceName,
            source.TextSpeechAudioBase64,
            source.TextSpeechAudioContentType,
            source.TextSpeechAudioFileName,
            source.TextSpeechAudioDurationSeconds,
            source.TextSpeechAudioSignature,
            source.TextSpeechMouthCues.ToList(),
            source.TextRevealMode,
            source.CameraCutMode,
            source.CameraCutTransitionSeconds,
            source.HighlightMode,
            source.HighlightColorHex,
            source.HighlightIntensity,
            source.CutawayMode,
            source.CutawayOpacityStart,
            source.CutawayOpacityEnd,
            source.CutawayClipPlaneNormal,
            source.CutawayClipPlanePositionStart,
            source.CutawayClipPlanePositionEnd,
            source.PathRepeatCount,
            source.PathDirection,
            source.PathStartNormalized,
            source.PathAlignModeOverride,
            source.PathVisible,
            source.AutoTransformSpeedDeg,
            source.AutoTransformAxisTiltX,
            source.AutoTransformAxisTiltZ,
            source.AutoTransformRepeatCount,
            source.AutoTransformPersistent,
            source.AutoTransformDriftX,
            source.AutoTransformDriftY,
            source.AutoTransformScaleAmplitude,
            source.VisibilityOpacityStart,
            source.VisibilityOpacityEnd,
            source.VisibilityPersistent,
            source.CameraFollowSmoothing,
            source.CameraFollowOffset,
            source.ChoiceTitle,
            source.ChoiceOptions.ToList(),
            source.ChoiceStyle,
            source.ChoiceInputMode,
            source.ChoiceTextInputPlaceholder,
            source.ChoiceTextInputValidationExpression,
            source.ChoiceTextInputResultVariableKey,
            source.ChoiceTextInputSubmitLabel,
            source.ScriptId,
            source.ScriptEventMode,
            source.VideoAssetId,
            source.VideoLoop,
            source.VideoMuted,
            source.SpriteAnimationName,
            source.SpriteFlipX,
            source.SpriteAutoFlipByDirection,
            source.SpriteStateName,
            source.SpriteFacingPolicy,
            source.CapturedPoseId,
            source.CapturedPoseBoneRotations,
            source.CapturedPoseBlendshapeWeights,
            source.ExpressionIntensity,
            source.ExpressionTransitionSeconds,
            source.FacialKeyframes.Select(kf => new FacialKeyframeData(kf.TimeOffset, kf.Weights.ToDictionary(w => w.Key, w => w.Value))).ToList(),
            source.CameraRigShots.Select(shot => new CameraRigShot(
                shot.ShotId,
                shot.Name,
                shot.StartNormalized,
                shot.EndNormalized,
                shot.FieldOfViewOverride,
                shot.FocusDistanceOverride,
                RemapNullableStringId(shot.LookAtTargetNodeId, idRemap),
                shot.TransitionMode,
                shot.TransitionSeconds)).ToList(),
            source.CameraRigPlaybackMode,
            source.CameraRigCrossfadeSeconds,
            null);
    }

    /// <summary>
    /// Copies a sensor and keeps its SensorId. The target node is remapped as text, and the
    /// sensor's actions are copied into a new list without any remapping.
    /// </summary>
    public static ProximitySensor CloneWithIdRemap(
        this ProximitySensor source,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        string? remappedTargetNodeId = RemapNullableStringId(source.TargetNodeId, idRemap);

        return new ProximitySensor(
            source.SensorId,
            source.Name,
            source.Enabled,
            source.TargetType,
            remappedTargetNodeId,
            source.ZoneShape,
            source.Radius,
            new Vector3Value(source.HalfExtents.X, source.HalfExtents.Y, source.HalfExtents.Z),
            source.TriggerMode,
            source.HysteresisFactor,
            source.Actions.ToList());
    }

    /// <summary>
    /// Copies an object path and keeps its PathId. The align target and each waypoint orientation's
    /// look-at target are remapped as text, and a null orientation list stays null.
    /// </summary>
    public static ObjectPath CloneWithIdRemap(
        this ObjectPath source,
        IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        ArgumentNullException.ThrowIfNull(source);

        string? remappedAlignTargetNodeId = RemapNullableStringId(source.AlignTargetNodeId, idRemap);

        var clonedOrientations = source.WaypointOrientations?
            .Select(o => new WaypointOrientation(
                o.Mode,
                o.FreeRotationEuler,
                RemapNullableStringId(o.LookAtTargetNodeId, idRemap),
                o.LookAtOffset))
            .ToList();

        return new ObjectPath(
            source.PathId,
            source.Name,
            source.Waypoints.ToList(),
            source.IsClosed,
            source.Interpolation,
            source.AlignMode,
            remappedAlignTargetNodeId,
            source.HeightOffset,
            source.SurfaceFollowMode,
            clonedOrientations);
    }

    /// <summary>
    /// Rebuilds the camera transform from its position, rotation and scale components and keeps the
    /// field of view and clip planes.
    /// </summary>
    private static CameraState CloneCamera(CameraState camera)
    {
        return new CameraState(
            transform: new Transform3D(
                new Vector3Value(camera.Transform.Position.X, camera.Transform.Position.Y, camera.Transform.Position.Z),
                new QuaternionValue(camera.Transform.Rotation.X, camera.Transform.Rotation.Y, camera.Transform.Rotation.Z, camera.Transform.Rotation.W),
                new Vector3Value(camera.Transform.Scale.X, camera.Transform.Scale.Y, camera.Transform.Scale.Z)),
            fieldOfView: camera.FieldOfView,
            nearClipPlane: camera.NearClipPlane,
            farClipPlane: camera.FarClipPlane);
    }

    /// <summary>
    /// Typed remap: null stays null, and an id missing from the map becomes null. A reference
    /// remapped here therefore cannot point back at a node in the source scene.
    /// </summary>
    private static SceneNodeId? RemapNullableId(SceneNodeId? sourceId, IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        if (sourceId is null)
        {
            return null;
        }

        return idRemap.TryGetValue(sourceId.Value, out var newId) ? newId : null;
    }

    /// <summary>
    /// Text remap for node ids stored as strings. Blank text is returned as given. Text that parses
    /// as a GUID after trimming is looked up in the map: a hit returns the new id's ToString, while
    /// a miss or a non-GUID value returns the original text, untrimmed. Unlike the typed remap, a
    /// miss keeps the old value instead of clearing it.
    /// </summary>
    private static string? RemapNullableStringId(string? sourceIdText, IReadOnlyDictionary<SceneNodeId, SceneNodeId> idRemap)
    {
        if (string.IsNullOrWhiteSpace(sourceIdText))
        {
            return sourceIdText;
        }

        if (!Guid.TryParse(sourceIdText.Trim(), out var guid))
        {
            return sourceIdText;
        }

        var sourceId = new SceneNodeId(guid);
        return idRemap.TryGetValue(sourceId, out var newId) ? newId.ToString() : sourceIdText;
    }
}
