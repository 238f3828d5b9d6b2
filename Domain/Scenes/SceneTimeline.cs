/*
 * Holds a scene timeline: a positive duration, its clips, and an optional editor zoom in pixels
 * per second. A null clip list becomes an empty one.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneTimeline
{
    public SceneTimeline(float durationSeconds, IReadOnlyList<SceneTimelineClip>? clips = null, float? editorPixelsPerSecond = null)
    {
        // Zero or negative durations throw. Clip times are not checked against the duration here.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(durationSeconds, 0);
        DurationSeconds = durationSeconds;
        Clips = clips?.ToList() ?? [];
        EditorPixelsPerSecond = editorPixelsPerSecond;
    }

    public float DurationSeconds { get; private set; }

    public IReadOnlyList<SceneTimelineClip> Clips { get; private set; }

    public float? EditorPixelsPerSecond { get; private set; }
}
