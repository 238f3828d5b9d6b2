/*
 * Holds a type tag plus optional string, number and boolean parameters for one runtime script
 * action, normalised once in the constructor and exposed as read-only properties. Each string
 * parameter is stored trimmed, or as null when it is null, empty or whitespace. Numbers and
 * booleans pass through unchanged, except the duration, which is filtered to positive values. The
 * record checks no combination of fields against the type.
 */
namespace MeldeTro.Domain.Scenes;

public sealed record RuntimeScriptAction
{
    public RuntimeScriptAction(
        RuntimeScriptActionType type,
        string? variableKey = null,
        double? numberValue = null,
        string? stringValue = null,
        bool? booleanValue = null,
        string? targetNodeId = null,
        double? timeSeconds = null,
        string? message = null,
        string? overlayId = null,
        string? assetId = null,
        string? colorHex = null,
        double? intensity = null,
        double? darkness = null,
        double? volume = null,
        bool? loop = null,
        string? space = null,
        double? x = null,
        double? y = null,
        double? z = null,
        string? parentNodeId = null,
        double? durationSeconds = null,
        string? easing = null,
        bool? lookAtContinuous = null,
        string? lookAtAxisLock = null)
    {
        Type = type;
        // Blank strings collapse to null so callers test only for null, e.g. "  score " is stored
        // as "score" and "   " as null; the same rule repeats for every string below.
        VariableKey = string.IsNullOrWhiteSpace(variableKey) ? null : variableKey.Trim();
        NumberValue = numberValue;
        StringValue = string.IsNullOrWhiteSpace(stringValue) ? null : stringValue.Trim();
        BooleanValue = booleanValue;
        TargetNodeId = string.IsNullOrWhiteSpace(targetNodeId) ? null : targetNodeId.Trim();
        TimeSeconds = timeSeconds;
        Message = string.IsNullOrWhiteSpace(message) ? null : message.Trim();
        OverlayId = string.IsNullOrWhiteSpace(overlayId) ? null : overlayId.Trim();
        AssetId = string.IsNullOrWhiteSpace(assetId) ? null : assetId.Trim();
        ColorHex = string.IsNullOrWhiteSpace(colorHex) ? null : colorHex.Trim();
        Intensity = intensity;
        Darkness = darkness;
        Volume = volume;
        Loop = loop;
        Space = string.IsNullOrWhiteSpace(space) ? null : space.Trim();
        // Coordinates, intensity, darkness and volume are stored as given with no range or
        // finiteness check.
        X = x;
        Y = y;
        Z = z;
        ParentNodeId = string.IsNullOrWhiteSpace(parentNodeId) ? null : parentNodeId.Trim();
        // Only a positive duration survives: 1.5 stays 1.5, while 0, -2, null and NaN (which fails
        // the > 0 pattern) all become null.
        DurationSeconds = durationSeconds is > 0 ? durationSeconds : null;
        Easing = string.IsNullOrWhiteSpace(easing) ? null : easing.Trim();
        LookAtContinuous = lookAtContinuous;
        LookAtAxisLock = string.IsNullOrWhiteSpace(lookAtAxisLock) ? null : lookAtAxisLock.Trim();
    }

    /// <summary>
    /// Being a sealed record, equality compares every property, so two actions built from
    /// differently padded but equal trimmed strings compare equal.
    /// </summary>
    public RuntimeScriptActionType Type { get; }

    public string? VariableKey { get; }

    public double? NumberValue { get; }

    public string? StringValue { get; }

    public bool? BooleanValue { get; }

    public string? TargetNodeId { get; }

    public double? TimeSeconds { get; }

    public string? Message { get; }

    public string? OverlayId { get; }

    public string? AssetId { get; }

    public string? ColorHex { get; }

    public double? Intensity { get; }

    public double? Darkness { get; }

    public double? Volume { get; }

    public bool? Loop { get; }

    public string? Space { get; }

    public double? X { get; }

    public double? Y { get; }

    public double? Z { get; }

    public string? ParentNodeId { get; }

    public double? DurationSeconds { get; }

    public string? Easing { get; }

    public bool? LookAtContinuous { get; }

    public string? LookAtAxisLock { get; }
}
