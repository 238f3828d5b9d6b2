using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Path along which a scene object moves through its waypoints.
/// </summary>
public sealed record ObjectPathDto(
    string PathId,
    string Name,
    IReadOnlyList<Vector3Dto> Waypoints,
    bool IsClosed,
    string Interpolation,
    string AlignMode,
    string AlignTargetNodeId,
    float HeightOffset = 0f,
    string SurfaceFollowMode = "None",
    IReadOnlyList<WaypointOrientationDto>? WaypointOrientations = null);

/// <summary>
/// Request to update the objectPath of a single scene node.
/// </summary>
public sealed record SceneNodeObjectPathUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    ObjectPathDto ObjectPath);

/// <summary>
/// One action a proximity sensor runs; ScriptId may be left out and is then null.
/// </summary>
public sealed record ProximitySensorActionDto(
    string Type,
    string? ScriptId = null);

/// <summary>
/// Proximity sensor settings. Radius and HalfExtents are both always carried, and nothing in this
/// record ties either one to the ZoneShape string.
/// </summary>
public sealed record ProximitySensorDto(
    string SensorId,
    string Name,
    bool Enabled,
    string TargetType,
    string TargetNodeId,
    string ZoneShape,
    float Radius,
    Vector3Dto HalfExtents,
    string TriggerMode,
    float HysteresisFactor,
    IReadOnlyList<ProximitySensorActionDto> Actions);
