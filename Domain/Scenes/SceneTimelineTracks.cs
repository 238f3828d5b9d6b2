/*
 * Defines the immutable value types used by timeline tracks: camera frames, mouth cues and facial
 * keyframes. Each constructor checks its ranges and throws ArgumentOutOfRangeException or
 * ArgumentException on bad input. It then stores defensive defaults or copies, so instances never
 * change after construction.
 */
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public sealed class SceneTimelineCameraFrame
{
    public SceneTimelineCameraFrame(float zoom, float rotation, float height, float distance, float perspective, Vector3Value? target = null)
    {
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(zoom, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(distance, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(perspective, 0);
        // Together with the check above, perspective must lie strictly between 0 and 180. Both
        // ends are rejected.
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(perspective, 180);

        Zoom = zoom;
        Rotation = rotation;
        Height = height;
        Distance = distance;
        Perspective = perspective;
        // With no target given, the camera aims at (0, 1.25, 0) rather than the origin.
        Target = target ?? new Vector3Value(0f, 1.25f, 0f);
    }

    public float Zoom { get; }

    public float Rotation { get; }

    public float Height { get; }

    public float Distance { get; }

    public float Perspective { get; }

    public Vector3Value Target { get; }
}

public sealed class SceneTimelineMouthCue
{
    public SceneTimelineMouthCue(float startSeconds, float endSeconds, string value)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(startSeconds, 0);
        // End may equal start, so a zero-length cue is allowed. A start of 2 with an end of 1.5
        // throws.
        ArgumentOutOfRangeException.ThrowIfLessThan(endSeconds, startSeconds);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Timeline mouth cue value is required.", nameof(value));
        }

        StartSeconds = startSeconds;
        EndSeconds = endSeconds;
        Value = value.Trim();
    }

    public float StartSeconds { get; }

    public float EndSeconds { get; }

    public string Value { get; }
}

public sealed class FacialKeyframeData
{
    public FacialKeyframeData(float timeOffset, IReadOnlyDictionary<string, float>? weights)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(timeOffset, 0);
        TimeOffset = timeOffset;
        // The weights are copied into a new dictionary, so later changes to the source don't reach
        // this keyframe. The copy uses default string key comparison, whatever comparer the source
        // had. A null source gives an empty dictionary.
        Weights = weights is null
            ? new Dictionary<string, float>()
            : weights.ToDictionary(w => w.Key, w => w.Value);
    }

    public float TimeOffset { get; }

    public IReadOnlyDictionary<string, float> Weights { get; }
}
