namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Represents the current exploration settings for a scene.
/// </summary>
public sealed class ExplorationSettings
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExplorationSettings"/> class.
    /// </summary>
    public ExplorationSettings(
        bool enabled = false,
        bool loopTimeline = true,
        bool allowMouseLook = true,
        bool allowArrowMovement = true,
        bool allowPointerLock = true,
        PlayerDefinition? player = null)
    {
        Enabled = enabled;
        LoopTimeline = loopTimeline;
        AllowMouseLook = allowMouseLook;
        AllowArrowMovement = allowArrowMovement;
        AllowPointerLock = allowPointerLock;
        // A null player is replaced with PlayerDefinition.CreateDefault(), so Player is non-null
        // after construction.
        Player = player ?? PlayerDefinition.CreateDefault();
    }

    /// <summary>
    /// Gets whether exploration is enabled.
    /// </summary>
    public bool Enabled { get; private set; }

    /// <summary>
    /// Gets whether the timeline should loop.
    /// </summary>
    public bool LoopTimeline { get; private set; }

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
    /// Gets the player definition.
    /// </summary>
    public PlayerDefinition Player { get; private set; }

    /// <summary>
    /// Updates the global enabled flag.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        // Only Enabled changes, and the permission flags and player keep their values, so
        // re-enabling restores the prior configuration.
        Enabled = enabled;
    }

    /// <summary>
    /// Sets the player definition.
    /// </summary>
    public void SetPlayer(PlayerDefinition player)
    {
        // Unlike the constructor, no default is substituted here, and the value is stored as
        // given.
        Player = player;
    }

    /// <summary>
    /// Creates a default exploration settings object.
    /// </summary>
    public static ExplorationSettings CreateDefault()
    {
        // These arguments match the constructor defaults. Passing a null player yields a fresh
        // default PlayerDefinition on each call.
        return new ExplorationSettings(
            enabled: false,
            loopTimeline: true,
            allowMouseLook: true,
            allowArrowMovement: true,
            allowPointerLock: true,
            player: null);
    }
}
