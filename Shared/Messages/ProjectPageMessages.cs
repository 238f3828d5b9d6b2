/*
 * Commands to add, remove, clone and rename pages in a project; add and clone have reply records
 * carrying a success flag and a page id.
 */
namespace MeldeTro.Shared.Messages;

public sealed record ProjectPageAddCommandDto(
    string ProjectId,
    string Title);

/// <summary>
/// Message is optional and defaults to null when not passed.
/// </summary>
public sealed record ProjectPageAddResponseDto(
    bool Success,
    string PageId,
    string? Message = null);

public sealed record ProjectPageRemoveCommandDto(
    string ProjectId,
    string PageId);

public sealed record ProjectPageCloneCommandDto(
    string ProjectId,
    string SourcePageId);

public sealed record ProjectPageCloneResponseDto(
    bool Success,
    string PageId,
    string? Message = null);

public sealed record ProjectPageRenameCommandDto(
    string ProjectId,
    string PageId,
    string Title);
