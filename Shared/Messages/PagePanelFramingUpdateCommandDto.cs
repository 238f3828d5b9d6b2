/*
 * Immutable record of one panel's zoom and focus point, addressed by project, page and panel ids.
 */
namespace MeldeTro.Shared.Messages;

public sealed record PagePanelFramingUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    float Zoom,
    float FocusX,
    float FocusY);
