/*
 * Request and reply records for adding a titled panel to a page.
 */
namespace MeldeTro.Shared.Messages;

public sealed record PagePanelAddCommandDto(
    string ProjectId,
    string PageId,
    string Title);

public sealed record PagePanelAddResponseDto(
    bool Success,
    string PanelId,
    string? Message = null);
