/*
 * Contract for scene edits, each addressed by project, page and panel ids: selecting a set of
 * nodes, updating one node's transform from a snapshot, and applying a pose to a character node.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Scenes;

public interface ISceneCommandService
{
    Task SelectNodesAsync(ProjectId projectId, PageId pageId, PanelId panelId, IReadOnlyCollection<SceneNodeId> nodeIds, CancellationToken cancellationToken = default);
    Task UpdateNodeTransformAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, TransformSnapshot transform, CancellationToken cancellationToken = default);
    Task ApplyPoseAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId characterNodeId, PoseId poseId, CancellationToken cancellationToken = default);
}
