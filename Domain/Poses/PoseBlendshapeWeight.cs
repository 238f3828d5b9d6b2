/*
 * Immutable pair of a blendshape name and a weight, neither validated.
 */
namespace MeldeTro.Domain.Poses;

public sealed record PoseBlendshapeWeight(
    string ShapeName,
    float Weight);
