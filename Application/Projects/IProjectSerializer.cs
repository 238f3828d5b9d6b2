/*
 * Contract for reading a project document from a stream and writing one to a stream the caller
 * supplies.
 */
namespace MeldeTro.Application.Projects;

public interface IProjectSerializer
{
    Task<ProjectDocument> DeserializeAsync(Stream stream, CancellationToken cancellationToken = default);
    Task SerializeAsync(ProjectDocument project, Stream stream, CancellationToken cancellationToken = default);
}
