/*
 * Immutable records carry asset optimization status and commands to pick, confirm, delete or
 * optimize assets, stop optimization and query status, with value equality from the record
 * keyword.
 */
namespace MeldeTro.Shared.Messages;

public sealed record ProjectOptimizationStatusResponseDto(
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

public sealed record GlobalAssetImportPickCommandDto(
    string ImportCategory);

/// <summary>
/// The snapshot fields default to null, so a confirm can be built from the pending import id alone.
/// </summary>
public sealed record GlobalAssetImportConfirmCommandDto(
    string PendingImportId,
    string? SnapshotBase64Png = null,
    int? SnapshotWidth = null,
    int? SnapshotHeight = null);

public sealed record GlobalAssetDeleteCommandDto(
    string AssetId);

public sealed record GlobalAssetOptimizeCommandDto(
    string AssetId);

/// <summary>
/// These parameterless records hold no data, so only the record type tells one request from
/// another.
/// </summary>
public sealed record GlobalAssetsOptimizeCommandDto;

public sealed record GlobalOptimizationStopCommandDto;

public sealed record GlobalOptimizationStatusQueryDto;
