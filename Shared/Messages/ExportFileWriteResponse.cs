namespace MeldeTro.Shared.Messages;

/// <summary>
/// Antwort auf ein Datei-Schreiben.
/// </summary>
public sealed record ExportFileWriteResponseDto(
    bool Success,
    string? Message = null);
