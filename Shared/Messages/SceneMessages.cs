/*
 * Immutable records that carry scene edits and one camera frame; every command names its target by
 * project, page and panel id, and the three character commands also name a character node.
 */
namespace MeldeTro.Shared.Messages;

/// <summary>
/// Eight plain floats, none checked or clamped here.
/// </summary>
public sealed record SceneTimelineCameraFrameDto(
    float Zoom,
    float Rotation,
    float Height,
    float Distance,
    float Perspective,
    float TargetX,
    float TargetY,
    float TargetZ);

public sealed record SceneCompositionUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    SceneCompositionDto Composition);

public sealed record SceneCharacterPoseApplyCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string CharacterNodeId,
    string PoseId);

public sealed record SceneCharacterExpressionApplyCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string CharacterNodeId,
    string ExpressionKey,
    float? BlendWeight = null);

/// <summary>
/// NormalizedTime and AnimationRepeatCount are taken as given, with no range check.
/// </summary>
public sealed record SceneCharacterAnimationApplyCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string CharacterNodeId,
    string AnimationAssetId,
    float NormalizedTime,
    int AnimationRepeatCount,
    bool IsPlaying);
