namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Represents the settings for an exploration starter point.
/// </summary>
public sealed class ExplorationStarterPointSettings
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExplorationStarterPointSettings"/> class.
    /// </summary>
    public ExplorationStarterPointSettings(
        ExplorationControllerMode controllerMode = ExplorationControllerMode.FreeCamera,
        float moveSpeed = 8f,
        float turnSpeed = 3f,
        float lookSensitivity = 0.003f,
        bool gravityEnabled = false,
        bool jumpEnabled = false,
        bool allowMouseLook = true,
        bool allowArrowMovement = true,
        bool allowPointerLock = true,
        string? moveForwardKey = null,
        string? moveBackwardKey = null,
        string? moveLeftKey = null,
        string? moveRightKey = null)
    {
        // These are inclusive lower bounds: move speed at least 0.1, turn speed at least 0 and
        // look sensitivity at least 0.0001. The matching setters enforce the same limits, so a
        // change here must be mirrored there.
        ArgumentOutOfRangeException.ThrowIfLessThan(moveSpeed, 0.1f);
        ArgumentOutOfRangeException.ThrowIfLessThan(turnSpeed, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThan(lookSensitivity, 0.0001f);

        ControllerMode = controllerMode;
        MoveSpeed = moveSpeed;
        TurnSpeed = turnSpeed;
        LookSensitivity = lookSensitivity;
        GravityEnabled = gravityEnabled;
        JumpEnabled = jumpEnabled;
        AllowMouseLook = allowMouseLook;
        AllowArrowMovement = allowArrowMovement;
        AllowPointerLock = allowPointerLock;
        // Blank keys fall back to KeyW, KeyS, KeyA and KeyD. Other strings are trimmed but not
        // otherwise checked. The Set*Key methods repeat these defaults, so both places must stay
        // in step.
        MoveForwardKey = string.IsNullOrWhiteSpace(moveForwardKey) ? "KeyW" : moveForwardKey.Trim();
        MoveBackwardKey = string.IsNullOrWhiteSpace(moveBackwardKey) ? "KeyS" : moveBackwardKey.Trim();
        MoveLeftKey = string.IsNullOrWhiteSpace(moveLeftKey) ? "KeyA" : moveLeftKey.Trim();
        MoveRightKey = string.IsNullOrWhiteSpace(moveRightKey) ? "KeyD" : moveRightKey.Trim();
    }

    /// <summary>
    /// Gets the controller mode.
    /// </summary>
    public ExplorationControllerMode ControllerMode { get; private set; }

    /// <summary>
    /// Gets the movement speed.
    /// </summary>
    public float MoveSpeed { get; private set; }

    /// <summary>
    /// Gets the turn speed.
    /// </summary>
    public float TurnSpeed { get; private set; }

    /// <summary>
    /// Gets the look sensitivity.
    /// </summary>
    public float LookSensitivity { get; private set; }

    /// <summary>
    /// Gets whether gravity is enabled.
    /// </summary>
    public bool GravityEnabled { get; private set; }

    /// <summary>
    /// Gets whether jump is enabled.
    /// </summary>
    public bool JumpEnabled { get; private set; }

    /// <summary>
    /// Gets whether mouse look is allowed.
    /// </summary>
    public bool AllowMouseLook { get; private set; }

    /// <summary>
    /// Gets whether arrow key movement is allowed.
    /// </summary>
    public bool AllowArrowMovement { get; private set; }

    /// <summary>
    /// Gets whether pointer lock is allowed.
    /// </summary>
    public bool AllowPointerLock { get; private set; }

    /// <summary>
    /// Gets the forward movement key.
    /// </summary>
    public string MoveForwardKey { get; private set; }

    /// <summary>
    /// Gets the backward movement key.
    /// </summary>
    public string MoveBackwardKey { get; private set; }

    /// <summary>
    /// Gets the left movement key.
    /// </summary>
    public string MoveLeftKey { get; private set; }

    /// <summary>
    /// Gets the right movement key.
    /// </summary>
    public string MoveRightKey { get; private set; }

    /// <summary>
    /// Sets the controller mode.
    /// </summary>
    public void SetControllerMode(ExplorationControllerMode mode)
    {
        ControllerMode = mode;
    }

    /// <summary>
    /// Sets the movement speed.
    /// </summary>
    public void SetMoveSpeed(float speed)
    {
        // This uses the same bound as the constructor. A value below 0.1 throws and leaves
        // MoveSpeed unchanged.
        ArgumentOutOfRangeException.ThrowIfLessThan(speed, 0.1f);
        MoveSpeed = speed;
    }

    /// <summary>
    /// Sets the turn speed.
    /// </summary>
    public void SetTurnSpeed(float speed)
    {
        // A turn speed of zero is accepted, and only negative values throw.
        ArgumentOutOfRangeException.ThrowIfLessThan(speed, 0f);
        TurnSpeed = speed;
    }

    /// <summary>
    /// Sets the look sensitivity.
    /// </summary>
    public void SetLookSensitivity(float sensitivity)
    {
        // A value below 0.0001 throws and leaves LookSensitivity unchanged.
        ArgumentOutOfRangeException.ThrowIfLessThan(sensitivity, 0.0001f);
        LookSensitivity = sensitivity;
    }

    /// <summary>
    /// Updates the gravity enabled flag.
    /// </summary>
    public void SetGravityEnabled(bool enabled)
    {
        GravityEnabled = enabled;
    }

    /// <summary>
    /// Updates the jump enabled flag.
    /// </summary>
    public void SetJumpEnabled(bool enabled)
    {
        JumpEnabled = enabled;
    }

    /// <summary>
    /// Updates the allow mouse look flag.
    /// </summary>
    public void SetAllowMouseLook(bool allowed)
    {
        AllowMouseLook = allowed;
    }

    /// <summary>
    /// Updates the allow arrow movement flag.
    /// </summary>
    public void SetAllowArrowMovement(bool allowed)
    {
        AllowArrowMovement = allowed;
    }

    /// <summary>
    /// Updates the allow pointer lock flag.
    /// </summary>
    public void SetAllowPointerLock(bool allowed)
    {
        AllowPointerLock = allowed;
    }

    /// <summary>
    /// Updates the forward movement key.
    /// </summary>
    public void SetMoveForwardKey(string key)
    {
        // A blank key resets to the default rather than throwing, so a binding can never be left
        // empty.
        MoveForwardKey = string.IsNullOrWhiteSpace(key) ? "KeyW" : key.Trim();
    }

    /// <summary>
    /// Updates the backward movement key.
    /// </summary>
    public void SetMoveBackwardKey(string key)
    {
        MoveBackwardKey = string.IsNullOrWhiteSpace(key) ? "KeyS" : key.Trim();
    }

    /// <summary>
    /// Updates the left movement key.
    /// </summary>
    public void SetMoveLeftKey(string key)
    {
        MoveLeftKey = string.IsNullOrWhiteSpace(key) ? "KeyA" : key.Trim();
    }

    /// <summary>
    /// Updates the right movement key.
    /// </summary>
    public void SetMoveRightKey(string key)
    {
        MoveRightKey = string.IsNullOrWhiteSpace(key) ? "KeyD" : key.Trim();
    }

    /// <summary>
    /// Creates a default exploration starter point settings object.
    /// </summary>
    public static ExplorationStarterPointSettings CreateDefault()
    {
        // All other values come from the constructor defaults: speed 8, turn speed 3, sensitivity
        // 0.003, gravity and jump off, all permissions on, and WASD keys.
        return new ExplorationStarterPointSettings(
            controllerMode: ExplorationControllerMode.FreeCamera);
    }
}
