/*
 * Contract for a list of recent projects: read its entries, track a new entry, and remove an entry
 * by its project id.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Projects;

public interface IRecentProjectsService
{
    Task<IReadOnlyList<RecentProjectEntry>> GetRecentAsync(CancellationToken cancellationToken = default);
    Task TrackAsync(RecentProjectEntry entry, CancellationToken cancellationToken = default);
    Task RemoveAsync(ProjectId projectId, CancellationToken cancellationToken = default);
}
