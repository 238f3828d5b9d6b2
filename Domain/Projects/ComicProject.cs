/*
 * Aggregate for a comic project: a validated name, author and format version, creation and update
 * timestamps, and an ordered list of pages. Pages are added, looked up and removed only through
 * its methods. RemovePage renumbers the remaining pages to their list positions. Most changes call
 * Touch to refresh UpdatedAtUtc.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Domain.Projects;

public sealed class ComicProject
{
    /// <summary>
    /// Page list owned by the project and exposed through Pages as a read-only view.
    /// </summary>
    private readonly List<ComicPage> _pages = [];

    public ComicProject(
        ProjectId id,
        string name,
        string author,
        string formatVersion,
        DateTimeOffset createdAtUtc,
        DateTimeOffset updatedAtUtc)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Project name is required.", nameof(name));
        }

        if (string.IsNullOrWhiteSpace(formatVersion))
        {
            throw new ArgumentException("Format version is required.", nameof(formatVersion));
        }

        if (string.IsNullOrWhiteSpace(author))
        {
            throw new ArgumentException("Project author is required.", nameof(author));
        }

        Id = id;
        Name = name.Trim();
        Author = author.Trim();
        FormatVersion = formatVersion.Trim();
        CreatedAtUtc = createdAtUtc;
        UpdatedAtUtc = updatedAtUtc;
    }

    public ProjectId Id { get; }

    public string Name { get; private set; }

    public string Author { get; private set; }

    public string FormatVersion { get; }

    public DateTimeOffset CreatedAtUtc { get; }

    public DateTimeOffset UpdatedAtUtc { get; private set; }

    public IReadOnlyList<ComicPage> Pages => _pages;

    public static ComicProject CreateNew(string name, string author, string formatVersion)
    {
        // One timestamp feeds both created and updated times, so a new project starts with them
        // equal.
        var now = DateTimeOffset.UtcNow;
        return new ComicProject(ProjectId.New(), name, author, formatVersion, now, now);
    }

    public ComicPage AddPage(string title)
    {
        // The current count becomes the new page's order: with three pages the new page gets order
        // 3, which is its index after Add.
        var page = ComicPage.CreateDefault(title, _pages.Count);
        _pages.Add(page);
        Touch();
        return page;
    }

    public void AddExistingPage(ComicPage page)
    {
        ArgumentNullException.ThrowIfNull(page);

        // Page ids must be unique within the project; a duplicate throws and leaves the list
        // unchanged.
        if (_pages.Any(existing => existing.Id == page.Id))
        {
            throw new InvalidOperationException($"Page '{page.Id}' already exists in project '{Id}'.");
        }

        _pages.Add(page);
    }

    public ComicPage GetPage(PageId pageId)
    {
        // Linear search by id; an unknown id throws instead of returning null.
        return _pages.FirstOrDefault(page => page.Id == pageId)
            ?? throw new InvalidOperationException($"Page '{pageId}' does not exist in project '{Id}'.");
    }

    public void RemovePage(PageId pageId)
    {
        // The count check runs before the lookup, so with a single page even an unknown id fails
        // with the at-least-one-page error.
        if (_pages.Count <= 1)
        {
            throw new InvalidOperationException("El proyecto debe conservar al menos una pagina.");
        }

        var page = _pages.FirstOrDefault(candidate => candidate.Id == pageId)
            ?? throw new InvalidOperationException($"Page '{pageId}' does not exist in project '{Id}'.");

        _pages.Remove(page);

        // Renumbers the remaining pages to their positions: removing the middle page of orders 0,
        // 1, 2 leaves orders 0 and 1.
        for (var index = 0; index < _pages.Count; index++)
        {
            _pages[index].UpdateOrder(index);
        }

        Touch();
    }

    public void Rename(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Project name is required.", nameof(name));
        }

        Name = name.Trim();
        Touch();
    }

    public void RenameAuthor(string author)
    {
        if (string.IsNullOrWhiteSpace(author))
        {
            throw new ArgumentException("Project author is required.", nameof(author));
        }

        Author = author.Trim();
        Touch();
    }

    /// <summary>
    /// Public, so code outside the class can also refresh UpdatedAtUtc.
    /// </summary>
    public void Touch()
    {
        UpdatedAtUtc = DateTimeOffset.UtcNow;
    }
}
