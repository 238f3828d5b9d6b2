/*
 * Immutable record that addresses a node by four ids, plus a lock flag.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeLockUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    bool IsLocked);
