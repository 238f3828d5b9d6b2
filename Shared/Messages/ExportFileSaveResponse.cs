namespace MeldeTro.Shared.Messages;

/// <summary>
/// Antwort auf einen Datei-Speichern-Request.
/// Success = false bedeutet: abgebrochen oder Fehler.
/// </summary>
public sealed record ExportFileSaveResponseDto(
    bool Success,
    string? SelectedPath,
    string? Message = null);
