/*
 * Immutable records capturing a scene panel's state: a camera, nodes with position, rotation and
 * scale plus an optional asset link, and which nodes are selected.
 */
namespace MeldeTro.Application.Scenes;

/// <summary>
/// Rotation as four raw floats; nothing here normalizes them.
/// </summary>
public sealed record QuaternionValue(float X, float Y, float Z, float W);

public sealed record TransformSnapshot(Vector3Value Position, QuaternionValue Rotation, Vector3Value Scale);

public sealed record CameraSnapshot(
    TransformSnapshot Transform,
    float FieldOfView,
    float NearClipPlane,
    float FarClipPlane);

public sealed record SceneNodeSnapshot(
    Domain.Common.Identifiers.SceneNodeId NodeId,
    string Name,
    string NodeType,
    TransformSnapshot Transform,
    Domain.Assets.AssetReference? AssetReference = null);

/// <summary>
/// Record equality compares Nodes and SelectedNodeIds by list reference, not by their contents.
/// </summary>
public sealed record SceneSnapshot(
    Domain.Common.Identifiers.ProjectId ProjectId,
    Domain.Common.Identifiers.PageId PageId,
    Domain.Common.Identifiers.PanelId PanelId,
    string DisplayName,
    CameraSnapshot Camera,
    IReadOnlyList<SceneNodeSnapshot> Nodes,
    IReadOnlyList<Domain.Common.Identifiers.SceneNodeId> SelectedNodeIds);
