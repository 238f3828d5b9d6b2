/*
 * Immutable records describing sprite states, the transitions between them with an integer
 * priority, and the conditions attached to each transition.
 */
using System.Collections.Generic;
namespace MeldeTro.Shared.Messages;
public sealed record SpriteStateMetadataDto(string Name, string Animation, bool? Loop = null, float? Speed = null, string? FlipPolicy = null, string? Role = null);
public sealed record SpriteStateTransitionMetadataDto(string From, string To, IReadOnlyList<SpriteStateConditionMetadataDto> Conditions, int Priority);
/// <summary>
/// Value is a nullable object, so any operand type fits.
/// </summary>
public sealed record SpriteStateConditionMetadataDto(string Parameter, string Op, object? Value);
