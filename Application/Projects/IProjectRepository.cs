/*
 * Contract for loading and saving a project document at a project root path; both calls can be
 * cancelled.
 */
namespace MeldeTro.Application.Projects;

public interface IProjectRepository
{
    Task<ProjectDocument> LoadAsync(string projectRootPath, CancellationToken cancellationToken = default);
    Task SaveAsync(ProjectDocument project, string projectRootPath, CancellationToken cancellationToken = default);
}
