namespace MeldeTro.Shared.Messages;

/// <summary>
/// Setzt den UI-Zoom der laufenden Interaktiv-App direkt (Percent, z.B. 133 = 1.33x).
/// </summary>
public sealed record AppUiZoomSetCommandDto(double ZoomPercent);
