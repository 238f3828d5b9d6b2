namespace MeldeTro.Shared.Messages;

/// <summary>
/// Antwort auf einen Folder-Picker-Request.
/// Success = false bedeutet: abgebrochen oder Fehler.
/// </summary>
public sealed record ExportDirectoryPickResponseDto(
    bool Success,
    string? SelectedPath,
    string? Message = null);
