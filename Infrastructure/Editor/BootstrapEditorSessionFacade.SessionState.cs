using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Projects;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// State of the single open project. RootDirectory and AssetCatalog are settable because
    /// save-as and catalog refresh replace them. Global expressions are copied into a list owned
    /// here, and null becomes an empty list.
    /// </summary>
    private sealed class SessionState(
        string rootDirectory,
        ComicProject project,
        IReadOnlyList<AssetCatalogItem> assetCatalog,
        IReadOnlyList<BootstrapComicProjectStore.GlobalCustomExpressionDto>? globalCustomExpressions,
        string? avatarConfigJson)
    {
        public string RootDirectory { get; set; } = rootDirectory;

        public ComicProject Project { get; } = project;

        public IReadOnlyList<AssetCatalogItem> AssetCatalog { get; set; } = assetCatalog;

        public List<BootstrapComicProjectStore.GlobalCustomExpressionDto> GlobalCustomExpressions { get; } = globalCustomExpressions?.ToList() ?? [];

        /// <summary>
        /// A missing avatar config is held as an empty string.
        /// </summary>
        public string AvatarConfigJson { get; set; } = avatarConfigJson ?? string.Empty;
    }
}
