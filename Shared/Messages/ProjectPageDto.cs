/*
 * Immutable page record with an identifier, title, integer order and read-only panel list, nested
 * in project structures and comic drafts.
 */
namespace MeldeTro.Shared.Messages;

public sealed record ProjectPageDto(
    string PageId,
    string Title,
    int Order,
    IReadOnlyList<ProjectPanelDto> Panels);
