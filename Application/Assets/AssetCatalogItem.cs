/*
 * Immutable records describe a catalog asset and, optionally, its sprite sheet, which in turn
 * lists animations and may hold a state machine.
 */
namespace MeldeTro.Application.Assets;

/// <summary>
/// Parameters after Version default to null or false, so callers may pass only the first eight;
/// record equality compares Tags by list reference, not by contents.
/// </summary>
public sealed record AssetCatalogItem(
    MeldeTro.Domain.Common.Identifiers.AssetId AssetId,
    MeldeTro.Domain.Assets.AssetType AssetType,
    string DisplayName,
    string Category,
    IReadOnlyList<string> Tags,
    string ThumbnailPath,
    string SourcePackageId,
    string Version,
    string? Format = null,
    string? PrimaryFilePath = null,
    string? ContentUrl = null,
    string? OptimizedFilePath = null,
    string? OptimizedContentUrl = null,
    string? LibraryType = null,
    string? SourceName = null,
    bool IsValidated = false,
    SpriteSheetDocument? SpriteSheet = null);

/// <summary>
/// StateMachine alone is optional; every layout number and the animation list must be given.
/// </summary>
public sealed record SpriteSheetDocument(
    int CellWidth,
    int CellHeight,
    int Columns,
    int Rows,
    int MarginX,
    int MarginY,
    int PaddingX,
    int PaddingY,
    int BorderCropX,
    int BorderCropY,
    bool PixelArt,
    string DefaultAnimation,
    IReadOnlyList<SpriteSheetAnimationDocument> Animations,
    SpriteStateMachineDocument? StateMachine = null);
