/*
 * Models one comic panel: its title, its place on the page, its scene and its camera framing, with
 * a panel id paired to a scene id. The constructor and CreateDefault check the title and required
 * parts, and Rename, UpdateBounds, UpdateFraming and UpdateThumbnail change the mutable state
 * afterwards. Rename also pushes the new title into the owned scene, so both names stay in step.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Domain.Projects;

public sealed class ComicPanel
{
    public ComicPanel(
        PanelId id,
        SceneId sceneId,
        string title,
        int order,
        PanelBounds bounds,
        PanelScene scene,
        PanelFraming? framing = null)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            throw new ArgumentException("Panel title is required.", nameof(title));
        }

        // Order must be zero or more, while bounds and scene must be non-null.
        ArgumentOutOfRangeException.ThrowIfNegative(order);

        Id = id;
        SceneId = sceneId;
        Title = title.Trim();
        Order = order;
        Bounds = bounds ?? throw new ArgumentNullException(nameof(bounds));
        Scene = scene ?? throw new ArgumentNullException(nameof(scene));
        // A null framing falls back to the shared default of zoom 1 centred at 0.5, 0.5.
        Framing = framing ?? PanelFraming.Default;
    }

    public PanelId Id { get; }

    public SceneId SceneId { get; }

    public string Title { get; private set; }

    public int Order { get; }

    public PanelBounds Bounds { get; private set; }

    public PanelScene Scene { get; }

    public string? ThumbnailPath { get; private set; }

    public PanelFraming Framing { get; private set; }

    public static ComicPanel CreateDefault(string title, int order, PanelBounds bounds)
    {
        var panelId = PanelId.New();
        var sceneId = SceneId.New();
        // The same fresh ids go to both the panel and its default scene, so the two refer to each
        // other consistently.
        return new ComicPanel(panelId, sceneId, title, order, bounds, PanelScene.CreateDefault(panelId, sceneId, title), null);
    }

    public void Rename(string title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            throw new ArgumentException("Panel title is required.", nameof(title));
        }

        Title = title.Trim();
        // Passes the already trimmed title so the scene name matches exactly; the check runs
        // first, so a rejected title changes neither panel nor scene.
        Scene.Rename(Title);
    }

    public void UpdateThumbnail(string? thumbnailPath)
    {
        // Blank or whitespace paths clear the thumbnail to null.
        ThumbnailPath = string.IsNullOrWhiteSpace(thumbnailPath) ? null : thumbnailPath.Trim();
    }

    public void UpdateBounds(PanelBounds bounds)
    {
        Bounds = bounds ?? throw new ArgumentNullException(nameof(bounds));
    }

    public void UpdateFraming(PanelFraming framing)
    {
        Framing = framing ?? throw new ArgumentNullException(nameof(framing));
    }
}
