/*
 * Contract that samples a character's animation clip at a timestamp and returns the pose as a
 * catalog entry.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Assets;

public interface IAnimationSamplerService
{
    Task<PoseCatalogItem> SamplePoseAsync(AssetId characterAssetId, string clipId, TimeSpan timestamp, CancellationToken cancellationToken = default);
}

/// <summary>
/// Describes a clip's length both as a duration and as a frame count.
/// </summary>
public sealed record AnimationClipDescriptor(
    string ClipId,
    string DisplayName,
    TimeSpan Duration,
    int FrameCount);
