/*
 * Holds a waypoint's orientation mode plus an optional Euler rotation, look-at target node id and
 * look-at offset, each defaulting to null.
 */
using MeldeTro.Domain.Common.Mathematics;
namespace MeldeTro.Domain.Scenes;
public sealed record WaypointOrientation
{
    public WaypointOrientation(
        WaypointOrientationMode mode = WaypointOrientationMode.Free,
        Vector3Value? freeRotationEuler = null,
        string? lookAtTargetNodeId = null,
        Vector3Value? lookAtOffset = null)
    {
        Mode = mode;
        FreeRotationEuler = freeRotationEuler;
        // A blank target id is stored as null, and a non-blank one is trimmed.
        LookAtTargetNodeId = string.IsNullOrWhiteSpace(lookAtTargetNodeId) ? null : lookAtTargetNodeId.Trim();
        LookAtOffset = lookAtOffset;
    }
    public WaypointOrientationMode Mode { get; }
    public Vector3Value? FreeRotationEuler { get; }
    public string? LookAtTargetNodeId { get; }
    public Vector3Value? LookAtOffset { get; }
}
