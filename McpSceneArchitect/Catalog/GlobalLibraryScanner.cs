/*
 * Builds the asset catalog by walking a library folder on disk. Scan picks the root to walk (the
 * Assets subfolder if present), visits the known category folders in a fixed order, and
 * ScanCategory filters each file by extension, sidecar, texture name, optimized copy and JSON
 * location before BuildEntry turns it into an AssetCatalogEntry. BuildEntry reads an optional
 * .asset.json sidecar for a display name and tags, and derives the ID from the library-relative
 * path. Only the normalized root is kept, so each Scan rereads the disk.
 */
using System.Security.Cryptography;
using System.Text;

namespace MeldeTro.McpSceneArchitect.Catalog;

/// <summary>
/// Scans the configured asset library directory for assets.
/// Handles both standalone files and sidecar-only format assets.
/// </summary>
public sealed class GlobalLibraryScanner
{
    private readonly string _libraryRoot;

    /// <summary>Asset file extensions to scan (excludes .asset.json sidecar which is metadata-only).</summary>
    private static readonly HashSet<string> AssetExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".glb", ".gltf", ".vrm", ".fbx", ".dae",
        ".png", ".jpg", ".jpeg", ".webp", ".svg", ".gif",
        ".json", ".vrma", ".mp3", ".wav", ".ogg"
    };

    /// <summary>Known top-level category directory names.</summary>
    private static readonly string[] KnownCategories = new[]
    {
        "Characters", "Props", "Backgrounds", "Poses", "Animations", "Sprites2D", "Scenes"
    };

    /// <summary>
    /// Sufijos conocidos de nombre de textura PBR (Quaternius, glTF Sample Models).
    /// </summary>
    private static readonly string[] SufijosDeTextura = new[]
    {
        "_basecolor", "_albedo", "_normal", "_orm", "_mask",
        "_emissive", "_emissivecolor", "_metallicroughness",
        "_roughness", "_metallic", "_opacity", "_height",
        "_ambientocclusion"
    };

    /// <summary>
    /// Flags names that look like a separate texture map: a "T_" prefix or one of the listed
    /// suffixes, case-insensitive. "Brick_Normal" and "T_Wall" match, but "Normal" does not, since
    /// every suffix starts with an underscore.
    /// </summary>
    internal static bool EsNombreDeTexturaDeOrigen(string nombreSinExtension)
    {
        if (nombreSinExtension.StartsWith("T_", StringComparison.OrdinalIgnoreCase))
            return true;
        return SufijosDeTextura.Any(s =>
            nombreSinExtension.EndsWith(s, StringComparison.OrdinalIgnoreCase));
    }

    public string LibraryRoot => _libraryRoot;

    /// <summary>
    /// Initializes the scanner with the configured asset library root.
    /// </summary>
    /// <param name="libraryRoot">Root of the asset library (e.g. GlobalLibrary or BundledRealWorldAtlas).</param>
    public GlobalLibraryScanner(string libraryRoot)
    {
        _libraryRoot = NormalizeLibraryRoot(libraryRoot);
    }

    /// <summary>
    /// A path that is itself a folder named Assets, with no nested Assets folder, is replaced by
    /// its parent: "/lib/Assets" becomes "/lib", and Scan then finds "/lib/Assets" again as its
    /// scan root.
    /// </summary>
    private static string NormalizeLibraryRoot(string root)
    {
        var full = Path.GetFullPath(root);
        if (Path.GetFileName(full).Equals("Assets", StringComparison.OrdinalIgnoreCase) &&
            !Directory.Exists(Path.Combine(full, "Assets")))
            return Path.GetDirectoryName(full) ?? full;
        return full;
    }

    /// <summary>
    /// Scans the library and returns all cataloged asset entries.
    /// </summary>
    public IReadOnlyList<AssetCatalogEntry> Scan()
    {
        // A missing root yields an empty list rather than an exception; the cache then holds zero
        // entries, so its EnsureLoaded scans again on the next lookup.
        if (!Directory.Exists(_libraryRoot))
            return Array.Empty<AssetCatalogEntry>();

        var assetsRoot = Path.Combine(_libraryRoot, "Assets");
        var scanRoot = Directory.Exists(assetsRoot) ? assetsRoot : _libraryRoot;

        var entries = new List<AssetCatalogEntry>();

        // Only listed categories are scanned, in this order, which also decides which entry wins a
        // display-name collision in the cache and which entries an empty search query returns.
        foreach (var categoryName in KnownCategories)
        {
            var categoryPath = Path.Combine(scanRoot, categoryName);
            if (!Directory.Exists(categoryPath))
                continue;

            ScanCategory(categoryPath, categoryName, entries);
        }

        return entries;
    }

    private void ScanCategory(string categoryPath, string category, List<AssetCatalogEntry> entries)
    {
        foreach (var filePath in Directory.EnumerateFiles(categoryPath, "*", SearchOption.AllDirectories))
        {
            var ext = Path.GetExtension(filePath);
            // A sidecar such as "Chair.glb.asset.json" has the extension .json and passes this
            // test, which is why it is excluded by name next.
            if (!AssetExtensions.Contains(ext))
                continue;

            // Skip sidecar files themselves
            if (filePath.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase) ||
                filePath.EndsWith(".thumb.png", StringComparison.OrdinalIgnoreCase))
                continue;

            // Filtrar separate-texture .png/.jpg de origen (assets gltf-sample-models,
            // donde la PBR suele ser textura SEPARADA con sufijo _basecolor/_normal/etc).
            // Mantener las que tienen sidecar .asset.json (teatro de títeres).
            if (ext.ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" or ".webp" &&
                EsNombreDeTexturaDeOrigen(Path.GetFileNameWithoutExtension(filePath)) &&
                !File.Exists(filePath + ".asset.json"))
                continue;

            // Drops an optimized copy whose plain source sits beside it, so one model gives one
            // entry.
            if (IsOptimizedDerivative(filePath))
                continue;

            // Skip JSON files that aren't poses or scenes (e.g. puppet.json, manifests)
            if (ext.Equals(".json", StringComparison.OrdinalIgnoreCase))
            {
                // The folder test runs on the whole path: ".../Poses/Idle.json" stays while
                // ".../Characters/Bob/puppet.json" is dropped.
                var rel = filePath.Replace('\\', '/');
                if (!rel.Contains("/poses/", StringComparison.OrdinalIgnoreCase)
                    && !rel.Contains("/scenes/", StringComparison.OrdinalIgnoreCase))
                    continue;
            }

            var entry = BuildEntry(filePath, category);
            if (entry is not null)
                entries.Add(entry);
        }
    }

    /// <summary>True si el path es un derivado optimizado (p.ej. Model.optimized.glb).</summary>
    private static bool IsOptimizedDerivativeStem(string filePath, out string originalStem)
    {
        // Removes only the optimized suffix: "Tree.glb.optimized.glb" gives the stem "Tree.glb",
        // which BuildEntry extends to "Tree.glb.asset.json" to reuse the source's sidecar.
        if (filePath.EndsWith(".optimized.glb", StringComparison.OrdinalIgnoreCase))
        {
            var suffixLen = ".optimized.glb".Length;
            originalStem = filePath[..^suffixLen];
            return true;
        }
        if (filePath.EndsWith(".optimized.gltf", StringComparison.OrdinalIgnoreCase))
        {
            var suffixLen = ".optimized.gltf".Length;
            originalStem = filePath[..^suffixLen];
            return true;
        }
        originalStem = string.Empty;
        return false;
    }

    private static bool IsOptimizedDerivative(string filePath)
    {
        // The source is the stem plus .gltf or .glb: "Tree.optimized.glb" is skipped when
        // "Tree.glb" exists, while "Tree.glb.optimized.glb" checks "Tree.glb.glb", so such a copy
        // usually stays and inherits the sidecar in BuildEntry.
        if (filePath.EndsWith(".optimized.glb", StringComparison.OrdinalIgnoreCase))
        {
            var suffixLen = ".optimized.glb".Length;
            var baseGltf = filePath[..^suffixLen] + ".gltf";
            var baseGlb = filePath[..^suffixLen] + ".glb";
            return File.Exists(baseGltf) || File.Exists(baseGlb);
        }
        if (filePath.EndsWith(".optimized.gltf", StringComparison.OrdinalIgnoreCase))
        {
            var suffixLen = ".optimized.gltf".Length;
            var baseGltf = filePath[..^suffixLen] + ".gltf";
            var baseGlb = filePath[..^suffixLen] + ".glb";
            return File.Exists(baseGltf) || File.Exists(baseGlb);
        }
        return false;
    }

    private AssetCatalogEntry? BuildEntry(string filePath, string category)
    {
        // Defaults the sidecar may override: "Chair.GLB" gives the name "Chair" and the format
        // "glb".
        var displayName = Path.GetFileNameWithoutExtension(filePath);
        var format = Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant();

        // Relative to the library root, so it begins with the Assets folder when one exists; it is
        // both PrimaryFilePath and the ID's hash input.
        var relativePath = Path.GetRelativePath(_libraryRoot, filePath);
        var assetsRoot = Path.Combine(_libraryRoot, "Assets");
        var categoryPath = Path.Combine(Directory.Exists(assetsRoot) ? assetsRoot : _libraryRoot, category);
        // The file's folder relative to its category: "Props/Town/Market/Stall.glb" gives
        // "Town/Market", while a file directly in "Props" gives "." and so a null collection.
        var filePathRelative = Path.GetRelativePath(categoryPath, Path.GetDirectoryName(filePath) ?? categoryPath);
        var collection = filePathRelative == "." ? null : filePathRelative.Replace('\\', '/');

        // Check for sidecar .asset.json next to the full filename
        var sidecarPath = filePath + ".asset.json";
        // Optimized variants (glb.optimized.glb, gltf.optimized.gltf): inherit the sidecar from
        // their original source (.glb.asset.json / .gltf.asset.json)
        if (!File.Exists(sidecarPath) && IsOptimizedDerivativeStem(filePath, out var originalStem))
        {
            var glbSidecar = originalStem + ".glb.asset.json";
            if (File.Exists(glbSidecar))
                sidecarPath = glbSidecar;
            else
            {
                var gltfSidecar = originalStem + ".gltf.asset.json";
                if (File.Exists(gltfSidecar))
                    sidecarPath = gltfSidecar;
            }
        }
        var tags = new List<string>();

        if (File.Exists(sidecarPath))
        {
            try
            {
                // Unparsable JSON, or a tag that is not a string, throws into the catch below; the
                // name and tags read before the failure are kept.
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllBytes(sidecarPath));
                var root = doc.RootElement;

                // Only a non-blank string replaces the filename-based name.
                if (root.TryGetProperty("displayName", out var dn) && dn.ValueKind == System.Text.Json.JsonValueKind.String)
                {
                    var sidecarName = dn.GetString();
                    if (!string.IsNullOrWhiteSpace(sidecarName))
                        displayName = sidecarName;
                }

                if (root.TryGetProperty("tags", out var tagsArr) && tagsArr.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var t in tagsArr.EnumerateArray())
                    {
                        var tag = t.GetString();
                        if (!string.IsNullOrWhiteSpace(tag))
                            tags.Add(tag);
                    }
                }
            }
            catch { /* Malformed sidecar — use filename as fallback */ }
        }

        var assetId = GenerateDeterministicId(relativePath);

        return new AssetCatalogEntry(
            AssetId: assetId,
            DisplayName: displayName,
            Category: category,
            Format: format,
            Tags: tags,
            Collection: collection,
            PrimaryFilePath: relativePath
        );
    }

    /// <summary>
    /// Generates a deterministic ID: GUID from the first 16 bytes of SHA-256(LowerInvariant(libraryRelativePath)).
    /// </summary>
    private static string GenerateDeterministicId(string input)
    {
        // Lowercasing makes paths that differ only in case share an ID, and the cache's ID index
        // keeps the later one. Of the 32 SHA-256 bytes, the first 16 fill the Guid, which prints
        // in the hyphenated 36-character form.
        var bytes = Encoding.UTF8.GetBytes(input.ToLowerInvariant());
        var hash = SHA256.HashData(bytes);
        return new Guid(hash.Take(16).ToArray()).ToString();
    }
}
