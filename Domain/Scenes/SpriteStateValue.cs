using System.Collections.ObjectModel;

namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Per-parameter state value for sprite state machines. Wraps a bool or a number.
/// </summary>
public sealed record SpriteStateValue(bool? BooleanValue = null, float? NumberValue = null);

/// <summary>
/// Immutable per-node configuration of a 2D sprite node.
/// </summary>
public sealed record Sprite2DSettings(
    string? InitialAnimation,
    bool Billboard3D,
    bool FlipX,
    bool AutoFlipByDirection,
    bool StateMachineEnabled,
    string? StateMachineInitialState,
    IReadOnlyDictionary<string, SpriteStateValue>? StateMachineParams)
{
    /// <summary>
    /// This one shared read-only instance is handed out for every settings value without
    /// parameters, so callers never get null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, SpriteStateValue> EmptyParams =
        new ReadOnlyDictionary<string, SpriteStateValue>(new Dictionary<string, SpriteStateValue>());

    public static Sprite2DSettings CreateDefault() =>
        new(InitialAnimation: null, Billboard3D: true, FlipX: false,
            AutoFlipByDirection: false, StateMachineEnabled: true,
            StateMachineInitialState: null, StateMachineParams: null);

    /// <summary>
    /// Null reads as empty here, but the record still stores null, so equality treats null and an
    /// empty dictionary as different.
    /// </summary>
    public IReadOnlyDictionary<string, SpriteStateValue> GetStateMachineParamsOrEmpty() =>
        StateMachineParams ?? EmptyParams;
}
