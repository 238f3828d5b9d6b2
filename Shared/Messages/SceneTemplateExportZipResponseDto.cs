/*
 * Reports the outcome of an export; FilePath and Message stay null when omitted.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateExportZipResponseDto(
    bool Success,
    string? FilePath = null,
    string? Message = null);
