namespace MeldeTro.Shared.Messages;

/// <summary>Capture BD nommée (« Librairie story-board »), persistée dans <c>structure.json</c> sous <c>sceneComicDraftLibrary</c>.</summary>
public sealed record SceneComicDraftLibraryEntryDto(
    string Name,
    string SavedAtIso,
    SceneComicDraftPersistenceDto Draft);
