using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Represents the current camera state used by the viewport.
/// </summary>
public sealed class CameraState
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraState"/> class.
    /// </summary>
    /// <param name="transform">Camera transform.</param>
    /// <param name="fieldOfView">Vertical field of view in degrees.</param>
    /// <param name="nearClipPlane">Near clipping plane distance.</param>
    /// <param name="farClipPlane">Far clipping plane distance.</param>
    public CameraState(Transform3D transform, float fieldOfView, float nearClipPlane, float farClipPlane)
    {
        // Together these checks keep the field of view strictly inside 0..180, the near plane
        // above 0 and the far plane above the near plane. UpdateProjection repeats them so the
        // same rules hold after mutation.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(fieldOfView, 0);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(fieldOfView, 180);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(nearClipPlane, 0);
        // Equal planes throw, so near 0.1 with far 0.1 is rejected.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(farClipPlane, nearClipPlane);

        Transform = transform;
        FieldOfView = fieldOfView;
        NearClipPlane = nearClipPlane;
        FarClipPlane = farClipPlane;
    }

    /// <summary>
    /// Gets the camera transform.
    /// </summary>
    public Transform3D Transform { get; private set; }

    /// <summary>
    /// Gets the vertical field of view in degrees.
    /// </summary>
    public float FieldOfView { get; private set; }

    /// <summary>
    /// Gets the near clipping plane.
    /// </summary>
    public float NearClipPlane { get; private set; }

    /// <summary>
    /// Gets the far clipping plane.
    /// </summary>
    public float FarClipPlane { get; private set; }

    /// <summary>
    /// Creates a default camera state.
    /// </summary>
    /// <returns>A default camera state.</returns>
    public static CameraState CreateDefault()
    {
        // The camera starts 1.5 up and 5 along Z with no rotation and unit scale. The values 50,
        // 0.1 and 1000 satisfy the constructor's checks.
        return new CameraState(
            new Transform3D(
                new Vector3Value(0f, 1.5f, 5f),
                QuaternionValue.Identity,
                Vector3Value.One),
            50f,
            0.1f,
            1000f);
    }

    /// <summary>
    /// Updates the projection settings.
    /// </summary>
    /// <param name="fieldOfView">Vertical field of view in degrees.</param>
    /// <param name="nearClipPlane">Near clipping plane distance.</param>
    /// <param name="farClipPlane">Far clipping plane distance.</param>
    public void UpdateProjection(float fieldOfView, float nearClipPlane, float farClipPlane)
    {
        // Every check runs before any assignment, so a rejected call leaves all three projection
        // values unchanged.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(fieldOfView, 0);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(fieldOfView, 180);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(nearClipPlane, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(farClipPlane, nearClipPlane);

        FieldOfView = fieldOfView;
        NearClipPlane = nearClipPlane;
        FarClipPlane = farClipPlane;
    }

    /// <summary>
    /// Updates the camera transform.
    /// </summary>
    /// <param name="transform">The new camera transform.</param>
    public void UpdateTransform(Transform3D transform)
    {
        // The transform is stored as given, with no validation.
        Transform = transform;
    }
}
