using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

/// <summary>
/// Document-layer timeline model for the Unity-style sequencer UI.
/// </summary>
public sealed record SceneTimelineDocument(
    float DurationSeconds,
    IReadOnlyList<SceneTimelineClipDocument> Clips,
    float? EditorPixelsPerSecond = null);

/// <summary>
/// Scene-local runtime variable document.
/// </summary>
public sealed record RuntimeVariableDocument(
    string Key,
    RuntimeVariableType Type,
    double? NumberValue,
    string? StringValue,
    bool? BooleanValue,
    string? Description);

/// <summary>
/// Timeline script operation.
/// </summary>
public sealed record RuntimeScriptActionDocument(
    RuntimeScriptActionType Type,
    string? VariableKey,
    double? NumberValue,
    string? StringValue,
    bool? BooleanValue,
    string? TargetNodeId,
    double? TimeSeconds,
    string? Message,
    string? OverlayId = null,
    string? AssetId = null,
    string? ColorHex = null,
    double? Intensity = null,
    double? Darkness = null,
    double? Volume = null,
    bool? Loop = null,
    string? Space = null,
    double? X = null,
    double? Y = null,
    double? Z = null,
    string? ParentNodeId = null,
    double? DurationSeconds = null,
    string? Easing = null,
    bool? LookAtContinuous = null,
    string? LookAtAxisLock = null);
