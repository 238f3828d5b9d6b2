/*
 * Sealed records, with value-based equality, that carry commands for scene nodes; each command
 * names the project, page and panel it applies to.
 */
namespace MeldeTro.Shared.Messages;

/// <summary>
/// Creation carries no NodeId, while the other three commands identify an existing node by NodeId.
/// </summary>
public sealed record SceneNodeCreateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeType,
    string Name,
    TransformDto Transform);

public sealed record SceneNodeTransformUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    TransformDto Transform);

public sealed record SceneNodeCloneCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId);

public sealed record SceneNodeReplaceModelCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    string AssetId);
