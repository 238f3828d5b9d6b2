/*
 * Immutable three-component float vector with value equality. Zero and One are computed properties
 * that return a new value on each read.
 */
namespace MeldeTro.Domain.Common.Mathematics;

public readonly record struct Vector3Value
{
    public Vector3Value(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public float X { get; init; }

    public float Y { get; init; }

    public float Z { get; init; }

    public static Vector3Value Zero => new(0f, 0f, 0f);

    public static Vector3Value One => new(1f, 1f, 1f);
}
