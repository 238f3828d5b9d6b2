using System;
using System.Text.Json;
using MeldeTro.Application.Abstractions;
using MeldeTro.Domain.Models;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed record ExplorationStarterPointSettingsDto(
        string ControllerMode,
        float? MoveSpeed,
        float? TurnSpeed,
        float? LookSensitivity,
        bool? GravityEnabled,
        bool? JumpEnabled,
        bool? AllowMouseLook,
        bool? AllowArrowMovement,
        bool? AllowPointerLock,
        string MoveForwardKey,
        string MoveBackwardKey,
        string MoveLeftKey,
        string MoveRightKey);

    private sealed record PoseBoneAdjustmentDto(string BoneName, float RotationX, float RotationY, float RotationZ);

    private sealed record AssetReferenceDto(string AssetId, string AssetType, string SourcePackageId, string Version, string Variant);

    private sealed record TransformDto(Vector3Dto Position, QuaternionDto Rotation, Vector3Dto Scale);

    private sealed record Vector3Dto(float X, float Y, float Z);

    private sealed partial record QuaternionDto(float X, float Y, float Z, float W);
}
