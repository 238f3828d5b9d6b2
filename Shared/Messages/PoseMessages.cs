/*
 * Immutable records for pose data: per-bone quaternion rotations, per-bone three-axis rotation
 * adjustments, blendshape weights, and the command and response records for updating a panel
 * character's adjustments and saving a pose asset.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record PoseBoneRotationDto(string BoneName, float QuaternionX, float QuaternionY, float QuaternionZ, float QuaternionW);
public sealed record PoseBoneAdjustmentDto(string BoneName, float RotationX, float RotationY, float RotationZ);
public sealed record PoseBlendshapeWeightDto(string ShapeName, float Weight);
public sealed record SceneCharacterPoseAdjustmentsUpdateCommandDto(string ProjectId, string PageId, string PanelId, string CharacterNodeId, IReadOnlyList<PoseBoneAdjustmentDto> Adjustments);
/// <summary>
/// Only ProjectId, DisplayName and PoseJson must be given; the asset id and snapshot fields default
/// to null, and SaveToGlobalLibrary to false.
/// </summary>
public sealed record SceneCharacterPoseAssetSaveCommandDto(string ProjectId, string DisplayName, string PoseJson, string? ExistingAssetId = null, bool SaveToGlobalLibrary = false, string? SnapshotBase64Png = null, int? SnapshotWidth = null, int? SnapshotHeight = null);
/// <summary>
/// Message defaults to null when omitted.
/// </summary>
public sealed record SceneCharacterPoseAssetSaveResponseDto(bool Success, string AssetId, string DisplayName, string? Message = null);
