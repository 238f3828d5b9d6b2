/*
 * Builds an asset catalog by scanning each <root>/Assets/<Category> folder. The folder name picks
 * an import definition, and the folder's files are filtered by extension and sidecar rules. Each
 * file that remains becomes an AssetCatalogItem, with fields from its .asset.json metadata where
 * present and fallbacks from the definition and file name. IDs are an MD5 hash of the normalized
 * relative path, so a rescan gives the same file the same ID.
 */
using System.Security.Cryptography;
using System.Text;
using MeldeTro.Application.Assets;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.McpSceneArchitect.Catalog;

namespace MeldeTro.Infrastructure.Assets;

internal static class FilesystemAssetCatalogDiscovery
{
    /// <summary>
    /// Variant for a project's own folder: fixed package ID and content base, top-level files only.
    /// </summary>
    public static IReadOnlyList<AssetCatalogItem> Discover(string rootDirectory)
    {
        return Discover(rootDirectory, "project.local", "https://project-content.meldetro.local");
    }

    /// <summary>
    /// Returns an empty list for a blank root or a missing Assets folder. Folders and files are
    /// sorted case-insensitively, so the item order is the same from run to run.
    /// </summary>
    public static IReadOnlyList<AssetCatalogItem> Discover(string? rootDirectory, string sourcePackageId, string contentBaseUrl, bool includeCollections = false)
    {
        var assetsDirectory = string.IsNullOrWhiteSpace(rootDirectory) ? null : Path.Combine(rootDirectory, "Assets");
        if (assetsDirectory is null || !Directory.Exists(assetsDirectory))
        {
            return [];
        }

        var items = new List<AssetCatalogItem>();
        foreach (var categoryDirectory in Directory.EnumerateDirectories(assetsDirectory).OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
        {
            BootstrapAssetImportService.ImportDefinition definition;
            try
            {
                // Folders whose names ResolveDefinition rejects with InvalidOperationException are
                // skipped whole, so unrelated folders under Assets do not stop discovery.
                definition = BootstrapAssetImportService.ResolveDefinition(Path.GetFileName(categoryDirectory));
            }
            catch (InvalidOperationException)
            {
                continue;
            }

            // With includeCollections, subfolders are scanned too, and the category folder's
            // definition still applies to everything under it.
            foreach (var filePath in Directory.EnumerateFiles(categoryDirectory, "*", includeCollections ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
            {
                var fileName = Path.GetFileName(filePath);
                // Skips sidecars, thumbnails and files with other extensions. Also skips
                // .optimized copies whose GLB or glTF original sits beside them, and, in
                // subfolders only, images named like source textures that have no sidecar of their
                // own.
                if (fileName.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith(".thumb.png", StringComparison.OrdinalIgnoreCase)
                    || !definition.AllowedExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase)
                    || IsOptimizedCopyOfExistingFile(filePath)
                    || (Path.GetDirectoryName(filePath) != categoryDirectory
                        && IsImage(fileName)
                        && GlobalLibraryScanner.EsNombreDeTexturaDeOrigen(Path.GetFileNameWithoutExtension(fileName))
                        && !File.Exists(filePath + ".asset.json")))
                {
                    continue;
                }

                var metadata = BootstrapAssetMetadataStore.TryRead(filePath);
                var relativePath = ToRelativePath(rootDirectory!, filePath);
                // Thumbnail order: the file named in the sidecar, then <name>.thumb.png, then the
                // image itself; a non-image with neither gets an empty string. Candidates are
                // looked up only in the asset's own folder.
                var thumbnailPath = ResolveSiblingPath(rootDirectory!, filePath, metadata?.ThumbnailPath)
                    ?? ResolveSiblingPath(rootDirectory!, filePath, Path.GetFileNameWithoutExtension(fileName) + ".thumb.png")
                    ?? (IsImage(fileName) ? relativePath : string.Empty);
                // Kept only if the file named in the metadata exists beside the asset; otherwise
                // the path and its URL stay null.
                var optimizedPath = ResolveSiblingPath(rootDirectory!, filePath, metadata?.OptimizedFilePath);

                // Metadata overrides the definition's type and category and the file-name display
                // name only when it parses or is non-blank. Version is fixed at 1.0.0, and format
                // is the extension in upper case, so chair.glb gives GLB.
                items.Add(new AssetCatalogItem(
                    CreateDeterministicAssetId(relativePath),
                    Enum.TryParse<AssetType>(metadata?.AssetType, ignoreCase: true, out var assetType) ? assetType : definition.AssetType,
                    string.IsNullOrWhiteSpace(metadata?.DisplayName) ? Path.GetFileNameWithoutExtension(fileName) : metadata!.DisplayName,
                    string.IsNullOrWhiteSpace(metadata?.Category) ? definition.Category : metadata!.Category,
                    metadata?.Tags ?? [],
                    thumbnailPath,
                    sourcePackageId,
                    "1.0.0",
                    Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant(),
                    relativePath,
                    BuildContentUrl(contentBaseUrl, relativePath),
                    optimizedPath,
                    optimizedPath is null ? null : BuildContentUrl(contentBaseUrl, optimizedPath),
                    metadata?.LibraryType,
                    metadata?.SourceName,
                    metadata?.IsValidated ?? false,
                    BootstrapAssetMetadataStore.ToSpriteSheetDocument(metadata?.SpriteSheet)));
            }
        }

        return items;
    }

    /// <summary>
    /// Normalizes to forward slashes, no leading slash and lower case, then uses the 16-byte MD5
    /// hash as Guid bytes; \Assets\Props\Chair.GLB and assets/props/chair.glb give the same ID.
    /// </summary>
    public static AssetId CreateDeterministicAssetId(string relativePath)
    {
        var normalized = relativePath.Replace('\\', '/').Trim().TrimStart('/').ToLowerInvariant();
        using var md5 = MD5.Create();
        return new AssetId(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(normalized))));
    }

