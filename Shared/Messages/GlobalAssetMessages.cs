/*
 * Immutable records for global assets: an optimization progress snapshot, and a metadata update
 * command that can nest sprite-sheet layout and animation details.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// As a record, two status snapshots compare equal when every member matches.
/// </summary>
public sealed record GlobalOptimizationStatusResponseDto(
    string Target,
    bool IsRunning,
    bool CanStop,
    string Scope,
    string StatusText,
    string? AssetId,
    string? AssetDisplayName,
    int ProcessedCount,
    int TotalCount,
    int OptimizedCount,
    int FailedCount,
    bool IsCanceled,
    bool IsCompleted,
    bool IsFailed);

/// <summary>
/// SpriteSheet defaults to null, so callers may leave it out.
/// </summary>
public sealed record GlobalAssetMetadataUpdateCommandDto(
    string AssetId,
    string DisplayName,
    string LibraryType,
    string SourceName,
    bool IsValidated,
    SpriteSheetMetadataDto? SpriteSheet = null);

/// <summary>
/// Only StateMachine has a default; every other member must be supplied.
/// </summary>
public sealed record SpriteSheetMetadataDto(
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
    string DefaultAnimation,
    IReadOnlyList<SpriteSheetAnimationMetadataDto> Animations,
    SpriteStateMachineMetadataDto? StateMachine = null);
