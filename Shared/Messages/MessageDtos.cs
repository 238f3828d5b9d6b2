/*
 * Immutable records that carry scene-change events, asset and sub-scene insert commands, and
 * project prefab load and save requests with their replies, each compared by value.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneChangedEventDto(string ProjectId, string PageId, string PanelId, string ChangeType);
public sealed record AssetInsertCommandDto(string ProjectId, string PageId, string PanelId, string AssetId, string AssetType, TransformDto Transform);
public sealed record SceneSubSceneInsertCommandDto(string ProjectId, string PageId, string PanelId, string SourceSceneId, string SourcePanelId, string SourceName, TransformDto Transform);
public sealed record ProjectPrefabsLoadCommandDto(string ProjectId);
/// <summary>
/// Prefabs travel as one raw JSON string that is not parsed here.
/// </summary>
public sealed record ProjectPrefabsLoadResponseDto(string Json);
public sealed record ProjectPrefabsSaveCommandDto(string ProjectId, string Json);
/// <summary>
/// Only a success flag is returned, with no error detail.
/// </summary>
public sealed record ProjectPrefabsSaveResponseDto(bool Ok);
