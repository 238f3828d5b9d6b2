/*
 * Immutable records for an asset catalog request, with search text plus type and tag filter lists,
 * and its reply, a list of items giving each asset's files, URLs, origin and validation flag.
 */
namespace MeldeTro.Shared.Messages;

public sealed record AssetsCatalogQueryDto(
    string SearchText,
    IReadOnlyList<string> AssetTypes,
    IReadOnlyList<string> Tags);

/// <summary>
/// SpriteSheet is the only optional parameter and defaults to null, so callers may omit it.
/// </summary>
public sealed record AssetCatalogItemDto(
    string AssetId,
    string AssetType,
    string DisplayName,
    string Category,
    IReadOnlyList<string> Tags,
    string ThumbnailPath,
    string SourcePackageId,
    string Version,
    string Format,
    string PrimaryFilePath,
    string ContentUrl,
    string OptimizedFilePath,
    string OptimizedContentUrl,
    string LibraryType,
    string SourceName,
    bool IsValidated,
    SpriteSheetMetadataDto? SpriteSheet = null);

public sealed record AssetsCatalogResponseDto(
    IReadOnlyList<AssetCatalogItemDto> Items);
