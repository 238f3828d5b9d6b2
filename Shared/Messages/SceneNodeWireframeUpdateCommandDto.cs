/*
 * Immutable record that addresses a node by four ids, plus a wireframe flag.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeWireframeUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    bool IsWireframe);
