/*
 * Handles the project-level work of the editor session facade: creating, opening, saving and
 * renaming projects, and querying recent projects and the asset catalog. Create and Open get a
 * definition from BootstrapComicProjectStore and pass it to LoadSession. They then read the loaded
 * session back from _currentSession and record it in the recent-projects store. Save, structure
 * and catalog calls find the session through GetRequiredSession. Rename can work from either the
 * active session or a recent entry, so the project need not be open.
 */
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// Holds at most one loaded session. Create and Open read it right after LoadSession, so they
    /// depend on LoadSession having assigned it.
    /// </summary>
    private SessionState? _currentSession;

    public async Task<ProjectDocument> CreateProjectAsync(
        string projectName,
        string author,
        string destinationDirectory,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var definition = BootstrapComicProjectStore.Create(projectName, author, destinationDirectory);
        var project = LoadSession(definition);
        // Tracking runs only after loading succeeds, so a store or load failure adds nothing to
        // the recent list.
        await TrackRecentAsync(_currentSession!, cancellationToken);
        return project;
    }

    public async Task<ProjectDocument> OpenProjectAsync(string projectPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var definition = BootstrapComicProjectStore.Open(projectPath);
        var project = LoadSession(definition);
        await TrackRecentAsync(_currentSession!, cancellationToken);
        return project;
    }

    public async Task<SaveProjectResult> SaveProjectAsync(ProjectId projectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var session = GetRequiredSession(projectId);
        // Saving in place targets the session's own root directory. SaveProjectAsAsync differs
        // only in how it picks the target root.
        return await SaveSessionAsync(session, session.RootDirectory, cancellationToken);
    }

    public async Task<SaveProjectResult> SaveProjectAsAsync(
        ProjectId projectId,
        string destinationDirectory,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This check runs before the session lookup, so a blank destination is reported even when
        // the project id is unknown.
        if (string.IsNullOrWhiteSpace(destinationDirectory))
        {
            throw new ArgumentException("Destination directory is required.", nameof(destinationDirectory));
        }

        var session = GetRequiredSession(projectId);
        var targetRoot = ResolveSaveAsRoot(session, destinationDirectory);

        return await SaveSessionAsync(session, targetRoot, cancellationToken);
    }

    public Task<IReadOnlyList<RecentProjectEntry>> GetRecentProjectsAsync(CancellationToken cancellationToken = default)
    {
        return _recentProjectsStore.GetRecentAsync(cancellationToken);
    }

    public async Task RemoveRecentProjectAsync(ProjectId projectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _recentProjectsStore.RemoveAsync(projectId, cancellationToken);
    }

    public async Task<string> RenameProjectAsync(ProjectId projectId, string newName, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The active session is used only when its project id matches. Otherwise the rename relies
        // on the recent entry alone.
        var session = _currentSession is { } activeSession && activeSession.Project.Id == projectId
            ? activeSession
            : null;
        var recentEntry = (await _recentProjectsStore.GetRecentAsync(cancellationToken))
            .FirstOrDefault(entry => entry.ProjectId == projectId);
        // The root path comes first from the active session, then from the recent entry. If
        // neither exists, the method throws before anything is renamed on disk.
        var projectRoot = session?.RootDirectory
            ?? recentEntry?.ProjectRootPath
            ?? throw new InvalidOperationException($"Project '{projectId}' was not found in the active session or recent projects.");

        // The store returns the normalized name. That same value updates the in-memory project and
        // the recent entry, so both match what was written.
        var normalizedName = BootstrapComicProjectStore.Rename(projectRoot, newName);

        if (session is not null)
        {
            session.Project.Rename(normalizedName);
        }

        if (recentEntry is not null)
        {
            // A copy of the entry is tracked again with only its name changed.
            await _recentProjectsStore.TrackAsync(recentEntry with
            {
                Name = normalizedName
            }, cancellationToken);
        }

        return normalizedName;
    }

    public Task<ProjectDocument> GetProjectStructureAsync(ProjectId projectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var session = GetRequiredSession(projectId);
        return Task.FromResult(MapProjectDocument(session.Project, session.RootDirectory));
    }

    public Task<IReadOnlyList<AssetCatalogItem>> GetAssetsCatalogAsync(
        string? searchText,
        IReadOnlyCollection<string>? assetTypes,
        IReadOnlyCollection<string>? tags,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The catalog always comes from the session that the parameterless GetRequiredSession
        // returns, not from a caller-chosen project id.
        var session = GetRequiredSession();
        // The catalog is refreshed on every call, before any filter is applied.
        RefreshAssetCatalog(session);

        IEnumerable<AssetCatalogItem> query = session.AssetCatalog;

        // Search matches substrings ignoring case in the display name, category, any tag or the
        // primary file path. A null path counts as no match. For example, "hero" matches the tag
        // "Heroes".
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            query = query.Where(item =>
                item.DisplayName.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                item.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                item.Tags.Any(tag => tag.Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                (item.PrimaryFilePath?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        if (assetTypes is not null && assetTypes.Count > 0)
        {
            var allowed = assetTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Requested types are compared with AssetType.ToString(), ignoring case.
            query = query.Where(item => allowed.Contains(item.AssetType.ToString()));
        }

        if (tags is not null && tags.Count > 0)
        {
            var requiredTags = tags.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // An item passes if it carries any one of the requested tags, not all of them.
            query = query.Where(item => item.Tags.Any(requiredTags.Contains));
        }

        // ToList runs the deferred filters now, against the catalog as it was just refreshed.
        return Task.FromResult(query.ToList() as IReadOnlyList<AssetCatalogItem>);
    }
}
