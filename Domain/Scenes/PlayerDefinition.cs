/*
 * Describes how the player spawns and moves during exploration: spawn mode and node, movement and
 * look speeds, gravity and jumping, and visual references. Negative speeds throw rather than being
 * clamped, both in the constructor and in the setters, so MoveSpeed, TurnSpeed and LookSensitivity
 * are never negative. After construction, only the controller mode and these three values can
 * change.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class PlayerDefinition
{
    public PlayerDefinition(
        bool enabled = true,
        ExplorationControllerMode controllerMode = ExplorationControllerMode.FreeCamera,
        PlayerSpawnMode spawnMode = PlayerSpawnMode.SceneDefault,
        string? spawnNodeId = null,
        float moveSpeed = 5.0f,
        float turnSpeed = 2.5f,
        float lookSensitivity = 0.002f,
        bool gravityEnabled = false,
        bool jumpEnabled = false,
        string? visualAssetId = null,
        string? visualNodeId = null)
    {
        // All checks run before any property is assigned, so a bad argument throws
        // ArgumentOutOfRangeException and no instance is returned. Zero is allowed.
        ArgumentOutOfRangeException.ThrowIfLessThan(moveSpeed, 0.0f);
        ArgumentOutOfRangeException.ThrowIfLessThan(turnSpeed, 0.0f);
        ArgumentOutOfRangeException.ThrowIfLessThan(lookSensitivity, 0.0f);

        Enabled = enabled;
        ControllerMode = controllerMode;
        SpawnMode = spawnMode;
        // Blank ids become null and other ids are trimmed, so callers only need a null test. For
        // example, "  spawn-a " is stored as "spawn-a". The same rule applies to both visual ids.
        SpawnNodeId = string.IsNullOrWhiteSpace(spawnNodeId) ? null : spawnNodeId.Trim();
        MoveSpeed = moveSpeed;
        TurnSpeed = turnSpeed;
        LookSensitivity = lookSensitivity;
        GravityEnabled = gravityEnabled;
        JumpEnabled = jumpEnabled;
        VisualAssetId = string.IsNullOrWhiteSpace(visualAssetId) ? null : visualAssetId.Trim();
        VisualNodeId = string.IsNullOrWhiteSpace(visualNodeId) ? null : visualNodeId.Trim();
    }

    public bool Enabled { get; private set; }
    public ExplorationControllerMode ControllerMode { get; private set; }
    public PlayerSpawnMode SpawnMode { get; private set; }
    public string? SpawnNodeId { get; private set; }
    public float MoveSpeed { get; private set; }
    public float TurnSpeed { get; private set; }
    public float LookSensitivity { get; private set; }
    public bool GravityEnabled { get; private set; }
    public bool JumpEnabled { get; private set; }
    public string? VisualAssetId { get; private set; }
    public string? VisualNodeId { get; private set; }

    /// <summary>
    /// This is the only setter without a check, so any enum value is accepted, including an
    /// undefined one cast from an int.
    /// </summary>
    public void SetControllerMode(ExplorationControllerMode mode) => ControllerMode = mode;

    public void SetMoveSpeed(float speed)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(speed, 0.0f);
        MoveSpeed = speed;
    }

    public void SetTurnSpeed(float speed)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(speed, 0.0f);
        TurnSpeed = speed;
    }

    public void SetLookSensitivity(float sensitivity)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(sensitivity, 0.0f);
        LookSensitivity = sensitivity;
    }

    public static PlayerDefinition CreateDefault() => new();
}
