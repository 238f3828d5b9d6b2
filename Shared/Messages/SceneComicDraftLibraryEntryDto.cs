namespace MeldeTro.Shared.Messages;

/// <summary>Capture BD nommée (« Librairie story-board »), persistée dans <c>scene-comic-draft-library.json</c>.</summary>
public sealed record SceneComicDraftLibraryEntryDto(
    string Name,
    string SavedAtIso,
    SceneComicDraftPersistenceDto Draft);
