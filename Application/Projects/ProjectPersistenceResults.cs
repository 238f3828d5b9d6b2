using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Projects;

/// <summary>
/// Represents project document.
/// </summary>
/// <param name="ProjectId">The project id.</param>
/// <param name="Name">The display name.</param>
/// <param name="Author">The author.</param>
/// <param name="RootDirectory">The root directory.</param>
/// <param name="FormatVersion">The format version.</param>
/// <param name="CreatedAtUtc">The created at utc.</param>
/// <param name="UpdatedAtUtc">The updated at utc.</param>
/// <param name="Pages">The pages.</param>
public sealed record ProjectDocument(
    ProjectId ProjectId,
    string Name,
    string Author,
    string RootDirectory,
    string FormatVersion,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset UpdatedAtUtc,
    IReadOnlyList<ProjectPageDocument> Pages);

/// <summary>
/// Represents project page document.
/// </summary>
/// <param name="PageId">The page id.</param>
/// <param name="Title">The title.</param>
/// <param name="Order">The order.</param>
/// <param name="Panels">The panels.</param>
public sealed record ProjectPageDocument(
    PageId PageId,
    string Title,
    int Order,
    IReadOnlyList<ProjectPanelDocument> Panels);
