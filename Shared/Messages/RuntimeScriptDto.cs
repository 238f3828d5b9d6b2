/*
 * Holds a runtime script as plain data: a script record with an enabled flag, a trigger string and
 * an optional list of actions, each action being a flat record of optional fields.
 */
namespace MeldeTro.Shared.Messages;

/// <summary>
/// Only Type is required and every other field defaults to null, so callers set just the fields an
/// action uses; nothing here ties a given Type value to the fields it needs.
/// </summary>
public sealed record RuntimeScriptActionDto(
    string Type,
    string? VariableKey = null,
    double? NumberValue = null,
    string? StringValue = null,
    bool? BooleanValue = null,
    string? TargetNodeId = null,
    double? TimeSeconds = null,
    string? Message = null,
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

/// <summary>
/// Actions defaults to null rather than an empty list, so code that reads a script must handle a
/// null list.
/// </summary>
public sealed record RuntimeScriptDto(
    string ScriptId,
    string Name,
    bool IsEnabled,
    string Trigger,
    string? TargetSensorId = null,
    IReadOnlyList<RuntimeScriptActionDto>? Actions = null,
    string? OwnerNodeId = null);
