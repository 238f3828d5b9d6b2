using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;



/// <summary>

/// Command payload for creating a new form slot.

/// </summary>

public sealed record SceneFormSlotCreateCommandDto(

    string ProjectId,

    string PageId,

    string? PanelId,

    string MeshName,

    string? Name,

    string? Description,

    float? BoundsMinX,

    float? BoundsMinY,

    float? BoundsMinZ,

    float? BoundsMaxX,

    float? BoundsMaxY,

    float? BoundsMaxZ,

    int? Width,

    int? Height,

    string? InteractionMode,

    int? UpdateFrequencyHz,

    string? BezelMesh,

    FormSlotVsHintsDto Hints);



/// <summary>

/// Command payload for updating an existing form slot.

/// </summary>

public sealed record SceneFormSlotUpdateCommandDto(

    string ProjectId,

    string PageId,

    string? PanelId,

    string SlotId,

    string? Name,

    string? Description,

    float? BoundsMinX,

    float? BoundsMinY,

    float? BoundsMinZ,

    float? BoundsMaxX,

    float? BoundsMaxY,

    float? BoundsMaxZ,

    int? Width,

    int? Height,

    string? InteractionMode,

    int? UpdateFrequencyHz,

    string? BezelMesh,

    FormSlotVsHintsDto Hints);
