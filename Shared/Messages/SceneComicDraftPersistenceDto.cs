namespace MeldeTro.Shared.Messages;

/// <summary>Brouillon BD liste + rails persisté dans <c>scene-comic-draft.json</c>.</summary>
/// <param name="PagePanelBoundsDraftByPanelId">Brouillon de rectangles éditorial (id planche → id case). Absent sur les anciens JSON.</param>
/// <param name="ComicPanelEditorialByPanelId">Overlay éditorial par case (texte, dialogues, SFX). Absent sur les anciens JSON.</param>
/// <param name="ComicPanelFramingByPanelId">Overlay de recadrage case (zoom / décalage) hors <c>panel</c> planche. Absent sur les anciens JSON.</param>
public sealed record SceneComicDraftPersistenceDto(
    string DraftId,
    string SourceSceneId,
    IReadOnlyList<ProjectPageDto> Pages,
    IReadOnlyList<SceneComicShotBufferItemDto> ShotBuffer,
    IReadOnlyList<string> SkippedShotIds,
    Dictionary<string, string> ThumbnailUrlsByPanelId,
    int ShotCount,
    SceneComicDraftAppearanceDto? Appearance = null,
    Dictionary<string, ComicPanelEditorialDraftDto>? ComicPanelEditorialByPanelId = null,
    Dictionary<string, PanelFramingDto>? ComicPanelFramingByPanelId = null,
    Dictionary<string, PanelBoundsDto>? PagePanelBoundsDraftByPanelId = null);
