/*
 * Immutable record that addresses one scene node by project, page, panel and node ids, with its
 * audio emitter settings.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeAudioEmitterUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    SceneAudioEmitterSettingsDto AudioEmitterSettings);
