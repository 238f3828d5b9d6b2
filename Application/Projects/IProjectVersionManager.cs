/*
 * Contract that lists supported project formats, tells whether a format version can be opened, and
 * upgrades a document from one version to another.
 */
namespace MeldeTro.Application.Projects;

public interface IProjectVersionManager
{
    IReadOnlyCollection<ProjectFormatDescriptor> GetSupportedVersions();
    bool CanOpen(string formatVersion);
    Task<ProjectDocument> UpgradeAsync(ProjectDocument project, string fromVersion, string toVersion, CancellationToken cancellationToken = default);
}
