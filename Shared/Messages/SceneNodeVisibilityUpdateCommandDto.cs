/*
 * Immutable record that addresses a node by four ids, plus a visibility flag.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeVisibilityUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    bool IsVisible);
