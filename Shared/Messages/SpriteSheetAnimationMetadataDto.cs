/*
 * Immutable animation record: name, frame list, rate and loop flag, plus an image and grid
 * override that default to null.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SpriteSheetAnimationMetadataDto(
    string Name,
    IReadOnlyList<int> Frames,
    float Fps,
    bool Loop,
    string? ImageAssetId = null,
    SpriteSheetGridOverrideMetadataDto? GridOverride = null);
