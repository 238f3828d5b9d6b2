/*
 * Declares two private records for the partial store class: a mouth cue with an optional time
 * span, and a camera frame.
 */
using System.Collections.Generic;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Both time bounds are nullable, so a cue can lack a start or an end.
    /// </summary>
    private sealed record SceneTimelineMouthCueDto(float? StartSeconds, float? EndSeconds, string Value);

    /// <summary>
    /// Every camera setting is nullable, so each can be left unset on its own.
    /// </summary>
    private sealed record SceneTimelineCameraFrameDto(
        float? Zoom,
        float? Rotation,
        float? Height,
        float? Distance,
        float? Perspective,
        float? TargetX,
        float? TargetY,
        float? TargetZ);
}
