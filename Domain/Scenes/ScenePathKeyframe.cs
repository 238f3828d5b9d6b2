/*
 * Holds one named keyframe of a scene path: view settings (zoom, rotation, height, distance,
 * perspective), a target point, a hold duration, and an optional caption with speech settings. The
 * constructor throws on a blank id or name or on any out-of-range number before assigning
 * anything, so a constructed instance always meets those bounds. Setters are private and only the
 * constructor assigns them here, so the values keep their validated state.
 */
using System;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public sealed class ScenePathKeyframe
{
    public ScenePathKeyframe(
        string keyframeId,
        string name,
        float zoom,
        float rotation,
        float height,
        float distance,
        float perspective,
        Vector3Value target,
        float holdDurationSeconds = 1f,
        string? captionTitle = null,
        string? captionText = null,
        ScenePathTextStyle captionStyle = ScenePathTextStyle.Balloon,
        SceneNodeId? captionTargetNodeId = null,
        bool captionSpeechEnabled = false,
        float captionSpeechRate = 1f,
        float captionSpeechPitch = 1f,
        string? captionSpeechVoiceName = null)
    {
        if (string.IsNullOrWhiteSpace(keyframeId))
        {
            throw new ArgumentException("Keyframe id is required.", nameof(keyframeId));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Keyframe name is required.", nameof(name));
        }

        // Zoom, distance and hold duration must be strictly positive, and perspective must lie
        // strictly between 0 and 180, so 179.9 passes and 180 throws. Rotation and height are
        // unchecked and may be negative.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(zoom, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(distance, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(perspective, 0f);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(perspective, 180f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(holdDurationSeconds, 0f);
        // Speech rate must be within 0.5 to 2 and pitch within 0 to 2, both inclusive. These
        // checks run even when speech is disabled, so a rate of 3 throws regardless.
        ArgumentOutOfRangeException.ThrowIfLessThan(captionSpeechRate, 0.5f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(captionSpeechRate, 2f);
        ArgumentOutOfRangeException.ThrowIfLessThan(captionSpeechPitch, 0f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(captionSpeechPitch, 2f);

        // Id and name are trimmed after the blank check, so "  k1 " is stored as "k1".
        KeyframeId = keyframeId.Trim();
        Name = name.Trim();
        Zoom = zoom;
        Rotation = rotation;
        Height = height;
        Distance = distance;
        Perspective = perspective;
        Target = target;
        HoldDurationSeconds = holdDurationSeconds;
        // Blank caption strings and voice name become null rather than empty.
        CaptionTitle = string.IsNullOrWhiteSpace(captionTitle) ? null : captionTitle.Trim();
        CaptionText = string.IsNullOrWhiteSpace(captionText) ? null : captionText.Trim();
        CaptionStyle = captionStyle;
        CaptionTargetNodeId = captionTargetNodeId;
        CaptionSpeechEnabled = captionSpeechEnabled;
        CaptionSpeechRate = captionSpeechRate;
        CaptionSpeechPitch = captionSpeechPitch;
        CaptionSpeechVoiceName = string.IsNullOrWhiteSpace(captionSpeechVoiceName) ? null : captionSpeechVoiceName.Trim();
    }

    /// <summary>
    /// The id has no setter at all, so it stays fixed for the keyframe's lifetime, unlike the other
    /// properties.
    /// </summary>
    public string KeyframeId { get; }

    public string Name { get; private set; }

    public float Zoom { get; private set; }

    public float Rotation { get; private set; }

    public float Height { get; private set; }

    public float Distance { get; private set; }

    public float Perspective { get; private set; }

    public Vector3Value Target { get; private set; }

    public float HoldDurationSeconds { get; private set; }

    public string? CaptionTitle { get; private set; }

    public string? CaptionText { get; private set; }

    public ScenePathTextStyle CaptionStyle { get; private set; }

    public SceneNodeId? CaptionTargetNodeId { get; private set; }

    public bool CaptionSpeechEnabled { get; private set; }

    public float CaptionSpeechRate { get; private set; }

    public float CaptionSpeechPitch { get; private set; }

    public string? CaptionSpeechVoiceName { get; private set; }
}
