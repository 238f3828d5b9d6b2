/*
 * Immutable positional records that describe scene path keyframes, scene timelines and typed
 * runtime variables.
 */
using System.Text.Json.Nodes;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Each keyframe pairs camera values and a hold time with caption and speech settings, and every
/// parameter is required.
/// </summary>
public sealed record ScenePathKeyframeDto(
    string KeyframeId,
    string Name,
    float Zoom,
    float Rotation,
    float Height,
    float Distance,
    float Perspective,
    float TargetX,
    float TargetY,
    float TargetZ,
    float HoldDurationSeconds,
    string CaptionTitle,
    string CaptionText,
    string CaptionStyle,
    string CaptionTargetNodeId,
    bool CaptionSpeechEnabled,
    float CaptionSpeechRate,
    float CaptionSpeechPitch,
    string CaptionSpeechVoiceName);

/// <summary>
/// EditorPixelsPerSecond may be omitted, in which case it is null.
/// </summary>
public sealed record SceneTimelineDto(
    float DurationSeconds,
    IReadOnlyList<SceneTimelineClipDto> Clips,
    float? EditorPixelsPerSecond = null);

/// <summary>
/// The value and description parameters default to null, so a caller can set only the ones it
/// needs.
/// </summary>
public sealed record RuntimeVariableDto(
    string Key,
    string Type,
    double? NumberValue = null,
    string? StringValue = null,
    bool? BooleanValue = null,
    string? Description = null);
