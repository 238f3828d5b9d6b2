/*
 * Validated panel rectangle in page-relative units from 0 to 1. The constructor checks each
 * value's range first, then checks that the rectangle fits inside the page, so an invalid
 * rectangle is never created.
 */
namespace MeldeTro.Domain.Projects;

public sealed record PanelBounds
{
    public PanelBounds(float x, float y, float width, float height)
    {
        // X and Y may equal 0 or 1, but width and height must be strictly above 0.
        if (x is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(x), "Panel X must be within 0 and 1.");
        }

        if (y is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(y), "Panel Y must be within 0 and 1.");
        }

        if (width is <= 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(width), "Panel width must be greater than 0 and at most 1.");
        }

        if (height is <= 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(height), "Panel height must be greater than 0 and at most 1.");
        }

        // For example, x 0.6 with width 0.5 ends at 1.1 and throws, while x 0.5 with width 0.5
        // ends exactly at 1 and is accepted.
        if (x + width > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(width), "Panel width exceeds page bounds.");
        }

        if (y + height > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(height), "Panel height exceeds page bounds.");
        }

        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public float X { get; }

    public float Y { get; }

    public float Width { get; }

    public float Height { get; }
}
