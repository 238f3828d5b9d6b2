/*
 * Immutable rotation for one named bone. No field is validated.
 */
namespace MeldeTro.Domain.Scenes;

public sealed record PoseBoneAdjustment(
    string BoneName,
    float RotationX,
    float RotationY,
    float RotationZ);
