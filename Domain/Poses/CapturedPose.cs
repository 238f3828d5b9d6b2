/*
 * Holds a saved pose as per-bone quaternion rotations and blendshape weights, under a trimmed id
 * and name, with its creation time and an optional source device id.
 */
namespace MeldeTro.Domain.Poses;

public sealed class CapturedPose
{
    public CapturedPose(
        string poseId,
        string name,
        IReadOnlyList<PoseBoneRotation> boneRotations,
        IReadOnlyList<PoseBlendshapeWeight> blendshapeWeights,
        DateTime createdAt,
        string? sourceDeviceId = null)
    {
        if (string.IsNullOrWhiteSpace(poseId))
        {
            throw new ArgumentException("Captured pose id is required.", nameof(poseId));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Captured pose name is required.", nameof(name));
        }

        PoseId = poseId.Trim();
        Name = name.Trim();
        // ToList makes the pose's own list, so later changes to the caller's list do not reach it,
        // and a null list becomes empty instead of throwing.
        BoneRotations = boneRotations?.ToList() ?? [];
        BlendshapeWeights = blendshapeWeights?.ToList() ?? [];
        CreatedAt = createdAt;
        // Blank or whitespace device ids collapse to null, leaving callers a single absent state
        // to test.
        SourceDeviceId = string.IsNullOrWhiteSpace(sourceDeviceId) ? null : sourceDeviceId.Trim();
    }

    public string PoseId { get; }

    public string Name { get; set; }

    public IReadOnlyList<PoseBoneRotation> BoneRotations { get; }

    public IReadOnlyList<PoseBlendshapeWeight> BlendshapeWeights { get; }

    public DateTime CreatedAt { get; }

    public string? SourceDeviceId { get; }
}
