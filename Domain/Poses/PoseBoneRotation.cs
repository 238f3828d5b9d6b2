/*
 * Immutable bone name with its rotation as four quaternion components.
 */
namespace MeldeTro.Domain.Poses;

public sealed record PoseBoneRotation(
    string BoneName,
    float QuaternionX,
    float QuaternionY,
    float QuaternionZ,
    float QuaternionW);
