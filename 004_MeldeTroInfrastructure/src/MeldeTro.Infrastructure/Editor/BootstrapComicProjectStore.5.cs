using System.Text.Json;
using MeldeTro.Application.Abstractions.Persistence;
using MeldeTro.Domain.Editor;
using MeldeTro.Shared.Contracts;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
#pragma warning disable IDE1006
    private sealed record RuntimeScriptActionDto(
        string Type,
        string? VariableKey,
        double? NumberValue,
        string? StringValue,
        bool? BooleanValue,
        string? TargetNodeId,
        double? TimeSeconds,
        string? Message,
        string? OverlayId,
        string? AssetId,
        string? ColorHex,
        double? Intensity,
        double? Darkness,
        double? Volume,
        bool? Loop,
        string? Space,
        double? X,
        double? Y,
        double? Z,
        string? ParentNodeId,
        double? DurationSeconds,
        string? Easing,
        bool? LookAtContinuous,
        string? LookAtAxisLock);

    private sealed record RuntimeScriptDto(
        string ScriptId,
        string Name,
        bool IsEnabled,
        string Trigger,
        string? TargetSensorId,
        IReadOnlyList<RuntimeScriptActionDto> Actions,
        string? OwnerNodeId);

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
