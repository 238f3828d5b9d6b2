/*
 * Immutable position, rotation and scale. Identity is zero position, identity rotation and scale
 * one on each axis, and `with` on the init properties yields changed copies.
 */
namespace MeldeTro.Domain.Common.Mathematics;

public readonly record struct Transform3D
{
    public Transform3D(Vector3Value position, QuaternionValue rotation, Vector3Value scale)
    {
        Position = position;
        Rotation = rotation;
        Scale = scale;
    }

    public Vector3Value Position { get; init; }

    public QuaternionValue Rotation { get; init; }

    public Vector3Value Scale { get; init; }

    public static Transform3D Identity => new(Vector3Value.Zero, QuaternionValue.Identity, Vector3Value.One);
}
