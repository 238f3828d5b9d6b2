/*
 * Immutable records that describe sprite-sheet animations, optional grid overrides for each
 * animation, and a sprite state machine with typed parameters, states and transitions. They hold
 * data only and carry no behaviour.
 */
namespace MeldeTro.Application.Assets;

public sealed record SpriteSheetAnimationDocument(
    string Name,
    IReadOnlyList<int> Frames,
    float Fps,
    bool Loop,
    string? ImageAssetId = null,
    SpriteSheetGridOverrideDocument? GridOverride = null);

/// <summary>
/// Each field is nullable and defaults to null, so an override can supply only some grid values.
/// </summary>
public sealed record SpriteSheetGridOverrideDocument(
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

public sealed record SpriteStateMachineDocument(
    string DefaultState,
    IReadOnlyList<SpriteStateParameterDocument> Parameters,
    IReadOnlyList<SpriteStateDocument> States,
    IReadOnlyList<SpriteStateTransitionDocument> Transitions);

public sealed record SpriteStateParameterDocument(
    string Name,
    string Type,
    SpriteStateValueDocument DefaultValue);

/// <summary>
/// Holds a boolean slot and a number slot, both nullable and defaulting to null.
/// </summary>
public sealed record SpriteStateValueDocument(
    bool? BooleanValue = null,
    float? NumberValue = null);
