/*
 * Declares five sealed records with one shared shape: four string identifiers that address a node
 * by project, page, panel and node, then one settings object whose type differs per record.
 * Because they are records, two instances are equal when their values match.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeExplorationStarterPointUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    ExplorationStarterPointSettingsDto ExplorationStarterPointSettings);

/// <summary>
/// Unlike its neighbours, this record's name leaves out Node, yet it still carries a NodeId.
/// </summary>
public sealed record SceneLightSettingsUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    SceneLightSettingsDto LightSettings);

public sealed record SceneNodeVirtualCameraUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    SceneVirtualCameraSettingsDto VirtualCameraSettings);

public sealed record SceneNodeEmitterUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    SceneEmitterSettingsDto EmitterSettings);

public sealed record SceneNodeWaterSurfaceUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    SceneWaterSurfaceSettingsDto WaterSurfaceSettings);
