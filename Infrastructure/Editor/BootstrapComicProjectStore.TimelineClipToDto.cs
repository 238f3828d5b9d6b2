/*
 * Converts a domain SceneTimelineClip into a flat SceneTimelineClipDto for editor transfer or
 * storage, copying every clip setting into one positional record. Enum settings become their
 * member names through ToString, optional identifiers become strings or null, and nested camera
 * frames, vectors, pose data, mouth cues and camera rig shots become their own DTO types.
 * Transforms and interactive choice data go through MapTransformDto and
 * InteractiveChoiceDtoMapping rather than being built here. The method only reads the clip, so the
 * clip is left unchanged and the result depends only on its current values.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Net.Http.Json;
using System.Net.Http;
using System.Text.Json.Serialization;
using MeldeTro.Domain.Scenes;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Poses;
using MeldeTro.Shared.Messages;
using Microsoft.Extensions.Options;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Builds the DTO in one expression, turning each optional part into null when it is absent.
    /// CameraStart and CameraEnd become null when unset; otherwise each is flattened so its Target
    /// point fills three separate X, Y and Z arguments. CutawayClipPlaneNormal and
    /// CameraFollowOffset become a Vector3Dto only when the pattern match finds a value. The
    /// collections are not treated alike. PoseBoneAdjustments and TextSpeechMouthCues always become
    /// a list, which may be empty. CapturedPoseBoneRotations, CapturedPoseBlendshapeWeights,
    /// FacialKeyframes and CameraRigShots become null when they have no entries. For example, a
    /// clip with zero facial keyframes sends null, while a clip with one keyframe sends a
    /// one-element list.
    /// </summary>
    private static SceneTimelineClipDto MapSceneTimelineClipDto(SceneTimelineClip clip)
    {
        // Arguments bind by position, so their order must match the parameter order of the
        // SceneTimelineClipDto constructor exactly. Many neighbouring parameters share a type,
        // such as the double image, light, text and cutaway values or the string colour and name
        // values. If two of them are swapped, the code still compiles but the values land in the
        // wrong fields. Each Select is ended with ToList, so every projection runs right away and
        // the DTO holds finished lists instead of deferred queries over the clip. Camera rig shots
        // also turn their TransitionMode into its name, in the same way as the clip-level enums.
        return new SceneTimelineClipDto(
            clip.ClipId,
            clip.Name,
            clip.ClipType.ToString(),
            clip.StartTimeSeconds,
            clip.DurationSeconds,
            clip.Easing.ToString(),
            clip.TargetNodeId?.ToString(),
            clip.CameraStart is null
                ? null
                : new SceneTimelineCameraFrameDto(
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
                : new SceneTimelineCameraFrameDto(
                    clip.CameraEnd.Zoom,
                    clip.CameraEnd.Rotation,
                    clip.CameraEnd.Height,
                    clip.CameraEnd.Distance,
                    clip.CameraEnd.Perspective,
                    clip.CameraEnd.Target.X,
                    clip.CameraEnd.Target.Y,
                    clip.CameraEnd.Target.Z),
            MapTransformDto(clip.TransformStart),
            MapTransformDto(clip.TransformEnd),
            clip.Visible,
            clip.PoseAssetId?.ToString(),
            clip.PoseBoneAdjustments
                .Select(adjustment => new PoseBoneAdjustmentDto(adjustment.BoneName, adjustment.RotationX, adjustment.RotationY, adjustment.RotationZ))
                .ToList(),
            clip.ExpressionKey,
            clip.AnimationAssetId?.ToString(),
            clip.AnimationStartNormalizedTime,
            clip.AnimationSpeed,
            clip.AnimationRepeatCount,
            clip.AnimationLoop,
            clip.AnimationPlaying,
            clip.AudioAssetId?.ToString(),
            clip.AudioVolume,
            clip.AudioLoop,
            clip.ImageAssetId?.ToString(),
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
            clip.TextStyle.ToString(),
            clip.TextFontFamily,
            clip.TextFontSize,
            clip.TextContainerWidth,
            clip.TextBackgroundColor,
            clip.TextColor,
            clip.TextTargetNodeId?.ToString(),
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
                .Select(cue => new SceneTimelineMouthCueDto(cue.StartSeconds, cue.EndSeconds, cue.Value))
                .ToList(),
            clip.TextRevealMode,
            clip.CameraCutMode.ToString(),
            clip.CameraCutTransitionSeconds,
            clip.HighlightMode,
            clip.HighlightColorHex,
            clip.HighlightIntensity,
            clip.CutawayMode,
            clip.CutawayOpacityStart,
            clip.CutawayOpacityEnd,
            clip.CutawayClipPlaneNormal is { } clipPlaneNormal
                ? new Vector3Dto(clipPlaneNormal.X, clipPlaneNormal.Y, clipPlaneNormal.Z)
                : null,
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
            clip.CameraFollowOffset is { } followOffset
                ? new Vector3Dto(followOffset.X, followOffset.Y, followOffset.Z)
                : null,
            clip.ChoiceTitle,
            InteractiveChoiceDtoMapping.ToDto(clip.ChoiceOptions),
            InteractiveChoiceDtoMapping.ToDto(clip.ChoiceStyle),
            clip.ChoiceInputMode.ToString(),
            clip.ChoiceTextInputPlaceholder,
            clip.ChoiceTextInputValidationExpression,
            clip.ChoiceTextInputResultVariableKey,
            clip.ChoiceTextInputSubmitLabel,
            clip.ScriptId,
            clip.ScriptEventMode,
            clip.VideoAssetId?.ToString(),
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
                    .Select(rotation => new PoseBoneRotationDto(rotation.BoneName, rotation.QuaternionX, rotation.QuaternionY, rotation.QuaternionZ, rotation.QuaternionW))
                    .ToList()
                : null,
            clip.CapturedPoseBlendshapeWeights.Count > 0
                ? clip.CapturedPoseBlendshapeWeights
                    .Select(weight => new PoseBlendshapeWeightDto(weight.ShapeName, weight.Weight))
                    .ToList()
                : null,
            clip.ExpressionIntensity,
            clip.ExpressionTransitionSeconds,
            clip.FacialKeyframes.Count > 0
                ? clip.FacialKeyframes
                    .Select(kf => new FacialKeyframeDto(kf.TimeOffset, kf.Weights))
                    .ToList()
                : null,
            clip.CameraRigShots.Count > 0
                ? clip.CameraRigShots
                    .Select(shot => new CameraRigShotDto(
                        shot.ShotId,
                        shot.Name,
                        shot.StartNormalized,
                        shot.EndNormalized,
                        shot.FieldOfViewOverride,
                        shot.FocusDistanceOverride,
                        shot.LookAtTargetNodeId,
                        shot.TransitionMode.ToString(),
                        shot.TransitionSeconds))
                    .ToList()
                : null,
            clip.CameraRigPlaybackMode,
            clip.CameraRigCrossfadeSeconds,
            clip.BeatGroupId);
    }
}
