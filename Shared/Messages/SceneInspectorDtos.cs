/*
 * Immutable records for a scene inspector reply: a panel's composition and nodes, optional groups
 * and form slots, each slot with box bounds, size and nested hints.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Groups and FormSlots default to null, so senders may omit them.
/// </summary>
public sealed record SceneInspectorResponseDto(
    string ProjectId,
    string PageId,
    string PanelId,
    SceneCompositionDto Composition,
    IReadOnlyList<SceneInspectorNodeDto> Nodes,
    IReadOnlyList<SceneGroupDto>? Groups = null,
    IReadOnlyList<FormSlotDto>? FormSlots = null);

public sealed record FormSlotDto(
    string Id,
    string Name,
    string Description,
    string MeshName,
    float BoundsMinX, float BoundsMinY, float BoundsMinZ,
    float BoundsMaxX, float BoundsMaxY, float BoundsMaxZ,
    int Width, int Height,
    string InteractionMode,
    int UpdateFrequencyHz,
    string BezelMesh,
    FormSlotVsHintsDto Hints);

public sealed record FormSlotVsHintsDto(string SuggestedFormType, string Category, int Priority);
