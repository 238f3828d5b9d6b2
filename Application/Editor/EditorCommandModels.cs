/*
 * Immutable records that carry editor command results, asset optimization outcomes and progress,
 * generated thumbnail details, and asset metadata edits; as records they compare by value.
 */
namespace MeldeTro.Application.Editor;

public sealed record SaveProjectResult(
    Projects.ProjectDocument Project,
    string RootDirectory,
    DateTimeOffset SavedAtUtc);

public sealed record AssetOptimizationRunDocument(
    bool Success,
    string Message);

/// <summary>
/// A progress snapshot that pairs processed, optimized and failed counts against the total with
/// separate canceled, completed and failed flags.
/// </summary>
public sealed record AssetOptimizationStatusDocument(
    string Target,
    bool IsRunning,
    bool CanStop,
    string Scope,
    string StatusText,
    string AssetId,
    string AssetDisplayName,
    int ProcessedCount,
    int TotalCount,
    int OptimizedCount,
    int FailedCount,
    bool IsCanceled,
    bool IsCompleted,
    bool IsFailed);

public sealed record AssetThumbnailDocument(
    Domain.Common.Identifiers.AssetId AssetId,
    string ThumbnailPath,
    int Width,
    int Height,
    DateTimeOffset GeneratedAtUtc);

/// <summary>
/// SpriteSheet defaults to null, so callers may leave it out.
/// </summary>
public sealed record AssetMetadataUpdateDocument(
    string DisplayName,
    string LibraryType,
    string SourceName,
    bool IsValidated,
    Assets.SpriteSheetDocument? SpriteSheet = null);
