/*
 * Immutable record pairing an orientation mode string with optional rotation and look-at fields,
 * each defaulting to null.
 */
namespace MeldeTro.Shared.Messages;

public sealed record WaypointOrientationDto(
    string Mode,
    Vector3Dto? FreeRotationEuler = null,
    string? LookAtTargetNodeId = null,
    Vector3Dto? LookAtOffset = null);
