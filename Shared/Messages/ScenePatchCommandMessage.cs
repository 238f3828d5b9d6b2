/*
 * Immutable records for commands that change one scene node, each locating the node by project,
 * page, panel and node ids, plus a physics configuration record.
 */
using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeMaterialUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    SceneNodeMaterialDto Material
);

public sealed record SceneNodeRalbetixPropsUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    RalbetixPropsDto RalbetixProps
);

/// <summary>
/// Carries only an on/off flag for physics, with no PhysicsConfigDto values.
/// </summary>
public sealed record SceneNodePhysicsUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    bool IsPhysicsEnabled
);

/// <summary>
/// Callers may omit the collider parameters, which then default to unit scale, zero offset and
/// "Auto" shape.
/// </summary>
public sealed record PhysicsConfigDto(
    float Mass,
    float Restitution,
    float Friction,
    float LinearDamping,
    float AngularDamping,
    bool LockRotation,
    float ColliderScaleX = 1.0f,
    float ColliderScaleY = 1.0f,
    float ColliderScaleZ = 1.0f,
    float ColliderOffsetX = 0.0f,
    float ColliderOffsetY = 0.0f,
    float ColliderOffsetZ = 0.0f,
    string ColliderShape = "Auto"
);