    /// <summary>
    /// True only for &lt;base&gt;.optimized.&lt;ext&gt; when &lt;base&gt;.glb or &lt;base&gt;.gltf
    /// exists in the same folder; tree.optimized.glb is skipped if tree.glb is there.
    /// </summary>
    private static bool IsOptimizedCopyOfExistingFile(string filePath)
    {
        var baseName = Path.GetFileNameWithoutExtension(filePath);
        if (!baseName.EndsWith(".optimized", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var originalBaseName = Path.Combine(Path.GetDirectoryName(filePath)!, baseName[..^".optimized".Length]);
        return File.Exists(originalBaseName + ".glb") || File.Exists(originalBaseName + ".gltf");
    }

    private static string? ResolveSiblingPath(string rootDirectory, string assetFilePath, string? siblingPath)
    {
        if (string.IsNullOrWhiteSpace(siblingPath))
        {
            return null;
        }

        // Only the file-name part of siblingPath is used, so a stored path that includes folders
        // still resolves next to the asset.
        var candidate = Path.Combine(Path.GetDirectoryName(assetFilePath)!, Path.GetFileName(siblingPath));
        return File.Exists(candidate) ? ToRelativePath(rootDirectory, candidate) : null;
    }

    private static bool IsImage(string fileName)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        return extension is ".png" or ".jpg" or ".jpeg" or ".webp" or ".svg" or ".gif";
    }

    private static string ToRelativePath(string rootDirectory, string filePath)
    {
        return Path.GetRelativePath(rootDirectory, filePath).Replace('\\', '/');
    }

    private static string BuildContentUrl(string contentBaseUrl, string relativePath)
    {
        // Trims trailing slashes from the base and escapes each segment separately while keeping
        // the slashes; Props/My Chair.glb is appended as Props/My%20Chair.glb.
        return contentBaseUrl.TrimEnd('/') + "/" + string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString));
    }
}
