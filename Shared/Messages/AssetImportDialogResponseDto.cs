/*
 * Dialog import result; Message defaults to null and ImportedCount to zero.
 */
namespace MeldeTro.Shared.Messages;

public sealed record AssetImportDialogResponseDto(
    bool Success,
    string AssetId,
    string DisplayName,
    string Category,
    string RelativePath,
    string? Message = null,
    int ImportedCount = 0);
