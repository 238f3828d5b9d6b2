/*
 * Each grid setting is a nullable int defaulting to null, so a caller can supply any subset of
 * them.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SpriteSheetGridOverrideMetadataDto(
    int? CellWidth = null,
    int? CellHeight = null,
    int? Columns = null,
    int? Rows = null,
    int? MarginX = null,
    int? MarginY = null,
    int? PaddingX = null,
    int? PaddingY = null,
    int? BorderCropX = null,
    int? BorderCropY = null);
