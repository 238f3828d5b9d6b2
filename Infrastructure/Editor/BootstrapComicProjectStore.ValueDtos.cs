/*
 * Private nested records hold plain values for the store: per-bone rotations, asset reference
 * strings and three-component vectors, each compared by value as records are.
 */
using System;
using System.Text.Json;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Each bone's rotation is three loose floats rather than a nested vector record.
    /// </summary>
    private sealed record PoseBoneAdjustmentDto(string BoneName, float RotationX, float RotationY, float RotationZ);

    private sealed record AssetReferenceDto(string AssetId, string AssetType, string SourcePackageId, string Version, string Variant);

    private sealed record Vector3Dto(float X, float Y, float Z);

    private sealed partial record QuaternionDto(float X, float Y, float Z, float W);
}
