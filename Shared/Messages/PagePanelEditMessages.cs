/*
 * Immutable message records that request edits to one panel on a page, keyed by project, page and
 * panel ids, plus the clone reply that returns the new panel id.
 */
namespace MeldeTro.Shared.Messages;

public sealed record PagePanelRemoveCommandDto(
    string ProjectId,
    string PageId,
    string PanelId);

public sealed record PagePanelRenameCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string Title);

public sealed record PagePanelCloneCommandDto(
    string ProjectId,
    string PageId,
    string SourcePanelId);

/// <summary>
/// Carries two page ids, so a panel can leave its source page for a different target page.
/// </summary>
public sealed record PagePanelMoveCommandDto(
    string ProjectId,
    string SourcePageId,
    string TargetPageId,
    string PanelId);

/// <summary>
/// Message defaults to null when omitted.
/// </summary>
public sealed record PagePanelCloneResponseDto(
    bool Success,
    string PanelId,
    string? Message = null);

public sealed record PagePanelBoundsUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    float X,
    float Y,
    float Width,
    float Height);
