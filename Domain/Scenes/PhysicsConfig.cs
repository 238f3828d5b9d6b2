/*
 * Holds rigid-body and collider settings as an immutable record. The constructor pulls
 * out-of-range numbers back into range instead of rejecting them, so every instance already meets
 * the ranges set below. Default uses the same values as the constructor's parameter defaults.
 */
using System;

namespace MeldeTro.Domain.Scenes;

public sealed record PhysicsConfig
{
    public static PhysicsConfig Default { get; } = new(
        mass: 1.0f,
        restitution: 0.3f,
        friction: 0.5f,
        linearDamping: 0.1f,
        angularDamping: 0.1f,
        lockRotation: false,
        colliderScaleX: 1.0f,
        colliderScaleY: 1.0f,
        colliderScaleZ: 1.0f,
        colliderOffsetX: 0.0f,
        colliderOffsetY: 0.0f,
        colliderOffsetZ: 0.0f,
        colliderShape: "Auto");

    public PhysicsConfig(
        float mass = 1.0f,
        float restitution = 0.3f,
        float friction = 0.5f,
        float linearDamping = 0.1f,
        float angularDamping = 0.1f,
        bool lockRotation = false,
        float colliderScaleX = 1.0f,
        float colliderScaleY = 1.0f,
        float colliderScaleZ = 1.0f,
        float colliderOffsetX = 0.0f,
        float colliderOffsetY = 0.0f,
        float colliderOffsetZ = 0.0f,
        string colliderShape = "Auto")
    {
        // Mass has a floor of 0.01 and no ceiling, so zero or negative input such as -5 becomes
        // 0.01.
        Mass = Math.Max(mass, 0.01f);
        // Restitution and both damping values are clamped to 0..1, so a restitution of 1.4 is
        // stored as 1.0. Friction only has a lower bound of 0.
        Restitution = Math.Clamp(restitution, 0.0f, 1.0f);
        Friction = Math.Max(friction, 0.0f);
        LinearDamping = Math.Clamp(linearDamping, 0.0f, 1.0f);
        AngularDamping = Math.Clamp(angularDamping, 0.0f, 1.0f);
        LockRotation = lockRotation;
        // Each scale axis is clamped on its own to 0.01..10, so 0 becomes 0.01 and 25 becomes 10.
        // Offsets are stored unchanged.
        ColliderScaleX = Math.Clamp(colliderScaleX, 0.01f, 10.0f);
        ColliderScaleY = Math.Clamp(colliderScaleY, 0.01f, 10.0f);
        ColliderScaleZ = Math.Clamp(colliderScaleZ, 0.01f, 10.0f);
        ColliderOffsetX = colliderOffsetX;
        ColliderOffsetY = colliderOffsetY;
        ColliderOffsetZ = colliderOffsetZ;
        // A blank shape name falls back to "Auto". Other names are kept as given and are not
        // trimmed.
        ColliderShape = string.IsNullOrWhiteSpace(colliderShape) ? "Auto" : colliderShape;
    }

    public float Mass { get; }
    public float Restitution { get; }
    public float Friction { get; }
    public float LinearDamping { get; }
    public float AngularDamping { get; }
    public bool LockRotation { get; }
    public float ColliderScaleX { get; }
    public float ColliderScaleY { get; }
    public float ColliderScaleZ { get; }
    public float ColliderOffsetX { get; }
    public float ColliderOffsetY { get; }
    public float ColliderOffsetZ { get; }
    public string ColliderShape { get; }
}
