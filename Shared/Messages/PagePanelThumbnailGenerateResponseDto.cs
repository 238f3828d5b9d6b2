/*
 * Reports whether thumbnail generation succeeded, with the thumbnail's path, width, height and an
 * optional message.
 */
namespace MeldeTro.Shared.Messages;

public sealed record PagePanelThumbnailGenerateResponseDto(
    bool Success,
    string ThumbnailPath,
    int Width,
    int Height,
    string? Message = null);
