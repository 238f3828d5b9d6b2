/*
 * Holds a root folder shared across projects and sends every operation through the same discovery,
 * import, metadata and glTF optimization helpers that project assets use. Each lookup rescans the
 * catalog from disk, subfolders included, so no in-memory state has to be kept in sync after
 * imports or deletions. IDs come from relative paths, so they match from one call to the next.
 */
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Infrastructure.Editor;

namespace MeldeTro.Infrastructure.Assets;

/// <summary>
/// The asset library shared by all projects: the same Assets/&lt;Category&gt;/ layout, *.asset.json sidecars and glTF
/// optimisation as a project's assets, under a folder of its own: by default "GlobalLibrary" in the app data folder
/// (%LOCALAPPDATA%\MeldeTro, or MELDETRO_APP_DATA_DIRECTORY as for the recent projects).
/// </summary>
internal sealed class GlobalModelLibrary
{
    /// <summary>
    /// Resolves the root to a full path and creates it at once, so the folder exists before the
    /// first import or scan.
    /// </summary>
    public GlobalModelLibrary(string? rootDirectory = null)
    {
        RootDirectory = Path.GetFullPath(rootDirectory ?? Path.Combine(BootstrapRecentProjectsStore.ResolveAppDataDirectory(), "GlobalLibrary"));
        Directory.CreateDirectory(RootDirectory);
    }

    public string RootDirectory { get; }

    public IReadOnlyList<AssetCatalogItem> GetCatalog() =>
        FilesystemAssetCatalogDiscovery.Discover(RootDirectory, "global.model-library", "https://global-library.meldetro.local", includeCollections: true);

    /// <summary>
    /// Rescans on each call and throws InvalidOperationException for an ID that is not in the
    /// current catalog, for example after the file was deleted.
    /// </summary>
    public AssetCatalogItem GetRequiredAsset(AssetId assetId) =>
        GetCatalog().FirstOrDefault(item => item.AssetId == assetId)
        ?? throw new InvalidOperationException($"Asset '{assetId}' no existe en la libreria global.");

    /// <summary>
    /// Turns the catalog's forward-slash relative path into OS separators before combining it with
    /// the root.
    /// </summary>
    public string ResolveFilePath(string relativePath) =>
        Path.GetFullPath(Path.Combine(RootDirectory, relativePath.Replace('/', Path.DirectorySeparatorChar)));

    public ImportedAssetDocument ImportAsset(string sourceFilePath, string importCategory)
    {
        // After the file is copied under the root, the catalog is rescanned to find the entry
        // whose primary path matches case-insensitively, so the result carries the deterministic
        // ID and the resolved thumbnail. If the discovery filters skip the new file, this throws.
        var importedAsset = BootstrapAssetImportService.Import(RootDirectory, sourceFilePath, importCategory);
        var asset = GetCatalog().FirstOrDefault(item =>
            string.Equals(item.PrimaryFilePath, importedAsset.RelativePath, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Imported asset was not found after refreshing the catalog.");

        return new ImportedAssetDocument(
            asset.AssetId,
            asset.DisplayName,
            asset.Category,
            asset.Format ?? string.Empty,
            asset.PrimaryFilePath ?? importedAsset.RelativePath,
            asset.ThumbnailPath);
    }

    public void UpdateMetadata(AssetId assetId, AssetMetadataUpdateDocument metadata)
    {
        var asset = GetRequiredAsset(assetId);
        var assetFilePath = ResolveFilePath(asset.PrimaryFilePath);
        var existing = BootstrapAssetMetadataStore.TryRead(assetFilePath);
        // Category and type always come from the catalog. Name, library type and source name come
        // from the update when non-blank, and a blank library type or source clears it. The
        // validation flag always comes from the update, and the sprite sheet only when given.
        // Tags, thumbnail and optimization fields are carried over from the existing sidecar.
        BootstrapAssetMetadataStore.Write(assetFilePath, new BootstrapAssetMetadataStore.BootstrapAssetMetadata(
            string.IsNullOrWhiteSpace(metadata.DisplayName) ? asset.DisplayName : metadata.DisplayName.Trim(),
            asset.Category,
            asset.AssetType.ToString(),
            existing?.Tags ?? asset.Tags,
            existing?.ThumbnailPath ?? asset.ThumbnailPath,
            string.IsNullOrWhiteSpace(metadata.LibraryType) ? null : metadata.LibraryType.Trim(),
            string.IsNullOrWhiteSpace(metadata.SourceName) ? null : metadata.SourceName.Trim(),
            metadata.IsValidated,
            existing?.OptimizedFilePath,
            existing?.OptimizationProfile,
            existing?.OriginalFileSizeBytes,
            existing?.OptimizedFileSizeBytes,
            metadata.SpriteSheet is not null
                ? BootstrapAssetMetadataStore.ToSpriteSheetMetadata(metadata.SpriteSheet)
                : existing?.SpriteSheet));
    }

    public void DeleteAsset(AssetId assetId)
    {
        var asset = GetRequiredAsset(assetId);
        var assetFilePath = ResolveFilePath(asset.PrimaryFilePath);
        // Removes the primary file, its sidecar and any optimized copy, and skips paths that do
        // not exist on disk.
        foreach (var path in new[]
                 {
                     assetFilePath,
                     BootstrapAssetMetadataStore.GetMetadataPath(assetFilePath),
                     string.IsNullOrWhiteSpace(asset.OptimizedFilePath) ? null : ResolveFilePath(asset.OptimizedFilePath)
                 })
        {
            if (path is not null && File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    public AssetOptimizationRunDocument StartOptimizeAsset(AssetId assetId)
    {
        var asset = GetRequiredAsset(assetId);
        // The run is started in a service shared with project assets and is passed the scope
        // string "global"; cancel and status below go to the same service.
        return BootstrapGltfOptimizationService.StartOptimizeAsset(
            ResolveFilePath(asset.PrimaryFilePath),
            asset.Category,
            asset.AssetId.ToString(),
            asset.DisplayName,
            "global");
    }

    public AssetOptimizationRunDocument StartOptimizeLibraryAssets() =>
        BootstrapGltfOptimizationService.StartOptimizeLibrary(RootDirectory, "global", "libreria global");

    public AssetOptimizationRunDocument CancelActiveOptimization() => BootstrapGltfOptimizationService.CancelActiveOptimization();

    public AssetOptimizationStatusDocument GetOptimizationStatus() => BootstrapGltfOptimizationService.GetStatus();
}
