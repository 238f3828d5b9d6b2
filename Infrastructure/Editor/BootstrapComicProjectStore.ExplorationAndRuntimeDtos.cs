/*
 * Declares the private, immutable record shapes for exploration settings, the player definition,
 * runtime variables and runtime script actions; nearly every member is nullable, so a value left
 * out of stored data can stay null instead of taking a default.
 */
#nullable enable

using System.Collections.Generic;
using System.Text.Json;
using MeldeTro.Shared;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Every member is optional, from movement tuning to spawn and visual references.
    /// </summary>
    private sealed record PlayerDefinitionDto(
        bool? Enabled,
        string? ControllerMode,
        string? SpawnMode,
        string? SpawnNodeId,
        float? MoveSpeed,
        float? TurnSpeed,
        float? LookSensitivity,
        bool? GravityEnabled,
        bool? JumpEnabled,
        string? VisualAssetId,
        string? VisualNodeId);

    /// <summary>
    /// The switches are nullable but Player is not, so the player block is declared as always
    /// present.
    /// </summary>
    private sealed record ExplorationSettingsDto(
        bool? Enabled,
        bool? LoopTimeline,
        bool? AllowMouseLook,
        bool? AllowArrowMovement,
        bool? AllowPointerLock,
        PlayerDefinitionDto Player);

    /// <summary>
    /// Key alone is required; Type sits beside separate number, string and boolean slots, so one
    /// shape holds variables of any of those kinds.
    /// </summary>
    private sealed record RuntimeVariableDto(
        string Key,
        string? Type,
        double? NumberValue,
        string? StringValue,
        bool? BooleanValue,
        string? Description);

    /// <summary>
    /// One flat shape covers differing actions: Type names the action, and the optional fields
    /// carry whatever target, value, timing, audio, light or transform data it uses.
    /// </summary>
    private sealed record RuntimeScriptActionDto(
        string? Type,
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
}
