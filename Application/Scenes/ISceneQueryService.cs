/*
 * Contract that fetches the scene snapshot for one panel, found by project, page and panel ids.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Scenes;

public interface ISceneQueryService
{
    Task<SceneSnapshot> GetSceneAsync(ProjectId projectId, PageId pageId, PanelId panelId, CancellationToken cancellationToken = default);
}
