/*
 * Immutable positional records bundle settings for a water surface, an audio emitter and a 2D
 * sprite as plain strings, numbers and flags, and compare by value.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SceneWaterSurfaceSettingsDto(
    string ColorHex,
    float Opacity,
    float Width,
    float Depth,
    float WaveHeight,
    float WaveSpeed,
    float FoamAmount,
    bool DebugDrawBounds);

/// <summary>
/// Only the asset id may be null; rolloff and target modes are free-form strings.
/// </summary>
public sealed record SceneAudioEmitterSettingsDto(
    bool Enabled,
    string? AudioAssetId,
    string AudioAssetName,
    float Volume,
    bool Loop,
    float MinDistance,
    float MaxDistance,
    string RolloffMode,
    string TargetMode,
    bool AutoPlay,
    bool DebugDrawRange);

/// <summary>
/// Nullable bools allow null beside true and false; the last three parameters default to null, so
/// constructor calls may omit them.
/// </summary>
public sealed record Sprite2DSettingsDto(
    string? InitialAnimation,
    bool? Billboard3D,
    bool? FlipX,
    bool? AutoFlipByDirection,
    bool? StateMachineEnabled = null,
    string? StateMachineInitialState = null,
    IReadOnlyDictionary<string, object>? StateMachineParams = null);
