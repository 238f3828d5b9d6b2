/*
 * Immutable four-component quaternion; Identity (0, 0, 0, 1) means no rotation.
 */
namespace MeldeTro.Domain.Common.Mathematics;

public readonly record struct QuaternionValue(
    float X,
    float Y,
    float Z,
    float W)
{
    public static QuaternionValue Identity => new(0f, 0f, 0f, 1f);
}
