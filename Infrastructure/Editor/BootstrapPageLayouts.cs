/*
 * Turns a page layout key into a fixed set of titled panel rectangles whose coordinates are
 * fractions of the page, and suggests a spot for a panel added later. Resolve matches the key
 * exactly against six named presets. "free" yields no panels, and any other key, including null,
 * throws.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Projects;

namespace MeldeTro.Infrastructure.Editor;

internal static class BootstrapPageLayouts
{
    public static IReadOnlyList<(string Title, PanelBounds Bounds)> Resolve(string layoutKey)
    {
        // The match is ordinal and case-sensitive, so "Single" falls through to the throwing arm.
        return layoutKey switch
        {
            "single" => Create(("Panel 1", new PanelBounds(0.04f, 0.04f, 0.92f, 0.92f))),
            "two-vertical" => Create(
                ("Panel 1", new PanelBounds(0.04f, 0.04f, 0.44f, 0.92f)),
                ("Panel 2", new PanelBounds(0.52f, 0.04f, 0.44f, 0.92f))),
            "two-horizontal" => Create(
                ("Panel 1", new PanelBounds(0.04f, 0.04f, 0.92f, 0.44f)),
                ("Panel 2", new PanelBounds(0.04f, 0.52f, 0.92f, 0.44f))),
            "four-equal" => Create(
                ("Panel 1", new PanelBounds(0.04f, 0.04f, 0.44f, 0.44f)),
                ("Panel 2", new PanelBounds(0.52f, 0.04f, 0.44f, 0.44f)),
                ("Panel 3", new PanelBounds(0.04f, 0.52f, 0.44f, 0.44f)),
                ("Panel 4", new PanelBounds(0.52f, 0.52f, 0.44f, 0.44f))),
            "manga-left" => Create(
                ("Panel 1", new PanelBounds(0.04f, 0.04f, 0.57f, 0.92f)),
                ("Panel 2", new PanelBounds(0.65f, 0.04f, 0.31f, 0.44f)),
                ("Panel 3", new PanelBounds(0.65f, 0.52f, 0.31f, 0.44f))),
            "manga-right" => Create(
                ("Panel 1", new PanelBounds(0.04f, 0.04f, 0.31f, 0.44f)),
                ("Panel 2", new PanelBounds(0.04f, 0.52f, 0.31f, 0.44f)),
                ("Panel 3", new PanelBounds(0.39f, 0.04f, 0.57f, 0.92f))),
            "free" => [],
            _ => throw new InvalidOperationException($"Layout '{layoutKey}' is not supported.")
        };
    }

    public static PanelBounds CreateSuggestedBounds(int panelCount)
    {
        // Wraps every six panels into a two-column, three-row grid, so panelCount 7 gives index 1,
        // column 1, row 0, and x 0.46, y 0.08.
        var safeIndex = panelCount % 6;
        var column = safeIndex % 2;
        var row = safeIndex / 2;
        var x = 0.08f + column * 0.38f;
        var y = 0.08f + row * 0.24f;
        return new PanelBounds(x, y, 0.32f, 0.20f);
    }

    /// <summary>
    /// Returns the params array unchanged so every switch arm produces the same array type.
    /// </summary>
    private static (string Title, PanelBounds Bounds)[] Create(params (string Title, PanelBounds Bounds)[] panels)
    {
        return panels;
    }
}
