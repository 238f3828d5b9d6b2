/*
 * Immutable records describe a sprite sheet's grid layout, its named animations with frame lists
 * and frame rates, and an optional state machine.
 */
using System.Text.Json;

namespace MeldeTro.Infrastructure.Editor;

/// <summary>
/// StateMachine may be omitted and defaults to null.
/// </summary>
internal sealed record SpriteSheetMetadata(
    int CellWidth,
    int CellHeight,
    int Columns,
    int Rows,
    int MarginX,
    int MarginY,
    int PaddingX,
    int PaddingY,
    int BorderCropX,
    int BorderCropY,
    bool PixelArt,
    string? DefaultAnimation,
    IReadOnlyList<SpriteSheetAnimationMetadata> Animations,
    SpriteStateMachineMetadata? StateMachine = null);
/// <summary>
/// Each animation may carry its own image asset and grid override.
/// </summary>
internal sealed record SpriteSheetAnimationMetadata(string Name, IReadOnlyList<int> Frames, float Fps, bool Loop, string? ImageAssetId = null, SpriteSheetGridOverrideMetadata? GridOverride = null);
/// <summary>
/// All fields default to null, so an override may set any subset of them.
/// </summary>
internal sealed record SpriteSheetGridOverrideMetadata(
    int? CellWidth = null,
    int? CellHeight = null,
    int? Columns = null,
    int? Rows = null,
    int? MarginX = null,
    int? MarginY = null,
    int? PaddingX = null,
    int? PaddingY = null,
    int? BorderCropX = null,
    int? BorderCropY = null);
