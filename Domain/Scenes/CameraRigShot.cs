namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Describes one named shot within the camera rig timeline.
/// </summary>
public sealed record CameraRigShot
{
    /// <summary>
    /// Creates a named shot and validates its normalized timing range.
    /// </summary>
    /// <param name="shotId">Non-empty shot identifier.</param>
    /// <param name="name">Shot display name; blank values default to "Shot".</param>
    /// <param name="startNormalized">Normalized start time in the range 0..1.</param>
    /// <param name="endNormalized">Normalized end time in the range 0..1 and greater than <paramref name="startNormalized"/>.</param>
    /// <param name="fieldOfViewOverride">Optional field-of-view override; clamped to 10..120 when supplied.</param>
    /// <param name="focusDistanceOverride">Optional focus-distance override; clamped to at least 0.01 meters when supplied.</param>
    /// <param name="lookAtTargetNodeId">Optional graph node id the camera should aim at.</param>
    /// <param name="transitionMode">Camera transition style used to enter the shot.</param>
    /// <param name="transitionSeconds">Transition duration in seconds.</param>
    public CameraRigShot(
        string shotId,
        string name,
        float startNormalized,
        float endNormalized,
        float? fieldOfViewOverride = null,
        float? focusDistanceOverride = null,
        string? lookAtTargetNodeId = null,
        CameraRigTransitionMode transitionMode = CameraRigTransitionMode.Cut,
        float transitionSeconds = 0.5f)
    {
        // Whitespace-only ids are rejected before trimming, so the trimmed ShotId stored below is
        // never empty.
        if (string.IsNullOrWhiteSpace(shotId))
        {
            throw new ArgumentException("Shot id is required.", nameof(shotId));
        }

        // Both bounds are inclusive, so a shot may start exactly at 0 or end exactly at 1.
        if (startNormalized < 0f || startNormalized > 1f)
        {
            throw new ArgumentOutOfRangeException(nameof(startNormalized));
        }

        if (endNormalized < 0f || endNormalized > 1f)
        {
            throw new ArgumentOutOfRangeException(nameof(endNormalized));
        }

        // Zero-length shots are rejected. For example, start 0.5 with end 0.5 throws, so every
        // stored shot spans a positive part of the timeline.
        if (endNormalized <= startNormalized)
        {
            throw new ArgumentException("endNormalized must be greater than startNormalized.", nameof(endNormalized));
        }

        // Zero is accepted and only negative durations throw.
        ArgumentOutOfRangeException.ThrowIfLessThan(transitionSeconds, 0f);

        ShotId = shotId.Trim();
        // Unlike shotId, a blank name never throws and falls back to "Shot".
        Name = string.IsNullOrWhiteSpace(name) ? "Shot" : name.Trim();
        StartNormalized = startNormalized;
        EndNormalized = endNormalized;
        // Out-of-range overrides are clamped rather than rejected, so 150 becomes 120 and 5
        // becomes 10. A null value stays null, so "no override" stays distinct from any angle.
        FieldOfViewOverride = fieldOfViewOverride.HasValue
            ? Math.Clamp(fieldOfViewOverride.Value, 10f, 120f)
            : null;
        // Only a lower bound applies, so 0 or -3 becomes 0.01 and large distances pass unchanged.
        FocusDistanceOverride = focusDistanceOverride.HasValue
            ? Math.Max(focusDistanceOverride.Value, 0.01f)
            : null;
        // Blank target ids become null, so consumers only need a null check to detect "no target".
        LookAtTargetNodeId = string.IsNullOrWhiteSpace(lookAtTargetNodeId) ? null : lookAtTargetNodeId.Trim();
        TransitionMode = transitionMode;
        TransitionSeconds = transitionSeconds;
    }

    /// <summary>
    /// Gets the stable identifier for the shot.
    /// </summary>
    public string ShotId { get; }

    /// <summary>
    /// Gets the human-facing label for the shot.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the normalized start time in the range 0..1.
    /// </summary>
    public float StartNormalized { get; }

    /// <summary>
    /// Gets the normalized end time in the range 0..1, greater than <see cref="StartNormalized"/>.
    /// </summary>
    public float EndNormalized { get; }

    /// <summary>
    /// Gets the optional field-of-view override applied during this shot.
    /// </summary>
    public float? FieldOfViewOverride { get; }

    /// <summary>
    /// Gets the optional focus-distance override applied during this shot.
    /// </summary>
    public float? FocusDistanceOverride { get; }

    /// <summary>
    /// Gets the optional graph node id the camera should aim at during this shot.
    /// </summary>
    public string? LookAtTargetNodeId { get; }

    /// <summary>
    /// Gets the camera transition style used to enter this shot.
    /// </summary>
    public CameraRigTransitionMode TransitionMode { get; }

    /// <summary>
    /// Gets the transition duration in seconds used when entering this shot.
    /// </summary>
    public float TransitionSeconds { get; }
}
