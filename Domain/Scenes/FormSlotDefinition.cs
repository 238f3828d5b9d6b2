/*
 * Describes a rectangular slot placed on a named mesh: its identity, local bounds, pixel size,
 * interaction mode, update rate, an optional bezel mesh and optional hints. The constructor and
 * Update apply the same checks and the same trimming. Id and MeshName can only be set by the
 * constructor. Update replaces every other value except the bounds, and UpdateBounds replaces only
 * the bounds. CreateDefault builds a slot from a mesh name alone, and Clone rebuilds a slot by
 * passing the current values back through the constructor.
 */
using System;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public sealed class FormSlotDefinition
{
    public FormSlotDefinition(
        string id,
        string name,
        string meshName,
        Vector3Value boundsMin,
        Vector3Value boundsMax,
        int width = 800,
        int height = 600,
        FormSlotInteractionMode interactionMode = FormSlotInteractionMode.ClickThrough,
        int updateFrequencyHz = 15,
        string? description = null,
        string? bezelMesh = null,
        FormSlotVsHints? hints = null)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentException("Form slot id is required.", nameof(id));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Form slot name is required.", nameof(name));
        }

        if (string.IsNullOrWhiteSpace(meshName))
        {
            throw new ArgumentException("Form slot mesh name is required.", nameof(meshName));
        }

        // Width and height must be at least 1. The update rate must be between 1 and 120
        // inclusive. A value outside these ranges throws ArgumentOutOfRangeException before any
        // property is assigned.
        ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(height, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(updateFrequencyHz, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(updateFrequencyHz, 120);

        // Stored strings are trimmed. A blank description or bezel mesh is stored as null, not as
        // an empty string.
        Id = id.Trim();
        Name = name.Trim();
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();
        MeshName = meshName.Trim();
        // Bounds are stored exactly as given; the constructor checks no relation between the
        // minimum and the maximum.
        BoundsMin = boundsMin;
        BoundsMax = boundsMax;
        Width = width;
        Height = height;
        InteractionMode = interactionMode;
        UpdateFrequencyHz = updateFrequencyHz;
        BezelMesh = string.IsNullOrWhiteSpace(bezelMesh) ? null : bezelMesh.Trim();
        Hints = hints;
    }

    public string Id { get; private set; }
    public string Name { get; private set; }
    public string? Description { get; private set; }
    public string MeshName { get; private set; }
    public Vector3Value BoundsMin { get; private set; }
    public Vector3Value BoundsMax { get; private set; }
    public int Width { get; private set; }
    public int Height { get; private set; }
    public FormSlotInteractionMode InteractionMode { get; private set; }
    public int UpdateFrequencyHz { get; private set; }
    public string? BezelMesh { get; private set; }
    public FormSlotVsHints? Hints { get; private set; }

    public static FormSlotDefinition CreateDefault(string meshName)
    {
        if (string.IsNullOrWhiteSpace(meshName))
        {
            throw new ArgumentException("Mesh name is required.", nameof(meshName));
        }

        // Only spaces become hyphens, one for each space. For example, " Main Screen " becomes
        // "slot-main-screen", and "A  B" becomes "slot-a--b".
        var id = "slot-" + meshName.Trim().ToLowerInvariant().Replace(' ', '-');
        // The trimmed mesh name is used as both the name and the mesh name. The bounds form a 1 by
        // 1 square centred on the origin, 0.02 deep.
        return new FormSlotDefinition(
            id,
            meshName.Trim(),
            meshName.Trim(),
            boundsMin: new Vector3Value(-0.5f, -0.5f, -0.01f),
            boundsMax: new Vector3Value(0.5f, 0.5f, 0.01f),
            width: 800,
            height: 600,
            FormSlotInteractionMode.ClickThrough,
            15);
    }

    /// <summary>
    /// Every check runs before any assignment, so a call that throws leaves the slot unchanged.
    /// </summary>
    public void Update(
        string name,
        string? description,
        int width,
        int height,
        FormSlotInteractionMode interactionMode,
        int updateFrequencyHz,
        string? bezelMesh,
        FormSlotVsHints? hints)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Form slot name is required.", nameof(name));
        }

        ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(height, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(updateFrequencyHz, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(updateFrequencyHz, 120);

        Name = name.Trim();
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();
        Width = width;
        Height = height;
        InteractionMode = interactionMode;
        UpdateFrequencyHz = updateFrequencyHz;
        BezelMesh = string.IsNullOrWhiteSpace(bezelMesh) ? null : bezelMesh.Trim();
        Hints = hints;
    }

    /// <summary>
    /// Performs no validation and leaves all other values as they are.
    /// </summary>
    public void UpdateBounds(Vector3Value boundsMin, Vector3Value boundsMax)
    {
        BoundsMin = boundsMin;
        BoundsMax = boundsMax;
    }

    /// <summary>
    /// Description and BezelMesh already hold either null or trimmed text, so passing them back
    /// through the constructor keeps them the same.
    /// </summary>
    public FormSlotDefinition Clone()
    {
        return new FormSlotDefinition(
            Id,
            Name,
            MeshName,
            BoundsMin,
            BoundsMax,
            Width,
            Height,
            InteractionMode,
            UpdateFrequencyHz,
            Description,
            BezelMesh,
            Hints);
    }
}
