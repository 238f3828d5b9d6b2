using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// One-shot command carrying the scene and assets for a web player export.
/// </summary>
/// <param name="SingleFile">
/// When <c>true</c>, the export is written as one self-contained file.
/// </param>
public sealed record WebPlayerExportStartCommandDto(
    string ProjectId,
    string SceneJson,
    IReadOnlyList<WebPlayerExportAssetDto> Assets,
    bool SingleFile = false,
    string? Title = null,
    string? SuggestedName = null,
    bool ScreenSaver = false,
    string? ScreenSaverVideoPath = null,
    bool Wallpaper = false);

// ---------------------------------------------------------------------------
// Response
// ---------------------------------------------------------------------------

/// <summary>
/// Immediate command response.
/// </summary>
public sealed record WebPlayerExportStartResponseDto(
    bool Success,
    string? OutputPath = null,
    string? Message = null);
