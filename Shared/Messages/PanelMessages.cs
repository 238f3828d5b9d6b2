/*
 * Immutable message records: two commands that address a node or group in a panel's scene through
 * project, page and panel IDs, a query naming one project, and a panel description with its bounds
 * and framing.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneGroupObjectPathUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string GroupId,
    ObjectPathDto ObjectPath);

public sealed record SceneNodeRenameCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    string Name);

public sealed record ProjectStructureQueryDto(string ProjectId);

/// <summary>
/// The last two parameters have defaults, so callers may omit them and get a non-template panel
/// with a null template name.
/// </summary>
public sealed record ProjectPanelDto(
    string PanelId,
    string SceneId,
    string Title,
    int Order,
    PanelBoundsDto Bounds,
    PanelFramingDto Framing,
    string ThumbnailPath,
    string PresentationMode,
    bool IsReusableTemplate = false,
    string ReusableTemplateName = null);

public sealed record PanelBoundsDto(float X, float Y, float Width, float Height);

public sealed record PanelFramingDto(float Zoom, float FocusX, float FocusY);
