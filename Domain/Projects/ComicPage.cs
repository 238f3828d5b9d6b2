/*
 * Holds one comic page's ordered panel list, with a trimmed, non-blank title and a non-negative
 * page Order. AddPanel and ReplacePanels create panels whose Order is their list index.
 * RemovePanel rebuilds any later panel whose Order no longer matches its new index.
 * AddExistingPanel rejects duplicate ids but keeps the incoming panel's Order as given.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Domain.Projects;

public sealed class ComicPage
{
    /// <summary>
    /// Callers see this list only as IReadOnlyList through Panels, so changes to it go through the
    /// methods below.
    /// </summary>
    private readonly List<ComicPanel> _panels = [];

    public ComicPage(PageId id, string title, int order)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            throw new ArgumentException("Page title is required.", nameof(title));
        }

        ArgumentOutOfRangeException.ThrowIfNegative(order);
        Id = id;
        Title = title.Trim();
        Order = order;
    }

    public PageId Id { get; }

    public string Title { get; private set; }

    public int Order { get; private set; }

    public IReadOnlyList<ComicPanel> Panels => _panels;

    public static ComicPage CreateDefault(string title, int order) => new(PageId.New(), title, order);

    public ComicPanel AddPanel(string title, PanelBounds bounds)
    {
        // The new panel's Order is the current count, so a page holding 3 panels gives it Order 3,
        // the next slot at the end.
        var panel = ComicPanel.CreateDefault(title, _panels.Count, bounds);
        _panels.Add(panel);
        return panel;
    }

    public void AddExistingPanel(ComicPanel panel)
    {
        ArgumentNullException.ThrowIfNull(panel);
        // Duplicates are found by Id alone, and the panel is appended with its own Order, which
        // may differ from its list position.
        if (_panels.Any(existing => existing.Id == panel.Id))
        {
            throw new InvalidOperationException($"Panel '{panel.Id}' already exists in page '{Id}'.");
        }

        _panels.Add(panel);
    }

    public void ReplacePanels(IEnumerable<(string Title, PanelBounds Bounds)> definitions)
    {
        ArgumentNullException.ThrowIfNull(definitions);
        // Clearing first means every panel is replaced by a new one with a fresh id. If
        // enumerating definitions throws partway, the page keeps only the panels added so far.
        _panels.Clear();
        var order = 0;
        foreach (var definition in definitions)
        {
            _panels.Add(ComicPanel.CreateDefault(definition.Title, order, definition.Bounds));
            order++;
        }
    }

    public void RemovePanel(PanelId panelId)
    {
        var index = _panels.FindIndex(panel => panel.Id == panelId);
        if (index < 0)
        {
            throw new InvalidOperationException($"Panel '{panelId}' does not exist in page '{Id}'.");
        }

        _panels.RemoveAt(index);
        // Orders are rebuilt by replacing each mismatched panel with a copy that has the same Id,
        // scene, title, bounds and framing plus the new index. For example, removing Order 1 from
        // 0, 1, 2 turns the former Order 2 panel into Order 1.
        for (var panelIndex = 0; panelIndex < _panels.Count; panelIndex++)
        {
            var panel = _panels[panelIndex];
            if (panel.Order != panelIndex)
            {
                _panels[panelIndex] = new ComicPanel(
                    panel.Id,
                    panel.SceneId,
                    panel.Title,
                    panelIndex,
                    panel.Bounds,
                    panel.Scene,
                    panel.Framing);
                // The constructor call does not take the thumbnail, so it is copied onto the
                // rebuilt panel here.
                _panels[panelIndex].UpdateThumbnail(panel.ThumbnailPath);
            }
        }
    }

    public ComicPanel GetPanel(PanelId panelId)
    {
        return _panels.FirstOrDefault(panel => panel.Id == panelId)
            ?? throw new InvalidOperationException($"Panel '{panelId}' does not exist in page '{Id}'.");
    }

    public void Rename(string title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            throw new ArgumentException("Page title is required.", nameof(title));
        }

        Title = title.Trim();
    }

    public void UpdateOrder(int order)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(order);
        Order = order;
    }
}
