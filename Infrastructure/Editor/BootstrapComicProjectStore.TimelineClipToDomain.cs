/*
 * Converts a deserialized timeline clip DTO into the domain SceneTimelineClip, and converts a path
 * keyframe from its domain form back into its DTO. MapToDomain reads each DTO field in turn, trims
 * text, and substitutes a fixed default wherever a nullable value is absent. It hands enum,
 * identifier and choice conversion to parse and mapping helpers, then passes every value by
 * position to the SceneTimelineClip constructor. MapToDto goes the other way: it flattens the
 * keyframe's target vector into three coordinates and turns the caption style and caption target
 * node id into strings. Neither method keeps state between calls.
 */
using System.Text.Json;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Poses;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    // ── Timeline mapping helpers ──

    private static SceneTimelineClip MapToDomain(SceneTimelineClipDto clip)
    {
        // A missing or blank id is replaced by a new GUID in "N" format (32 hex digits, no
        // hyphens), so mapping the same id-less DTO twice yields two different ids. A present id
        // is only trimmed.
        var clipId = !string.IsNullOrWhiteSpace(clip.ClipId) ? clip.ClipId.Trim() : Guid.NewGuid().ToString("N");
        // A blank name falls back to "Clip", and any other name is trimmed, so "  Intro " becomes
        // "Intro".
        var name = string.IsNullOrWhiteSpace(clip.Name) ? "Clip" : clip.Name.Trim();
        var clipType = ParseSceneTimelineClipType(clip.ClipType);
        // With neither value stored, a clip starts at 0 seconds and lasts 1 second. A stored
        // duration is taken as is, with no check that it is positive.
        var startTime = clip.StartTimeSeconds ?? 0f;
        var duration = clip.DurationSeconds ?? 1f;
        var easing = ParseSceneTimelineEasing(clip.Easing);
        var targetNodeId = TryParseSceneNodeId(clip.TargetNodeId);
        // Each camera frame field defaults on its own, so a stored frame holding only Zoom 2
        // becomes zoom 2, rotation 0, height 1.6, distance 5.4, perspective 50 and target (0,
        // 1.25, 0). An absent frame stays null rather than taking these defaults.
        var cameraStart = clip.CameraStart is not null
            ? new SceneTimelineCameraFrame(clip.CameraStart.Zoom ?? 1f, clip.CameraStart.Rotation ?? 0f, clip.CameraStart.Height ?? 1.6f, clip.CameraStart.Distance ?? 5.4f, clip.CameraStart.Perspective ?? 50f, new Vector3Value(clip.CameraStart.TargetX ?? 0f, clip.CameraStart.TargetY ?? 1.25f, clip.CameraStart.TargetZ ?? 0f))
            : null;
        // Uses the same per-field defaults as the start frame, so a default change made in one
        // branch must be copied here to keep the two frames consistent.
        var cameraEnd = clip.CameraEnd is not null
            ? new SceneTimelineCameraFrame(clip.CameraEnd.Zoom ?? 1f, clip.CameraEnd.Rotation ?? 0f, clip.CameraEnd.Height ?? 1.6f, clip.CameraEnd.Distance ?? 5.4f, clip.CameraEnd.Perspective ?? 50f, new Vector3Value(clip.CameraEnd.TargetX ?? 0f, clip.CameraEnd.TargetY ?? 1.25f, clip.CameraEnd.TargetZ ?? 0f))
            : null;
        // The cast to nullable Transform3D gives both conditional branches one type. Null records
        // that no transform was stored.
        var transformStart = clip.TransformStart is not null ? MapTransform(clip.TransformStart) : (Transform3D?)null;
        var transformEnd = clip.TransformEnd is not null ? MapTransform(clip.TransformEnd) : (Transform3D?)null;
        // Visible is copied as stored with no fallback, unlike most neighbouring fields.
        var visible = clip.Visible;
        var poseAssetId = TryParseAssetId(clip.PoseAssetId);
        // A null list becomes an empty list, not null. An adjustment with a blank bone name is
        // kept under the name "bone" rather than dropped, and its rotations are copied unchanged.
        var poseBoneAdjustments = (clip.PoseBoneAdjustments ?? Array.Empty<PoseBoneAdjustmentDto>())
            .Select(adjustment => new PoseBoneAdjustment(string.IsNullOrWhiteSpace(adjustment.BoneName) ? "bone" : adjustment.BoneName.Trim(), adjustment.RotationX, adjustment.RotationY, adjustment.RotationZ)).ToList();
        // A blank expression key becomes null rather than an empty string.
        var expressionKey = string.IsNullOrWhiteSpace(clip.ExpressionKey) ? null : clip.ExpressionKey.Trim();
        var animationAssetId = TryParseAssetId(clip.AnimationAssetId);
        var animationStartNormalizedTime = clip.AnimationStartNormalizedTime ?? 0f;
        var animationSpeed = clip.AnimationSpeed ?? 1f;
        var animationRepeatCount = clip.AnimationRepeatCount ?? 1;
        var animationLoop = clip.AnimationLoop ?? true;
        var animationPlaying = clip.AnimationPlaying ?? true;
        var audioAssetId = TryParseAssetId(clip.AudioAssetId);
        // Audio defaults to volume 0.35, looping on.
        var audioVolume = clip.AudioVolume ?? 0.35f;
        var audioLoop = clip.AudioLoop ?? true;
        var imageAssetId = TryParseAssetId(clip.ImageAssetId);
        var imageScreenX = clip.ImageScreenX;
        var imageScreenY = clip.ImageScreenY;
        var imageWidth = clip.ImageWidth;
        var imageOpacity = clip.ImageOpacity ?? 1f;
        var imageLayerOrder = clip.ImageLayerOrder ?? 0;
        // A blank light colour falls back to "#fff1dc". A non-blank value is trimmed but not
        // checked as hex.
        var lightColorHex = string.IsNullOrWhiteSpace(clip.LightColorHex) ? "#fff1dc" : clip.LightColorHex.Trim();
        var lightIntensity = clip.LightIntensity ?? 1f;
        var lightDarkness = clip.LightDarkness ?? 0f;
        var lightEffect = string.IsNullOrWhiteSpace(clip.LightEffect) ? "Static" : clip.LightEffect.Trim();
        var lightEffectSpeed = clip.LightEffectSpeed ?? 1f;
        var textTitle = clip.TextTitle;
        var textBody = clip.TextBody;
        var textStyle = ParseScenePathTextStyle(clip.TextStyle);
        var textFontFamily = clip.TextFontFamily;
        var textFontSize = clip.TextFontSize;
        var textContainerWidth = clip.TextContainerWidth;
        var textBackgroundColor = clip.TextBackgroundColor;
        var textColor = clip.TextColor;
        var textTargetNodeId = TryParseSceneNodeId(clip.TextTargetNodeId);
        var textScreenX = clip.TextScreenX;
        var textScreenY = clip.TextScreenY;
        var textTailX = clip.TextTailX;
        var textAnchorOffsetX = clip.TextAnchorOffsetX;
        var textAnchorOffsetY = clip.TextAnchorOffsetY;
        var textAlign = clip.TextAlign;
        var textVerticalAlign = clip.TextVerticalAlign;
        // Speech defaults to off, with rate 2 and pitch 1.
        var textSpeechEnabled = clip.TextSpeechEnabled ?? false;
        var textSpeechRate = clip.TextSpeechRate ?? 2f;
        var textSpeechPitch = clip.TextSpeechPitch ?? 1f;
        var textSpeechVoiceName = clip.TextSpeechVoiceName;
        var textSpeechAudioBase64 = clip.TextSpeechAudioBase64;
        var textSpeechAudioContentType = clip.TextSpeechAudioContentType;
        var textSpeechAudioFileName = clip.TextSpeechAudioFileName;
        var textSpeechAudioDurationSeconds = clip.TextSpeechAudioDurationSeconds;
        var textSpeechAudioSignature = clip.TextSpeechAudioSignature;
        // Cues that lack a start, lack an end or have a blank value are dropped, not defaulted;
        // three stored cues with one missing EndSeconds yield two. A null cue list stays null,
        // unlike the bone adjustments. Values are not trimmed, and start-before-end is not
        // checked.
        var textSpeechMouthCues = clip.TextSpeechMouthCues?.Where(cue => cue.StartSeconds.HasValue && cue.EndSeconds.HasValue && !string.IsNullOrWhiteSpace(cue.Value)).Select(cue => new SceneTimelineMouthCue(cue.StartSeconds!.Value, cue.EndSeconds!.Value, cue.Value!)).ToList();
        var textRevealMode = clip.TextRevealMode;
        var cameraCutMode = ParseSceneTimelineCameraCutMode(clip.CameraCutMode);
        // With no stored value, a camera cut transitions over 0.8 seconds.
        var cameraCutTransitionSeconds = clip.CameraCutTransitionSeconds ?? 0.8f;
        var highlightMode = clip.HighlightMode;
        var highlightColorHex = clip.HighlightColorHex;
        var highlightIntensity = clip.HighlightIntensity ?? 0f;
        var cutawayMode = clip.CutawayMode;
        var cutawayOpacityStart = clip.CutawayOpacityStart;
        var cutawayOpacityEnd = clip.CutawayOpacityEnd;
        // The property pattern binds normalDto only when the normal is non-null. X, Y and Z are
        // copied without normalizing the vector.
        var cutawayClipPlaneNormal = clip.CutawayClipPlaneNormal is { } normalDto
            ? new Vector3Value(normalDto.X, normalDto.Y, normalDto.Z) : (Vector3Value?)null;
        var cutawayClipPlanePositionStart = clip.CutawayClipPlanePositionStart;
        var cutawayClipPlanePositionEnd = clip.CutawayClipPlanePositionEnd;
        var pathRepeatCount = clip.PathRepeatCount ?? 1;
        var pathDirection = clip.PathDirection;
        var pathStartNormalized = clip.PathStartNormalized ?? 0f;
        var pathAlignModeOverride = clip.PathAlignModeOverride;
        var pathVisible = clip.PathVisible;
        // Auto-transform defaults to 90 degrees per second, axis tilt X 0 and Z 23.4, one repeat,
        // not persistent, no drift and no scale amplitude.
        var autoTransformSpeedDeg = clip.AutoTransformSpeedDeg ?? 90f;
        var autoTransformAxisTiltX = clip.AutoTransformAxisTiltX ?? 0f;
        var autoTransformAxisTiltZ = clip.AutoTransformAxisTiltZ ?? 23.4f;
        var autoTransformRepeatCount = clip.AutoTransformRepeatCount ?? 1;
        var autoTransformPersistent = clip.AutoTransformPersistent ?? false;
        var autoTransformDriftX = clip.AutoTransformDriftX ?? 0f;
        var autoTransformDriftY = clip.AutoTransformDriftY ?? 0f;
        var autoTransformScaleAmplitude = clip.AutoTransformScaleAmplitude ?? 0f;
        // Visibility defaults to fading from opacity 1 to 0 and persisting afterwards.
        var visibilityOpacityStart = clip.VisibilityOpacityStart ?? 1f;
        var visibilityOpacityEnd = clip.VisibilityOpacityEnd ?? 0f;
        var visibilityPersistent = clip.VisibilityPersistent ?? true;
        var cameraFollowSmoothing = clip.CameraFollowSmoothing ?? 0.5f;
        // Uses the same null-checking pattern as the clip plane normal; null means no follow
        // offset was stored.
        var cameraFollowOffset = clip.CameraFollowOffset is { } offsetDto
            ? new Vector3Value(offsetDto.X, offsetDto.Y, offsetDto.Z) : (Vector3Value?)null;
        var choiceTitle = clip.ChoiceTitle;
        // Options, style and input mode are converted by InteractiveChoiceDtoMapping, so their
        // null and default handling is decided there.
        var choiceOptions = InteractiveChoiceDtoMapping.ToDomainOptions(clip.ChoiceOptions);
        var choiceStyle = InteractiveChoiceDtoMapping.ToDomainStyle(clip.ChoiceStyle);
        var choiceInputMode = InteractiveChoiceDtoMapping.ToDomainInputMode(clip.ChoiceInputMode);
        var choiceTextInputPlaceholder = clip.ChoiceTextInputPlaceholder;
        var choiceTextInputValidationExpression = clip.ChoiceTextInputValidationExpression;
        var choiceTextInputResultVariableKey = clip.ChoiceTextInputResultVariableKey;
        var choiceTextInputSubmitLabel = clip.ChoiceTextInputSubmitLabel;
        var scriptId = clip.ScriptId;
        var scriptEventMode = clip.ScriptEventMode;
        var videoAssetId = TryParseAssetId(clip.VideoAssetId);
        var videoLoop = clip.VideoLoop ?? true;
        var videoMuted = clip.VideoMuted ?? false;
        var spriteAnimationName = clip.SpriteAnimationName;
        var spriteFlipX = clip.SpriteFlipX ?? false;
        var spriteAutoFlipByDirection = clip.SpriteAutoFlipByDirection;
        var spriteStateName = clip.SpriteStateName;
        var spriteFacingPolicy = clip.SpriteFacingPolicy;
        var capturedPoseId = clip.CapturedPoseId;
        // Null rotation and weight lists stay null. Bone and shape names are copied without the
        // trimming or blank fallback that pose bone adjustments get.
        var capturedPoseBoneRotations = clip.CapturedPoseBoneRotations?.Select(rotation => new PoseBoneRotation(rotation.BoneName, rotation.QuaternionX, rotation.QuaternionY, rotation.QuaternionZ, rotation.QuaternionW)).ToList();
        var capturedPoseBlendshapeWeights = clip.CapturedPoseBlendshapeWeights?.Select(weight => new PoseBlendshapeWeight(weight.ShapeName, weight.Weight)).ToList();
        var expressionIntensity = clip.ExpressionIntensity ?? 1f;
        var expressionTransitionSeconds = clip.ExpressionTransitionSeconds ?? 0.25f;
        // A missing TimeOffset becomes 0 and missing Weights a new empty dictionary, so every
        // keyframe carries a non-null weight map. A stored dictionary is passed through as is.
        var facialKeyframes = clip.FacialKeyframes?.Select(kf => new FacialKeyframeData(kf.TimeOffset ?? 0f, kf.Weights ?? new Dictionary<string, float>())).ToList();
        // Each shot gets a trimmed id or a new GUID and defaults to the name "Shot", spanning
        // normalized 0 to 1. TransitionMode is parsed ignoring case, so "cut" matches Cut, and
        // null or unrecognized text falls back to Cut. Transition time defaults to 0.5 seconds.
        var cameraRigShots = clip.CameraRigShots?.Select(shot => new CameraRigShot(
            string.IsNullOrWhiteSpace(shot.ShotId) ? Guid.NewGuid().ToString("N") : shot.ShotId.Trim(),
            string.IsNullOrWhiteSpace(shot.Name) ? "Shot" : shot.Name.Trim(),
            shot.StartNormalized ?? 0f,
            shot.EndNormalized ?? 1f,
            shot.FieldOfViewOverride,
            shot.FocusDistanceOverride,
            shot.LookAtTargetNodeId,
            Enum.TryParse<CameraRigTransitionMode>(shot.TransitionMode, true, out var tm) ? tm : CameraRigTransitionMode.Cut,
            shot.TransitionSeconds ?? 0.5f)).ToList();
        var cameraRigPlaybackMode = clip.CameraRigPlaybackMode;
        // Crossfade defaults to 0.5 seconds.
        var cameraRigCrossfadeSeconds = clip.CameraRigCrossfadeSeconds ?? 0.5f;
        var beatGroupId = clip.BeatGroupId;
        // Arguments are positional and must follow the constructor's parameter order exactly. Many
        // neighbouring parameters share a type such as float or nullable string, so swapping two
        // of them still compiles.
        return new SceneTimelineClip(clipId, name, clipType, startTime, duration, easing, targetNodeId, cameraStart, cameraEnd, transformStart, transformEnd, visible, poseAssetId, poseBoneAdjustments, expressionKey, animationAssetId, animationStartNormalizedTime, animationSpeed, animationRepeatCount, animationLoop, animationPlaying, audioAssetId, audioVolume, audioLoop, imageAssetId, imageScreenX, imageScreenY, imageWidth, imageOpacity, imageLayerOrder, lightColorHex, lightIntensity, lightDarkness, lightEffect, lightEffectSpeed, textTitle, textBody, textStyle, textFontFamily, textFontSize, textContainerWidth, textBackgroundColor, textColor, textTargetNodeId, textScreenX, textScreenY, textTailX, textAnchorOffsetX, textAnchorOffsetY, textAlign, textVerticalAlign, textSpeechEnabled, textSpeechRate, textSpeechPitch, textSpeechVoiceName, textSpeechAudioBase64, textSpeechAudioContentType, textSpeechAudioFileName, textSpeechAudioDurationSeconds, textSpeechAudioSignature, textSpeechMouthCues, textRevealMode, cameraCutMode, cameraCutTransitionSeconds, highlightMode, highlightColorHex, highlightIntensity, cutawayMode, cutawayOpacityStart, cutawayOpacityEnd, cutawayClipPlaneNormal, cutawayClipPlanePositionStart, cutawayClipPlanePositionEnd, pathRepeatCount, pathDirection, pathStartNormalized, pathAlignModeOverride, pathVisible, autoTransformSpeedDeg, autoTransformAxisTiltX, autoTransformAxisTiltZ, autoTransformRepeatCount, autoTransformPersistent, autoTransformDriftX, autoTransformDriftY, autoTransformScaleAmplitude, visibilityOpacityStart, visibilityOpacityEnd, visibilityPersistent, cameraFollowSmoothing, cameraFollowOffset, choiceTitle, choiceOptions, choiceStyle, choiceInputMode, choiceTextInputPlaceholder, choiceTextInputValidationExpression, choiceTextInputResultVariableKey, choiceTextInputSubmitLabel, scriptId, scriptEventMode, videoAssetId, videoLoop, videoMuted, spriteAnimationName, spriteFlipX, spriteAutoFlipByDirection, spriteStateName, spriteFacingPolicy, capturedPoseId, capturedPoseBoneRotations, capturedPoseBlendshapeWeights, expressionIntensity, expressionTransitionSeconds, facialKeyframes, cameraRigShots, cameraRigPlaybackMode, cameraRigCrossfadeSeconds, beatGroupId);
    }

    // ── Domain ↔ DTO reverse mapping helpers ──

    private static ScenePathKeyframeDto MapToDto(ScenePathKeyframe keyframe) => new(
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
        keyframe.CaptionStyle.ToString(),
        keyframe.CaptionTargetNodeId?.ToString(),
        keyframe.CaptionSpeechEnabled,
        keyframe.CaptionSpeechRate,
        keyframe.CaptionSpeechPitch,
        keyframe.CaptionSpeechVoiceName);
}
