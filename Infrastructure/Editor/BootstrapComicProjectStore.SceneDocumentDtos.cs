/*
 * Defines the nested record shapes for one scene document: camera, composition and nodes are
 * required, while selected node ids, groups and form slots default to null when left out.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed partial record SceneDocumentDto(
        string SceneId,
        string DisplayName,
        CameraDto Camera,
        SceneCompositionDto Composition,
        IReadOnlyList<SceneNodeDto> Nodes,
        IReadOnlyList<string>? SelectedNodeIds = null,
        IReadOnlyList<SceneGroupDocumentDto>? Groups = null,
        IReadOnlyList<FormSlotDto>? FormSlots = null);

    /// <summary>
    /// Bounds are stored as six separate floats, a minimum and maximum per axis; every field after
    /// them is nullable.
    /// </summary>
    private sealed record FormSlotDto(
        string Id,
        string Name,
        string? Description,
        string MeshName,
        float BoundsMinX,
        float BoundsMinY,
        float BoundsMinZ,
        float BoundsMaxX,
        float BoundsMaxY,
        float BoundsMaxZ,
        int? Width,
        int? Height,
        string? InteractionMode,
        int? UpdateFrequencyHz,
        string? BezelMesh,
        FormSlotVsHintsDto? Hints);

    /// <summary>
    /// Each hint is nullable, so a slot can carry only some of them.
    /// </summary>
    private sealed record FormSlotVsHintsDto(
        string? SuggestedFormType,
        string? Category,
        int? Priority);
}
