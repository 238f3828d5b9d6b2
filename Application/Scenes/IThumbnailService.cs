/*
 * Contract that generates a thumbnail for one panel, found by project, page and panel ids, and
 * returns its descriptor.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Scenes;

public interface IThumbnailService
{
    Task<ThumbnailDescriptor> GeneratePanelThumbnailAsync(ProjectId projectId, PageId pageId, PanelId panelId, CancellationToken cancellationToken = default);
}
