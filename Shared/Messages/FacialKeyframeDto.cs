namespace MeldeTro.Shared.Messages;

/// <summary>
/// Represents a single keyframe state containing blendshape weights keyed by name.
/// </summary>
public sealed record FacialKeyframeDto(
    float TimeOffset,
    IReadOnlyDictionary<string, float> Weights);
