namespace MeldeTro.Shared.Messages;

/// <summary>
/// Fordert einen Datei-Speichern-Dialog aus der WebView-Schicht an.
/// </summary>
public sealed record ExportFileSaveCommandDto(
    string? InitialPath = null,
    string? Description = null,
    string? Filter = null,                      // z.B. "zip|Comic Bundle (*.zip)|All Files|*.*"
    string? SuggestedFileName = null);
