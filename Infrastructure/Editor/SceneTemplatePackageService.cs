/*
 * Packs a scene JSON and the files of every asset it references into a zip, and installs such a
 * zip into a project library and a global library. BuildPackage collects the asset-id GUIDs in the
 * scene and resolves each one in the project catalog first, then the global one. It stores each
 * asset's files under assets/<library>/ and writes manifest.json last, with the SHA-256 of each
 * primary file. InstallPackage reads scene.json and the manifest. For each asset it extracts fresh
 * files, reuses an existing file with the same hash, or extracts the asset under a suffixed name
 * with a new id. The scene is then rewritten with those new ids. Both directions walk the JSON
 * through CollectAssetIdValues, whose visitor either only observes or replaces a value.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MeldeTro.Application.Assets;
using MeldeTro.Infrastructure.Assets;

namespace MeldeTro.Infrastructure.Editor;

/// <summary>
/// Empaqueta una escena junto con sus assets como un .zip reutilizable entre proyectos.
/// Resuelve dependencias por asset id, escribe un manifest con hashes SHA-256 y, al instalar,
/// remapea los asset ids a guids nuevos y preserva archivos existentes mediante renombrado seguro.
/// </summary>
public static class SceneTemplatePackageService
{
    /// <summary>
    /// Fixed entry names at the zip root; IsScenePackage accepts a .zip only when both scene.json
    /// and manifest.json are present.
    /// </summary>
    public const string SceneEntryName = "scene.json";
    public const string ManifestEntryName = "manifest.json";
    public const string ThumbnailEntryName = "thumbnail.png";

    /// <summary>
    /// Asset entries are named assets/&lt;library&gt;/&lt;path relative to that library root&gt;,
    /// e.g. assets/project/models/tree.gltf; install rebuilds the same prefix from the manifest's
    /// lowercased SourceLibrary.
    /// </summary>
    private const string AssetsEntryPrefix = "assets/";
    private const int ManifestFormatVersion = 1;
    /// <summary>
    /// Library tags stored in SourceLibrary; install sends "global" (any case) to the global root
    /// and any other value to the project root.
    /// </summary>
    private const string ProjectLibrary = "project";
    private const string GlobalLibrary = "global";

    /// <summary>
    /// Web defaults write camelCase names and read case-insensitively, so the manifest written by
    /// BuildPackage deserializes back in InstallPackage and TryReadTemplateName.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    /// <summary>
    /// Recorre el JSON de escena buscando cualquier propiedad terminada en "assetId" con un guid valido y devuelve
    /// la lista de asset ids unicos referenciados, en orden de aparicion.
    /// </summary>
    public static IReadOnlyList<string> CollectReferencedAssetIds(string sceneJson)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sceneJson);

        // Malformed JSON throws here; a literal null document gives a null root, which the walk
        // ignores, so the result is empty.
        var root = JsonNode.Parse(sceneJson);
        var assetIds = new List<string>();
        // Ids are deduplicated in canonical "D" form, so "{ABC...}" and "abc..." count once; the
        // list keeps first-seen order.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        CollectAssetIdValues(root, value =>
        {
            var normalized = value.ToString("D");
            if (seen.Add(normalized))
            {
                assetIds.Add(normalized);
            }

            // Returning null leaves the property untouched; this pass only reads.
            return null;
        });

        return assetIds;
    }

    /// <summary>
    /// Empaqueta la escena y todos sus assets referenciados en un .zip en <paramref name="outputZipPath"/>.
    /// Las rutas dentro del zip son relativas a la biblioteca de origen (project/global).
    /// </summary>
    public static string BuildPackage(
        string sceneJson,
        string templateName,
        byte[]? thumbnailPng,
        string projectRootDirectory,
        IReadOnlyList<AssetCatalogItem> projectCatalog,
        string globalLibraryRootDirectory,
        IReadOnlyList<AssetCatalogItem> globalCatalog,
        string outputZipPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sceneJson);
        ArgumentException.ThrowIfNullOrWhiteSpace(templateName);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputZipPath);

        // These lowercase "D" strings become the manifest AssetId values that RemapAssetIds later
        // looks up.
        var referencedAssetIds = CollectReferencedAssetIds(sceneJson);
        var packagedAssets = new List<ScenePackageAssetEntry>();
        var missingAssetIds = new List<string>();

        var outputDirectory = Path.GetDirectoryName(Path.GetFullPath(outputZipPath));
        if (!string.IsNullOrWhiteSpace(outputDirectory))
        {
            Directory.CreateDirectory(outputDirectory);
        }

        // ZipFile.Open in Create mode fails on an existing file, so any previous package at this
        // path is removed first.
        if (File.Exists(outputZipPath))
        {
            File.Delete(outputZipPath);
        }

        using var archive = ZipFile.Open(outputZipPath, ZipArchiveMode.Create);

        // The scene is stored exactly as given; ids are only rewritten at install time.
        WriteTextEntry(archive, SceneEntryName, sceneJson);

        // A null or zero-length thumbnail writes no entry, and TryReadThumbnail then returns null
        // for this package.
        if (thumbnailPng is not null && thumbnailPng.Length > 0)
        {
            WriteBinaryEntry(archive, ThumbnailEntryName, thumbnailPng);
        }

        // Several assets can share a file, such as one textures folder; this set writes each zip
        // entry once, while every asset's Files list still names all its files.
        var writtenEntryPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var assetId in referencedAssetIds)
        {
            // Ids that match no catalog item, or whose primary file is absent on disk, go to
            // MissingAssetIds; install reports them as warnings and leaves those scene references
            // unchanged.
            if (!TryResolveCatalogItem(assetId, projectCatalog, globalCatalog, out var item, out var sourceLibrary))
            {
                missingAssetIds.Add(assetId);
                continue;
            }

            var sourceRoot = sourceLibrary == ProjectLibrary ? projectRootDirectory : globalLibraryRootDirectory;
            var primaryFilePath = ResolveExistingFile(sourceRoot, item.PrimaryFilePath);
            if (primaryFilePath is null)
            {
                missingAssetIds.Add(assetId);
                continue;
            }

            var relativeFiles = new List<string>();
            // Order is primary file, sidecar, thumbnail, optimized file, then format companions,
            // with no path repeated.
            foreach (var fileToAdd in EnumerateAssetFiles(sourceRoot, item, primaryFilePath))
            {
                // Backslashes become forward slashes, so entry names and manifest paths are the
                // same on every OS.
                var relativePath = NormalizeRelativePath(Path.GetRelativePath(sourceRoot, fileToAdd));
                var entryName = AssetsEntryPrefix + sourceLibrary + "/" + relativePath;
                if (writtenEntryPaths.Add(entryName))
                {
                    archive.CreateEntryFromFile(fileToAdd, entryName, CompressionLevel.Optimal);
                }

                // Added even when an earlier asset already wrote this entry, so each asset's Files
                // list is complete.
                relativeFiles.Add(relativePath);
            }

            // Hash and size cover only the primary file; install compares just this hash to decide
            // reuse.
            var primaryInfo = new FileInfo(primaryFilePath);
            packagedAssets.Add(new ScenePackageAssetEntry(
                AssetId: assetId,
                RelativePath: NormalizeRelativePath(item.PrimaryFilePath),
                Category: item.Category,
                SourceLibrary: sourceLibrary,
                Sha256: ComputeSha256(primaryFilePath),
                SizeBytes: primaryInfo.Length,
                Files: relativeFiles));
        }

        // Built after the loop so it can carry both the packaged list and the missing ids.
        var manifest = new ScenePackageManifest(
            FormatVersion: ManifestFormatVersion,
            TemplateName: templateName.Trim(),
            CreatedAtUtc: DateTimeOffset.UtcNow,
            Assets: packagedAssets,
            MissingAssetIds: missingAssetIds);

        // Written last, once every asset entry is in the archive.
        WriteTextEntry(archive, ManifestEntryName, JsonSerializer.Serialize(manifest, JsonOptions));

        return outputZipPath;
    }

    /// <summary>
    /// Instala el .zip en las bibliotecas destino: copia los assets, reutiliza los que ya existen con el mismo
    /// hash o los renombra con un asset id nuevo si difieren, remapea los assetId del scene.json
    /// y devuelve el JSON resultante.
    /// </summary>
    public static ScenePackageInstallResult InstallPackage(
        string packagePath,
        string projectRootDirectory,
        string globalLibraryRootDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(packagePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(projectRootDirectory);
        ArgumentException.ThrowIfNullOrWhiteSpace(globalLibraryRootDirectory);

        // Both scene.json and manifest.json are required; ReadRequiredTextEntry throws if either
        // is absent.
        using var archive = ZipFile.OpenRead(packagePath);
        var sceneEntry = ReadRequiredTextEntry(archive, SceneEntryName);

        // A manifest that deserializes to null, such as the literal null, aborts the install.
        var manifest = JsonSerializer.Deserialize<ScenePackageManifest>(
            ReadRequiredTextEntry(archive, ManifestEntryName),
            JsonOptions) ?? throw new InvalidOperationException("El manifest del paquete de escena es invalido.");

        var warnings = new List<string>();
        // Holds only renamed assets, keyed by the manifest's original id; fresh and reused assets
        // keep their ids in the scene.
        var assetIdRemap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var installedCount = 0;
        var reusedCount = 0;
        var renamedCount = 0;

        foreach (var asset in manifest.Assets)
        {
            var destinationRoot = string.Equals(asset.SourceLibrary, GlobalLibrary, StringComparison.OrdinalIgnoreCase)
                ? globalLibraryRootDirectory
                : projectRootDirectory;
            var archivePrefix = AssetsEntryPrefix + asset.SourceLibrary.ToLowerInvariant() + "/";

            // An asset whose primary entry is absent is skipped with a warning, and its scene
            // references stay as they were.
            var primaryEntry = archive.GetEntry(archivePrefix + asset.RelativePath);
            if (primaryEntry is null)
            {
                warnings.Add($"El paquete no contiene el archivo '{asset.RelativePath}'.");
                continue;
            }

            // Throws on a path outside the destination root, which aborts the whole install; files
            // extracted for earlier assets remain on disk.
            var destinationPath = ResolveSafeDestinationPath(destinationRoot, asset.RelativePath);
            var renamedUris = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Fresh install: every listed file, primary included, goes to its original relative
            // path, so the scene keeps the original id.
            if (!File.Exists(destinationPath))
            {
                foreach (var fileRelative in asset.Files)
                {
                    ExtractCompanion(archive, archivePrefix + fileRelative, ResolveSafeDestinationPath(destinationRoot, fileRelative), destinationPath, renamedUris);
                }

                // Applies any glTF resource renames that ExtractCompanion made while extracting
                // companions.
                RewriteRenamedUris(destinationPath, renamedUris);
                installedCount++;
                continue;
            }

            // Only the primary file is compared; on a match nothing is extracted, including
            // companions, and the existing copy is counted as reused.
            var existingHash = ComputeSha256(destinationPath);
            if (string.Equals(existingHash, asset.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                reusedCount++;
                continue;
            }

            // The primary file differs, so a free name next to it is chosen, e.g. tree.gltf
            // becomes tree-2.gltf.
            var renamedDestination = EnsureUniqueDestinationPath(
                Path.GetDirectoryName(destinationPath)!,
                Path.GetFileName(destinationPath));
            ExtractIfMissing(archive, primaryEntry.FullName, renamedDestination);

            // The sidecar follows the renamed primary, e.g. tree.gltf.asset.json is written as
            // tree-2.gltf.asset.json; other files keep their original paths and are skipped if
            // already present, unless ExtractCompanion renames a differing one for a glTF model.
            var assetSidecarRelative = asset.RelativePath + ".asset.json";
            foreach (var auxiliaryRelative in asset.Files)
            {
                if (string.Equals(auxiliaryRelative, asset.RelativePath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var auxiliaryDestination = string.Equals(auxiliaryRelative, assetSidecarRelative, StringComparison.OrdinalIgnoreCase)
                    ? renamedDestination + ".asset.json"
                    : ResolveSafeDestinationPath(destinationRoot, auxiliaryRelative);
                ExtractCompanion(archive, archivePrefix + auxiliaryRelative, auxiliaryDestination, renamedDestination, renamedUris);
            }

            RewriteRenamedUris(renamedDestination, renamedUris);

            // The new id is derived from the renamed file's path relative to its library root,
            // e.g. models/tree-2.gltf, and replaces the old id in the scene.
            var newRelativePath = Path.GetRelativePath(destinationRoot, renamedDestination);
            var newAssetId = FilesystemAssetCatalogDiscovery.CreateDeterministicAssetId(newRelativePath).ToString();
            assetIdRemap[asset.AssetId] = newAssetId;
            renamedCount++;
        }

        foreach (var missingId in manifest.MissingAssetIds)
        {
            warnings.Add($"El template referencia el asset '{missingId}' que no estaba disponible al exportar.");
        }

        // When nothing was renamed, the scene text is returned unchanged, with no reparse or
        // reformatting.
        var remappedSceneJson = assetIdRemap.Count > 0
            ? RemapAssetIds(sceneEntry, assetIdRemap)
            : sceneEntry;

        // InstalledAssetCount, ReusedAssetCount and RenamedAssetCount plus the assets skipped for
        // a missing primary entry add up to the manifest's asset count.
        return new ScenePackageInstallResult(
            SceneJson: remappedSceneJson,
            TemplateName: manifest.TemplateName,
            InstalledAssetCount: installedCount,
            ReusedAssetCount: reusedCount,
            RenamedAssetCount: renamedCount,
            Warnings: warnings);
    }

    public static bool IsScenePackage(string filePath)
    {
        // Only an existing .zip file is opened; any failure while opening or reading it gives
        // false instead of an exception.
        if (string.IsNullOrWhiteSpace(filePath)
            || !File.Exists(filePath)
            || !string.Equals(Path.GetExtension(filePath), ".zip", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            using var archive = ZipFile.OpenRead(filePath);
            return archive.GetEntry(SceneEntryName) is not null
                && archive.GetEntry(ManifestEntryName) is not null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null for a missing entry and for any error, including a bad or absent path.
    /// </summary>
    public static byte[]? TryReadThumbnail(string packagePath)
    {
        try
        {
            using var archive = ZipFile.OpenRead(packagePath);
            var thumbnailEntry = archive.GetEntry(ThumbnailEntryName);
            if (thumbnailEntry is null)
            {
                return null;
            }

            using var stream = thumbnailEntry.Open();
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Unlike the Try readers, this throws when the archive or scene.json cannot be read.
    /// </summary>
    public static string ReadSceneJson(string packagePath)
    {
        using var archive = ZipFile.OpenRead(packagePath);
        return ReadRequiredTextEntry(archive, SceneEntryName);
    }

    /// <summary>
    /// Gives null when the manifest is missing or unreadable, or the template name is blank;
    /// otherwise the name is trimmed.
    /// </summary>
    public static string? TryReadTemplateName(string packagePath)
    {
        try
        {
            using var archive = ZipFile.OpenRead(packagePath);
            var manifest = JsonSerializer.Deserialize<ScenePackageManifest>(
                ReadRequiredTextEntry(archive, ManifestEntryName),
                JsonOptions);
            return string.IsNullOrWhiteSpace(manifest?.TemplateName) ? null : manifest.TemplateName.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Replaces every matching GUID that is a key in the map with its new id string; other ids
    /// stay, and the result is reserialized indented.
    /// </summary>
    private static string RemapAssetIds(string sceneJson, IReadOnlyDictionary<string, string> assetIdRemap)
    {
        var root = JsonNode.Parse(sceneJson);
        CollectAssetIdValues(root, guid =>
        {
            var normalized = guid.ToString("D");
            return assetIdRemap.TryGetValue(normalized, out var replaced) ? replaced : null;
        });
        // A null root, from a literal null scene, returns the input as it is.
        return root?.ToJsonString(JsonOptions) ?? sceneJson;
    }

    /// <summary>
    /// Walks the tree depth first. A property matches when its name ends in "assetId" in any case
    /// (e.g. "meshAssetId") and its value is a string that parses as a GUID. A matched value is
    /// passed to the visitor and never descended into. A non-null return replaces the value. Other
    /// objects and arrays are recursed into, and scalars are ignored.
    /// </summary>
    private static void CollectAssetIdValues(JsonNode? node, Func<Guid, string?> visitor)
    {
        switch (node)
        {
            case JsonObject obj:
                // Keys are snapshotted because the visitor's replacement assigns into obj during
                // the loop, and a JsonObject cannot be changed while it is being enumerated.
                foreach (var propertyName in obj.Select(kvp => kvp.Key).ToList())
                {
                    if (propertyName.EndsWith("assetId", StringComparison.OrdinalIgnoreCase)
                        && obj[propertyName] is JsonValue assetValue
                        && assetValue.TryGetValue<string>(out var rawValue)
                        && Guid.TryParse(rawValue, out var parsedGuid))
                    {
                        var replacement = visitor(parsedGuid);
                        if (replacement is not null)
                        {
                            obj[propertyName] = replacement;
                        }

                        continue;
                    }

                    CollectAssetIdValues(obj[propertyName], visitor);
                }
                break;
            case JsonArray array:
                foreach (var child in array)
                {
                    CollectAssetIdValues(child, visitor);
                }
                break;
        }
    }

    /// <summary>
    /// Looks in the project catalog first, so an id present in both catalogs is packaged from the
    /// project library; a non-GUID id returns false.
    /// </summary>
    private static bool TryResolveCatalogItem(
        string assetId,
        IReadOnlyList<AssetCatalogItem> projectCatalog,
        IReadOnlyList<AssetCatalogItem> globalCatalog,
        out AssetCatalogItem item,
        out string sourceLibrary)
    {
        item = null!;
        sourceLibrary = null!;

        if (!Guid.TryParse(assetId, out var parsedGuid))
        {
            return false;
        }

        var projectMatch = projectCatalog.FirstOrDefault(entry => entry.AssetId.Value == parsedGuid);
        if (projectMatch is not null)
        {
            item = projectMatch;
            sourceLibrary = ProjectLibrary;
            return true;
        }

        var globalMatch = globalCatalog.FirstOrDefault(entry => entry.AssetId.Value == parsedGuid);
        if (globalMatch is not null)
        {
            item = globalMatch;
            sourceLibrary = GlobalLibrary;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Iterates lazily, so file-existence checks happen while BuildPackage consumes it; the
    /// case-insensitive set keeps a path from appearing twice when catalog paths overlap.
    /// </summary>
    private static IEnumerable<string> EnumerateAssetFiles(string sourceRoot, AssetCatalogItem item, string primaryPath)
    {
        var yielded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (yielded.Add(primaryPath))
        {
            yield return primaryPath;
        }

        // The sidecar sits next to the primary file with ".asset.json" appended, e.g.
        // rock.fbx.asset.json.
        var assetSidecarPath = primaryPath + ".asset.json";
        if (File.Exists(assetSidecarPath) && yielded.Add(assetSidecarPath))
        {
            yield return assetSidecarPath;
        }

        var thumbnailPath = ResolveExistingFile(sourceRoot, item.ThumbnailPath);
        if (thumbnailPath is not null && yielded.Add(thumbnailPath))
        {
            yield return thumbnailPath;
        }

        var optimizedPath = ResolveExistingFile(sourceRoot, item.OptimizedFilePath);
        if (optimizedPath is not null && yielded.Add(optimizedPath))
        {
            yield return optimizedPath;
        }

        foreach (var companion in EnumerateCompanionFiles(primaryPath))
        {
            if (yielded.Add(companion))
            {
                yield return companion;
            }
        }
    }

    /// <summary>
    /// For .gltf files, returns the resource URIs listed by BootstrapAssetImportService, when those
    /// files exist. For .fbx and .dae files, returns every file under a sibling textures folder,
    /// recursively. Any other extension yields nothing.
    /// </summary>
    private static IEnumerable<string> EnumerateCompanionFiles(string primaryPath)
    {
        var extension = Path.GetExtension(primaryPath);
        var directory = Path.GetDirectoryName(primaryPath);
        if (string.IsNullOrWhiteSpace(directory))
        {
            yield break;
        }

        if (string.Equals(extension, ".gltf", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var resourcePath in BootstrapAssetImportService.EnumerateGltfResourcePathsForTesting(primaryPath))
            {
                // URIs use forward slashes; they are converted before resolving against the
                // model's directory.
                var decoded = resourcePath.Replace('/', Path.DirectorySeparatorChar);
                var absolute = Path.GetFullPath(Path.Combine(directory, decoded));
                if (File.Exists(absolute))
                {
                    yield return absolute;
                }
            }

            yield break;
        }

        if (string.Equals(extension, ".fbx", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".dae", StringComparison.OrdinalIgnoreCase))
        {
            var textures = Path.Combine(directory, "textures");
            if (Directory.Exists(textures))
            {
                foreach (var file in Directory.EnumerateFiles(textures, "*", SearchOption.AllDirectories))
                {
                    yield return file;
                }
            }
        }
    }

    /// <summary>
    /// Returns the full path only when the relative path is non-blank and the file exists;
    /// otherwise null.
    /// </summary>
    private static string? ResolveExistingFile(string rootDirectory, string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            return null;
        }

        var absolute = Path.GetFullPath(Path.Combine(rootDirectory, relativePath.Replace('/', Path.DirectorySeparatorChar)));
        return File.Exists(absolute) ? absolute : null;
    }

    /// <summary>
    /// Resuelve la ruta absoluta de destino de un archivo del paquete sin permitir path traversal
    /// (".." fuera de la raiz de destino). Lanza <see cref="InvalidOperationException"/> si la ruta
    /// resultante escapa de la raiz.
    /// </summary>
    private static string ResolveSafeDestinationPath(string destinationRoot, string relativePath)
    {
        var resolvedRoot = Path.GetFullPath(destinationRoot);
        var resolvedDestination = Path.GetFullPath(
            Path.Combine(resolvedRoot, relativePath.Replace('/', Path.DirectorySeparatorChar)));
        // The trailing separator keeps a sibling such as C:\lib2 from passing as inside C:\lib:
        // "../lib2/a.png" resolves to C:\lib2\a.png, which does not start with "C:\lib\" and
        // throws.
        var rootWithSeparator = Path.EndsInDirectorySeparator(resolvedRoot)
            ? resolvedRoot
            : resolvedRoot + Path.DirectorySeparatorChar;

        if (!resolvedDestination.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("El paquete contiene una ruta invalida: '" + relativePath + "'.");
        }

        return resolvedDestination;
    }

    /// <summary>
    /// Never overwrites: an existing destination or an absent entry is silently skipped, and parent
    /// directories are created as needed.
    /// </summary>
    private static void ExtractIfMissing(ZipArchive archive, string entryPath, string destinationPath)
    {
        if (File.Exists(destinationPath))
        {
            return;
        }

        var entry = archive.GetEntry(entryPath);
        if (entry is null)
        {
            return;
        }

        var destDir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrWhiteSpace(destDir))
        {
            Directory.CreateDirectory(destDir);
        }

        entry.ExtractToFile(destinationPath, overwrite: false);
    }

    /// <summary>
    /// Extrae un archivo del asset; si en destino hay otro distinto con el mismo nombre y el asset es un glTF,
    /// lo extrae con un nombre nuevo y anota la uri a cambiar en el modelo.
    /// </summary>
    private static void ExtractCompanion(ZipArchive archive, string entryPath, string destinationPath, string primaryDestinationPath, IDictionary<string, string> renamedUris)
    {
        // A rename happens only when the entry exists, the primary is .gltf or .glb, the
        // destination exists and the hashes differ. The recorded URIs are relative to the model's
        // directory, e.g. textures/bark.png to textures/bark-2.png. An identical existing file, or
        // a clash for any other model type, leaves the existing file in place.
        var entry = archive.GetEntry(entryPath);
        if (entry is not null && IsGltfModel(primaryDestinationPath) && File.Exists(destinationPath)
            && !string.Equals(ComputeSha256(destinationPath), ComputeSha256(entry), StringComparison.OrdinalIgnoreCase))
        {
            var primaryDirectory = Path.GetDirectoryName(primaryDestinationPath)!;
            var originalUri = NormalizeRelativePath(Path.GetRelativePath(primaryDirectory, destinationPath));
            destinationPath = EnsureUniqueDestinationPath(Path.GetDirectoryName(destinationPath)!, Path.GetFileName(destinationPath));
            renamedUris[originalUri] = NormalizeRelativePath(Path.GetRelativePath(primaryDirectory, destinationPath));
        }

        ExtractIfMissing(archive, entryPath, destinationPath);
    }

    private static void RewriteRenamedUris(string modelPath, IReadOnlyDictionary<string, string> renamedUris)
    {
        // Does nothing when no URI was renamed or the model file is missing.
        if (renamedUris.Count > 0 && File.Exists(modelPath))
        {
            BootstrapAssetImportService.RewriteGltfResourceUris(modelPath, renamedUris);
        }
    }

    private static bool IsGltfModel(string path)
    {
        var extension = Path.GetExtension(path);
        return string.Equals(extension, ".gltf", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".glb", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Tries stem-2, stem-3 and so on up to stem-9999 in the same directory, keeping the last
    /// extension (a.tar.gz gives a.tar-2.gz), and checks only for existing files.
    /// </summary>
    private static string EnsureUniqueDestinationPath(string directory, string fileName)
    {
        var stem = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);

        for (var suffix = 2; suffix < 10_000; suffix++)
        {
            var candidate = Path.Combine(directory, $"{stem}-{suffix}{extension}");
            if (!File.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new InvalidOperationException("No se pudo determinar un nombre de destino para '" + fileName + "'.");
    }

    private static string ReadRequiredTextEntry(ZipArchive archive, string entryName)
    {
        var entry = archive.GetEntry(entryName)
            ?? throw new InvalidOperationException($"El paquete de escena no contiene '{entryName}'.");

        using var stream = entry.Open();
        // StreamReader strips the UTF-8 byte-order mark that WriteTextEntry writes.
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static void WriteTextEntry(ZipArchive archive, string entryName, string content)
    {
        var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
        using var stream = entry.Open();
        // Encoding.UTF8 emits a byte-order mark at the start of the entry.
        using var writer = new StreamWriter(stream, Encoding.UTF8);
        writer.Write(content);
    }

    private static void WriteBinaryEntry(ZipArchive archive, string entryName, byte[] content)
    {
        var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
        using var stream = entry.Open();
        stream.Write(content);
    }

    /// <summary>
    /// Lowercase hex of 64 characters, the form stored in the manifest; comparisons elsewhere also
    /// ignore case.
    /// </summary>
    private static string ComputeSha256(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var hash = SHA256.HashData(stream);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Hashes the decompressed entry content, so the result is comparable with the hash of a file
    /// on disk.
    /// </summary>
    private static string ComputeSha256(ZipArchiveEntry entry)
    {
        using var stream = entry.Open();
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Only swaps backslashes for forward slashes; it does not collapse ".." segments or trim
    /// anything.
    /// </summary>
    private static string NormalizeRelativePath(string relativePath)
    {
        return relativePath.Replace('\\', '/');
    }

    /// <summary>
    /// Serialized as manifest.json in camelCase; MissingAssetIds holds the ids that could not be
    /// packaged.
    /// </summary>
    public sealed record ScenePackageManifest(
        int FormatVersion,
        string TemplateName,
        DateTimeOffset CreatedAtUtc,
        IReadOnlyList<ScenePackageAssetEntry> Assets,
        IReadOnlyList<string> MissingAssetIds);

    /// <summary>
    /// Files are paths relative to the source library root and include the primary file itself;
    /// Sha256 and SizeBytes describe the primary file only.
    /// </summary>
    public sealed record ScenePackageAssetEntry(
        string AssetId,
        string RelativePath,
        string? Category,
        string SourceLibrary,
        string Sha256,
        long SizeBytes,
        IReadOnlyList<string> Files);

    /// <summary>
    /// Warnings cover assets with no primary entry and ids that were missing at export.
    /// </summary>
    public sealed record ScenePackageInstallResult(
        string SceneJson,
        string TemplateName,
        int InstalledAssetCount,
        int ReusedAssetCount,
        int RenamedAssetCount,
        IReadOnlyList<string> Warnings);
}
