namespace MeldeTro.Shared.Messages;

/// <summary>Corps de réponse pour le chargement de la structure d'un projet (structure hiérarchique réelle).</summary>
public sealed record ProjectStructureResponseDto(
    string ProjectId,
    string Name,
    string Author,
    string FormatVersion,
    IReadOnlyList<ProjectPageDto> Pages,
    SceneComicDraftPersistenceDto? SceneComicDraft = null,
    IReadOnlyList<SceneComicDraftLibraryEntryDto>? SceneComicDraftLibrary = null);
