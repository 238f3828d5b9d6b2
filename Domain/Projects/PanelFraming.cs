/*
 * Immutable panel framing: a zoom from MinZoom to MaxZoom and a focus point whose coordinates both
 * lie from 0 to 1.
 */
namespace MeldeTro.Domain.Projects;

public sealed record PanelFraming
{
    public const float MinZoom = 1f;
    public const float MaxZoom = 2.6f;

    public PanelFraming(float zoom, float focusX, float focusY)
    {
        // The limits are inclusive: a zoom of 1 or 2.6 passes, while 0.9 throws.
        if (zoom is < MinZoom or > MaxZoom)
        {
            throw new ArgumentOutOfRangeException(nameof(zoom), $"Panel zoom must be within {MinZoom} and {MaxZoom}.");
        }

        if (focusX is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(focusX), "Panel focus X must be within 0 and 1.");
        }

        if (focusY is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(focusY), "Panel focus Y must be within 0 and 1.");
        }

        Zoom = zoom;
        FocusX = focusX;
        FocusY = focusY;
    }

    /// <summary>
    /// A single shared instance with zoom 1 focused on the centre; the record is immutable, so
    /// every panel can share it.
    /// </summary>
    public static PanelFraming Default { get; } = new(MinZoom, 0.5f, 0.5f);

    public float Zoom { get; }

    public float FocusX { get; }

    public float FocusY { get; }
}
