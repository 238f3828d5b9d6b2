/*
 * Immutable positional message records with value equality and no logic; only the appearance
 * record gives every parameter a default.
 */
namespace MeldeTro.Shared.Messages;

/// <summary>
/// Built with no arguments, it has the panel border on, the technical overlay off and every colour
/// left null.
/// </summary>
public sealed record SceneComicDraftAppearanceDto(
    bool PanelBorderEnabled = true,
    bool PanelTechnicalOverlayEnabled = false,
    string? TitleColorHex = null,
    string? MetaColorHex = null,
    string? CaptionTextColorHex = null,
    string? CaptionFillColorHex = null,
    string? HeaderFillColorHex = null,
    string? HeaderTextColorHex = null,
    string? FooterFillColorHex = null,
    string? FooterTextColorHex = null);

public sealed record SceneComicShotBufferItemDto(
    string ShotId,
    int ShotOrder,
    string SourcePanelId,
    string Title,
    string ThumbnailUrl,
    PanelFramingDto Framing,
    PanelBoundsDto DefaultBounds,
    string SceneId,
    string PresentationMode);

public sealed record ComicPanelEditorialDraftDto(
    string Role,
    string Caption,
    string Body,
    string Accent);

/// <summary>
/// Every member is required, and nothing here checks the path or dimensions.
/// </summary>
public sealed record ThumbnailGeneratedEventDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string RelativePath,
    int Width,
    int Height);
