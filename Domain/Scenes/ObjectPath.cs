using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Represents a reusable motion track as a 3D polyline or smooth curve.
/// ObjectPath is a domain entity that validates and normalises the waypoint
/// configuration: at least two waypoints, a trimmed identifier, and a
/// non-empty name.
/// </summary>
public sealed record ObjectPath
{
    /// <summary>
    /// Bounds shared by the constructor and every factory, so a factory asked for more than 256
    /// segments fails in the constructor.
    /// </summary>
    private const int MinimumWaypoints = 2;
    private const int MaximumWaypoints = 256;

    /// <summary>
    /// Initialises a new instance of the <see cref="ObjectPath"/> record.
    /// </summary>
    /// <param name="pathId">The unique identifier of the path. Trimmed before storage. Must not be empty or whitespace.</param>
    /// <param name="name">The human-readable name. Trimmed before storage. Must not be empty or whitespace.</param>
    /// <param name="waypoints">
    /// The ordered sequence of points defining the path. Must contain at
    /// least 2 points. With <paramref name="isClosed"/> set, the endpoint
    /// connects back to the starting point.
    /// </param>
    /// <param name="isClosed">A value indicating whether the path forms a closed loop.</param>
    /// <param name="interpolation">The interpolation mode between waypoints.</param>
    /// <param name="alignMode">The object alignment mode along the path.</param>
    /// <param name="alignTargetNodeId">The NodeId of the target object when <paramref name="alignMode"/> is <see cref="ObjectPathAlignMode.TargetObject"/> or <see cref="ObjectPathAlignMode.Orbit"/>.</param>
    /// <param name="heightOffset">The Y-offset applied when surface following is off.</param>
    /// <param name="surfaceFollowMode">The surface-following mode.</param>
    /// <param name="waypointOrientations">Optional per-waypoint orientation overrides.</param>
    /// <exception cref="ArgumentException"><paramref name="pathId"/> is empty (after trimming).</exception>
    /// <exception cref="ArgumentException"><paramref name="name"/> is empty (after trimming).</exception>
    /// <exception cref="ArgumentException">Fewer than 2 waypoints are provided.</exception>
    /// <exception cref="ArgumentException">More than 256 waypoints are provided.</exception>
    /// <exception cref="ArgumentException">WaypointOrientations count does not match Waypoints count.</exception>
    public ObjectPath(
        string pathId,
        string name,
        IReadOnlyList<Vector3Value> waypoints,
        bool isClosed = false,
        ObjectPathInterpolation interpolation = ObjectPathInterpolation.CatmullRom,
        ObjectPathAlignMode alignMode = ObjectPathAlignMode.Tangent,
        string? alignTargetNodeId = null,
        float heightOffset = 0f,
        ObjectPathSurfaceFollowMode surfaceFollowMode = ObjectPathSurfaceFollowMode.None,
        IReadOnlyList<WaypointOrientation>? waypointOrientations = null)
    {
        if (string.IsNullOrWhiteSpace(pathId))
        {
            throw new ArgumentException("Path id is required.", nameof(pathId));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Path name is required.", nameof(name));
        }

        // The null test must come first, or reading Count would throw NullReferenceException
        // instead of ArgumentException.
        if (waypoints is null || waypoints.Count < MinimumWaypoints)
        {
            throw new ArgumentException($"Path requires at least {MinimumWaypoints} waypoints.", nameof(waypoints));
        }

        if (waypoints.Count > MaximumWaypoints)
        {
            throw new ArgumentException($"Path cannot have more than {MaximumWaypoints} waypoints.", nameof(waypoints));
        }

        // Orientations pair with waypoints index for index, so the counts must be equal. Null
        // means no overrides, and is allowed whatever the waypoint count.
        if (waypointOrientations is not null && waypointOrientations.Count != waypoints.Count)
        {
            throw new ArgumentException(
                $"WaypointOrientations count ({waypointOrientations.Count}) must match Waypoints count ({waypoints.Count}).",
                nameof(waypointOrientations));
        }

        // Whitespace-only values were rejected above, so the trimmed id and name are never empty.
        PathId = pathId.Trim();
        Name = name.Trim();
        Waypoints = waypoints;
        IsClosed = isClosed;
        Interpolation = interpolation;
        AlignMode = alignMode;
        // A blank or whitespace target is stored as null rather than as an empty string.
        AlignTargetNodeId = string.IsNullOrWhiteSpace(alignTargetNodeId) ? null : alignTargetNodeId.Trim();
        HeightOffset = heightOffset;
        SurfaceFollowMode = surfaceFollowMode;
        WaypointOrientations = waypointOrientations;
    }

