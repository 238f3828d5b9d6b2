/*
 * Declares two immutable positional records in the store: one for a runtime script with its action
 * list and optional sensor and owner links, one for a scene path keyframe.
 */
using System.Text.Json;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
#pragma warning disable IDE1006
    /// <summary>
    /// Record equality compares Actions by list reference, not by its contents.
    /// </summary>
    private sealed record RuntimeScriptDto(
        string ScriptId,
        string Name,
        bool IsEnabled,
        string Trigger,
        string? TargetSensorId,
        IReadOnlyList<RuntimeScriptActionDto> Actions,
        string? OwnerNodeId);

    /// <summary>
    /// Target coordinates, hold time and each caption setting are nullable, so a keyframe can leave
    /// any of them out.
    /// </summary>
    private sealed record ScenePathKeyframeDto(
        string KeyframeId,
        string Name,
        float Zoom,
        float Rotation,
        float Height,
        float Distance,
        float Perspective,
        float? TargetX,
        float? TargetY,
        float? TargetZ,
        float? HoldDurationSeconds,
        string? CaptionTitle,
        string? CaptionText,
        string? CaptionStyle,
        string? CaptionTargetNodeId,
        bool? CaptionSpeechEnabled,
        float? CaptionSpeechRate,
        float? CaptionSpeechPitch,
        string? CaptionSpeechVoiceName);
#pragma warning restore IDE1006
}
