/*
 * Pick result holding a pending import id, file details and a preview URL.
 */
namespace MeldeTro.Shared.Messages;

public sealed record AssetImportPickResponseDto(
    bool Success,
    string PendingImportId,
    string DisplayName,
    string FileName,
    string Format,
    string PreviewContentUrl,
    string? Message = null,
    int ImportedCount = 0);