    /// <summary>
    /// Gets the unique identifier of the path.
    /// </summary>
    public string PathId { get; }

    /// <summary>
    /// Gets the human-readable name of the path.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the ordered sequence of waypoints defining the path.
    /// </summary>
    public IReadOnlyList<Vector3Value> Waypoints { get; }

    /// <summary>
    /// Gets a value indicating whether the path forms a closed loop.
    /// </summary>
    public bool IsClosed { get; }

    /// <summary>
    /// Gets the interpolation mode between waypoints.
    /// </summary>
    public ObjectPathInterpolation Interpolation { get; }

    /// <summary>
    /// Gets the object alignment mode along the path.
    /// </summary>
    public ObjectPathAlignMode AlignMode { get; }

    /// <summary>
    /// Gets the NodeId of the target object when alignment targets another object or orbit.
    /// </summary>
    public string? AlignTargetNodeId { get; }

    /// <summary>
    /// Gets the Y-offset applied above the path when surface following is off.
    /// </summary>
    public float HeightOffset { get; }

    /// <summary>
    /// Gets the surface-following mode.
    /// </summary>
    public ObjectPathSurfaceFollowMode SurfaceFollowMode { get; }

    /// <summary>
    /// Gets optional per-waypoint orientation overrides.
    /// </summary>
    public IReadOnlyList<WaypointOrientation>? WaypointOrientations { get; }

    /// <summary>
    /// Gets a value indicating whether the path has at least one usable
    /// segment for motion generation.
    /// </summary>
    public bool IsActive => Waypoints.Count >= MinimumWaypoints;

    /// <summary>
    /// Creates a circular path with the given segments around a centre point.
    /// </summary>
    public static ObjectPath CreateCircle(string pathId, string name, Vector3Value center, float radius, int segments = 32, bool isClosed = true)
    {
        if (segments < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(segments), "Circle requires at least 3 segments.");
        }

        var points = new List<Vector3Value>(segments);
        for (var i = 0; i < segments; i++)
        {
            // Points are spaced evenly from 0 up to, but not including, 2π, so the start point is
            // never repeated at the end. Joining the last point back to the first is left to
            // isClosed. With 32 segments each step is 11.25°, and i = 8 gives 90°, the point
            // (center.X, center.Y, center.Z + radius).
            var angle = 2.0 * Math.PI * i / segments;
            points.Add(new Vector3Value(
                center.X + radius * MathF.Cos((float)angle),
                center.Y,
                center.Z + radius * MathF.Sin((float)angle)));
        }

