/*
 * Immutable records hold a sprite state machine as plain data. States are named and bound to
 * animations, parameters are typed and carry default values, and each transition names its source
 * and target states with a priority and a list of parameter conditions.
 */
namespace MeldeTro.Infrastructure.Editor;

internal sealed record SpriteStateMachineMetadata(
    string DefaultState,
    IReadOnlyList<SpriteStateParameterMetadata> Parameters,
    IReadOnlyList<SpriteStateMetadata> States,
    IReadOnlyList<SpriteStateTransitionMetadata> Transitions);

internal sealed record SpriteStateParameterMetadata(
    string Name,
    string Type,
    object? DefaultValue);

internal sealed record SpriteStateMetadata(
    string Name,
    string Animation,
    bool? Loop = null,
    float? Speed = null,
    string? FlipPolicy = null,
    string? Role = null);

internal sealed record SpriteStateTransitionMetadata(
    string From,
    string To,
    IReadOnlyList<SpriteStateConditionMetadata> Conditions,
    int Priority);

/// <summary>
/// Value is typed object? so one condition record can hold a value of any parameter type.
/// </summary>
internal sealed record SpriteStateConditionMetadata(
    string Parameter,
    string Op,
    object? Value);
