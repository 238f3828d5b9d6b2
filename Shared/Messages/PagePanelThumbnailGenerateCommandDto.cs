/*
 * Addresses one panel by project, page and panel ids, with optional PNG snapshot data and its
 * width and height, each defaulting to null.
 */
namespace MeldeTro.Shared.Messages;

public sealed record PagePanelThumbnailGenerateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string? SnapshotBase64Png = null,
    int? SnapshotWidth = null,
    int? SnapshotHeight = null);