        return new ObjectPath(pathId, name, points, isClosed);
    }

    /// <summary>
    /// Creates an elliptical path around a centre point.
    /// </summary>
    public static ObjectPath CreateEllipse(string pathId, string name, Vector3Value center, float radiusX, float radiusZ, int segments = 32, bool isClosed = true)
    {
        if (segments < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(segments), "Ellipse requires at least 3 segments.");
        }

        var points = new List<Vector3Value>(segments);
        for (var i = 0; i < segments; i++)
        {
            // Same spacing as the circle, with separate radii on X and Z. With radiusX 4 and
            // radiusZ 2, i = 0 lands at (center.X + 4, center.Y, center.Z).
            var angle = 2.0 * Math.PI * i / segments;
            points.Add(new Vector3Value(
                center.X + radiusX * MathF.Cos((float)angle),
                center.Y,
                center.Z + radiusZ * MathF.Sin((float)angle)));
        }

        return new ObjectPath(pathId, name, points, isClosed);
    }

    /// <summary>
    /// Creates a figure-eight (lemniscate) path around a centre point.
    /// </summary>
    public static ObjectPath CreateFigureEight(string pathId, string name, Vector3Value center, float radius, int segments = 48)
    {
        if (segments < 4)
        {
            throw new ArgumentOutOfRangeException(nameof(segments), "Figure-eight requires at least 4 segments.");
        }

        var points = new List<Vector3Value>(segments);
        for (var i = 0; i < segments; i++)
        {
            // The curve passes through the centre at θ = 0 and again at θ = π, at i = segments / 2
            // when the count is even. With 48 segments, i = 12 gives θ = 90°, so X is about
            // center.X and Z is center.Z + radius.
            var angle = 2.0 * Math.PI * i / segments;
            // Lissajous figure-eight: X = sin(2θ), Z = sin(θ).
            var sinAngle = MathF.Sin((float)angle);
            var sinDoubleAngle = MathF.Sin(2f * (float)angle);
            points.Add(new Vector3Value(center.X + radius * sinDoubleAngle, center.Y, center.Z + radius * sinAngle));
        }

        // This path is always closed, because the method takes no isClosed argument.
        return new ObjectPath(pathId, name, points, isClosed: true);
    }

    /// <summary>
    /// Creates a sine-wave path along the X axis.
    /// </summary>
    public static ObjectPath CreateWave(string pathId, string name, Vector3Value start, float length, float amplitude, float frequency, int segments = 32, bool isClosed = false)
    {
        if (segments < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(segments), "Wave requires at least 2 segments.");
        }

        var points = new List<Vector3Value>(segments);
        for (var i = 0; i < segments; i++)
        {
            // Dividing by segments - 1 makes t run from 0 to 1 inclusive, so the last point lands
            // exactly at start.X + length. This is why at least 2 segments are needed, since 1
            // would divide by zero. With 5 segments t is 0, 0.25, 0.5, 0.75, 1. With frequency 1,
            // the point at t = 0.25 sits at start.Y + amplitude.
            var t = (float)i / (segments - 1);
            var x = start.X + length * t;
            var y = start.Y + amplitude * MathF.Sin(2f * MathF.PI * frequency * t);
            points.Add(new Vector3Value(x, y, start.Z));
        }

        return new ObjectPath(pathId, name, points, isClosed);
    }

    /// <summary>
    /// Creates a helix (spiral) path around a centre point.
    /// </summary>
    public static ObjectPath CreateHelix(string pathId, string name, Vector3Value center, float radius, float height, float turns, int segments = 48, bool isClosed = false)
    {
        if (segments < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(segments), "Helix requires at least 2 segments.");
        }

        var points = new List<Vector3Value>(segments);
        var totalAngle = 2f * MathF.PI * turns;
        for (var i = 0; i < segments; i++)
        {
            // As with the wave, t reaches 1, so the last point is at center.Y + height and at
            // angle 2π·turns. With 2 turns that is 4π, back above the start point.
            var t = (float)i / (segments - 1);
            var angle = totalAngle * t;
            points.Add(new Vector3Value(
                center.X + radius * MathF.Cos(angle),
                center.Y + height * t,
                center.Z + radius * MathF.Sin(angle)));
        }

        return new ObjectPath(pathId, name, points, isClosed);
    }

    /// <summary>
    /// Creates a polyline (sharp corners) through the given points.
    /// </summary>
    public static ObjectPath CreatePolyline(string pathId, string name, IReadOnlyList<Vector3Value> points, bool isClosed = false)
    {
        // Validation of points, including null, fewer than 2 or more than 256, is left to the
        // constructor.
        return new ObjectPath(pathId, name, points, isClosed, interpolation: ObjectPathInterpolation.Linear);
    }

    /// <summary>
    /// Creates a default placeholder path at the world origin.
    /// </summary>
    public static ObjectPath CreateDefault(string pathId = "path-default", string name = "Path")
    {
        // Three collinear points on the X axis from -2 to 2, with every other setting at its
        // constructor default.
        return new ObjectPath(pathId, name, new List<Vector3Value>
        {
            new Vector3Value(-2f, 0f, 0f),
            new Vector3Value(0f, 0f, 0f),
            new Vector3Value(2f, 0f, 0f),
        });
    }
}
