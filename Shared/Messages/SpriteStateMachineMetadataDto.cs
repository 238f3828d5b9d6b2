/*
 * Records for a sprite state machine: a default state name plus read-only lists of parameters,
 * states and transitions.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SpriteStateMachineMetadataDto(
    string DefaultState,
    IReadOnlyList<SpriteStateParameterMetadataDto> Parameters,
    IReadOnlyList<SpriteStateMetadataDto> States,
    IReadOnlyList<SpriteStateTransitionMetadataDto> Transitions);

/// <summary>
/// DefaultValue is an untyped object, and nothing here checks it against Type.
/// </summary>
public sealed record SpriteStateParameterMetadataDto(
    string Name,
    string Type,
    object? DefaultValue);
