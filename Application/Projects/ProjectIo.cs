/*
 * Immutable records carry project data for reading and writing: a recent-project entry, a format
 * version with read/write flags, and a saved panel layout with nested bounds and framing records.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Projects;

public sealed record RecentProjectEntry(
    ProjectId ProjectId,
    string Name,
    string ProjectRootPath,
    DateTimeOffset LastOpenedAtUtc);

public sealed record ProjectFormatDescriptor(
    string Version,
    bool IsCurrent,
    bool CanRead,
    bool CanWrite);

/// <summary>
/// The last two parameters default to false and null, so callers that omit them get a panel that is
/// not a reusable template.
/// </summary>
public sealed record ProjectPanelDocument(
    PanelId PanelId,
    SceneId SceneId,
    string Title,
    int Order,
    PanelBoundsDocument Bounds,
    PanelFramingDocument Framing,
    string SceneDocumentPath,
    string ThumbnailPath,
    string PresentationMode,
    bool IsReusableTemplate = false,
    string? ReusableTemplateName = null);

public sealed record PanelBoundsDocument(float X, float Y, float Width, float Height);

public sealed record PanelFramingDocument(float Zoom, float FocusX, float FocusY);
