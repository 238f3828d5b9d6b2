using System.Text.Json;
using System.Text.Json.Nodes;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Editor.Export;
using MeldeTro.Application.Storyboard;
using MeldeTro.Domain.AI;
using MeldeTro.Resources.Editor;
using MeldeTro.Resources.Project;
using MeldeTro.Resources.Storyboard;
using MeldeTro.Shared.Errors;
using MeldeTro.Shared.Result;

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

    private sealed record SceneDocumentDto(
        string SceneId,
        string DisplayName,
        CameraDto Camera,
        SceneCompositionDto Composition,
        IReadOnlyList<SceneNodeDto> Nodes,
        IReadOnlyList<string> SelectedNodeIds,
        IReadOnlyList<SceneGroupDocumentDto>? Groups = null,
        IReadOnlyList<FormSlotDto>? FormSlots = null);

    internal sealed record GlobalCustomExpressionDto(
        string Name,
        IReadOnlyDictionary<string, float> MorphTargetWeights);
}
