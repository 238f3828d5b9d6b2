namespace MeldeTro.Shared.Messages;

/// <summary>
/// Fordert einen Folder-Picker aus der WebView-Schicht an.
/// </summary>
public sealed record ExportDirectoryPickCommandDto(
    string? InitialPath = null,
    string? Description = null);
