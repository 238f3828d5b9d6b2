/*
 * Requests applying a layout, identified by its key, to one project page.
 */
namespace MeldeTro.Shared.Messages;

public sealed record PageLayoutApplyCommandDto(
    string ProjectId,
    string PageId,
    string LayoutKey);
