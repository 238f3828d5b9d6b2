/*
 * Holds the editor's input for creating a form slot on the mesh named by MeshName, as one
 * immutable record.
 */
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

/// <summary>
/// Nullable members may be left unset, and the record does no checking of its own.
/// </summary>
public sealed record FormSlotCreateDocument(
    string MeshName,
    string Name,
    string Description,
    Vector3Value? BoundsMin,
    Vector3Value? BoundsMax,
    int? Width,
    int? Height,
    FormSlotInteractionMode? InteractionMode,
    int? UpdateFrequencyHz,
    string BezelMesh,
    FormSlotVsHints Hints);
