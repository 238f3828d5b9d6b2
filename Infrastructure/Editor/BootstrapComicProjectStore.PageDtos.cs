/*
 * Declares immutable positional records nested in the store: a page reference, a page document
 * with its panels, each panel's bounds and framing, and a named map of morph target weights.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using MeldeTro.Application.Editor;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed record ProjectPageReferenceDto(
        string PageId,
        string Title,
        int Order,
        string FolderName);

    private sealed record PageDocumentDto(
        string PageId,
        string Title,
        int Order,
        IReadOnlyList<PagePanelDto> Panels);

    /// <summary>
    /// The last two parameters default to null so callers may omit them; the nullable bool keeps an
    /// absent flag apart from false.
    /// </summary>
    private sealed record PagePanelDto(
        string PanelId,
        string SceneId,
        string Title,
        int Order,
        PanelBoundsDto Bounds,
        PanelFramingDto Framing,
        string SceneFileName,
        string ThumbnailPath,
        bool? IsReusableTemplate = null,
        string? ReusableTemplateName = null);

    private sealed record PanelBoundsDto(
        float X,
        float Y,
        float Width,
        float Height);

    private sealed record PanelFramingDto(
        float Zoom,
        float FocusX,
        float FocusY);

    /// <summary>
    /// Unlike the other private records, this one is internal, so other code in the assembly can
    /// name it through the store class.
    /// </summary>
    internal sealed record GlobalCustomExpressionDto(
        string Name,
        IReadOnlyDictionary<string, float> MorphTargetWeights);
}
