namespace MeldeTro.Shared.Messages;

/// <summary>
/// Schreibt eine Base64-codierte Binaerdatei auf die Festplatte.
/// </summary>
public sealed record ExportFileWriteCommandDto(
    string FilePath,
    string Base64Content);
