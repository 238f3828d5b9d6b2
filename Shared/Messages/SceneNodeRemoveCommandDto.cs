/*
 * Immutable record addressing one scene node by its project, page, panel and node ids.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeRemoveCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId);
