namespace MeldeTro.Shared.Messages;

/// <summary>
/// Speichert die Video-Bytes des Screensaver-Videos.
/// </summary>
public sealed record ScreensaverVideoSaveCommandDto(
    string Base64Content,   // Base64-codierter Inhalt der Videodatei
    string FileExtension);  // z.B. "webm" (ohne Punkt)
