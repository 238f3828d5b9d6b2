/*
 * Immutable records with value equality hold timeline data: a mouth cue spanning start and end
 * seconds, and one camera frame's settings.
 */
namespace MeldeTro.Application.Editor;

public sealed record SceneTimelineMouthCueDocument(
    float StartSeconds,
    float EndSeconds,
    string Value);

public sealed record SceneTimelineCameraFrameDocument(
    float Zoom,
    float Rotation,
    float Height,
    float Distance,
    float Perspective,
    float TargetX,
    float TargetY,
    float TargetZ);
