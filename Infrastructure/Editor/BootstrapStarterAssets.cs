/*
 * Seeds a project with two built-in SVG background images, each with a JSON metadata sidecar, and
 * skips any the user has removed. EnsureSeeded reads a removal manifest under the Assets folder
 * once, creates the Backgrounds folder, and passes the manifest set to EnsureTextAsset for each
 * starter image. EnsureTextAsset writes the image and its sidecar only when they are missing.
 * MarkAsRemoved adds a project-relative, forward-slash path to the same manifest so that later
 * seeding skips that asset. Both methods normalise paths the same way, and the manifest is
 * compared case-insensitively.
 */
using System.Text.Json;
using MeldeTro.Domain.Assets;

namespace MeldeTro.Infrastructure.Editor;

internal static class BootstrapStarterAssets
{
    /// <summary>
    /// The manifest sits directly in the Assets folder, not in Backgrounds, and holds a JSON array
    /// of relative paths.
    /// </summary>
    private const string RemovedStarterAssetsFileName = ".starter-assets.removed.json";
    /// <summary>
    /// Web defaults give camelCase property names; the same options are used to write sidecars and
    /// to read and write the manifest.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    /// <summary>
    /// Written verbatim as studio-soft.svg only when that file does not exist yet, so an edited
    /// copy on disk is never overwritten.
    /// </summary>
    private const string StudioSoftBackgroundSvg = """
<svg xmlns="http://www.w3.org/2000/svg" width="1600" height="900" viewBox="0 0 1600 900">
  <defs>
    <linearGradient id="sky" x1="0" y1="0" x2="0" y2="1">
      <stop offset="0%" stop-color="#dfe8f4" />
      <stop offset="100%" stop-color="#aebed0" />
    </linearGradient>
    <linearGradient id="floor" x1="0" y1="0" x2="1" y2="1">
      <stop offset="0%" stop-color="#8f8179" />
      <stop offset="100%" stop-color="#6d625c" />
    </linearGradient>
  </defs>
  <rect width="1600" height="900" fill="url(#sky)" />
  <rect x="0" y="540" width="1600" height="360" fill="url(#floor)" />
  <rect x="180" y="130" width="1240" height="350" rx="28" fill="#f4f5f7" opacity="0.88" />
  <rect x="250" y="200" width="260" height="210" rx="18" fill="#d8b57c" opacity="0.74" />
  <rect x="560" y="190" width="480" height="230" rx="22" fill="#ffffff" opacity="0.84" />
  <rect x="1090" y="210" width="250" height="180" rx="18" fill="#cfd8df" opacity="0.9" />
  <circle cx="1260" cy="182" r="46" fill="#f7f0c7" opacity="0.9" />
</svg>
""";

    /// <summary>
    /// Written verbatim as city-sunset.svg under the same only-if-missing rule as the studio
    /// background.
    /// </summary>
    private const string CitySunsetBackgroundSvg = """
<svg xmlns="http://www.w3.org/2000/svg" width="1600" height="900" viewBox="0 0 1600 900">
  <defs>
    <linearGradient id="sunset" x1="0" y1="0" x2="0" y2="1">
      <stop offset="0%" stop-color="#ffce9a" />
      <stop offset="45%" stop-color="#f08e78" />
      <stop offset="100%" stop-color="#4b5577" />
    </linearGradient>
  </defs>
  <rect width="1600" height="900" fill="url(#sunset)" />
  <circle cx="1160" cy="210" r="88" fill="#fff2bc" opacity="0.85" />
  <rect x="0" y="630" width="1600" height="270" fill="#1f2330" />
  <rect x="90" y="390" width="170" height="240" fill="#252a39" />
  <rect x="300" y="330" width="210" height="300" fill="#1a1f2d" />
  <rect x="560" y="270" width="180" height="360" fill="#262c3d" />
  <rect x="790" y="350" width="150" height="280" fill="#202637" />
  <rect x="980" y="250" width="210" height="380" fill="#2a3041" />
  <rect x="1230" y="300" width="150" height="330" fill="#1b2130" />
  <rect x="1410" y="420" width="110" height="210" fill="#272d3d" />
</svg>
""";

    /// <summary>
    /// Repeated calls change nothing once both images and both sidecars exist or are listed as
    /// removed.
    /// </summary>
    public static void EnsureSeeded(string projectRoot)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectRoot);

        var backgroundsDir = Path.Combine(projectRoot, "Assets", "Backgrounds");
        // The manifest is read once and shared by both EnsureTextAsset calls below.
        var removedAssets = LoadRemovedAssetPaths(projectRoot);
        // The folder is created even when both starter assets are listed as removed; this is a
        // no-op if it already exists.
        Directory.CreateDirectory(backgroundsDir);

        EnsureTextAsset(
            Path.Combine(backgroundsDir, "studio-soft.svg"),
            StudioSoftBackgroundSvg,
            displayName: "Studio Soft",
            category: "Backgrounds",
            assetType: AssetType.Image,
            tags: ["starter", "background", "studio"],
            removedAssets: removedAssets,
            projectRoot: projectRoot,
            thumbnailPath: "studio-soft.svg");

        EnsureTextAsset(
            Path.Combine(backgroundsDir, "city-sunset.svg"),
            CitySunsetBackgroundSvg,
            displayName: "City Sunset",
            category: "Backgrounds",
            assetType: AssetType.Image,
            tags: ["starter", "background", "city"],
            removedAssets: removedAssets,
            projectRoot: projectRoot,
            thumbnailPath: "city-sunset.svg");
    }

    /// <summary>
    /// Records the removal only and leaves the file itself in place; for example, root "/p" and
    /// "/p/Assets/Backgrounds/studio-soft.svg" store "Assets/Backgrounds/studio-soft.svg".
    /// </summary>
    public static void MarkAsRemoved(string projectRoot, string assetFilePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectRoot);
        ArgumentException.ThrowIfNullOrWhiteSpace(assetFilePath);

        var relativePath = Path.GetRelativePath(projectRoot, assetFilePath).Replace('\\', '/');
        var removedAssets = LoadRemovedAssetPaths(projectRoot);
        // Add returns false for a case-insensitive duplicate, so the manifest is rewritten only
        // when it actually gains an entry.
        if (removedAssets.Add(relativePath))
            SaveRemovedAssetPaths(projectRoot, removedAssets);
    }

    private static void EnsureTextAsset(
        string filePath,
        string content,
        string displayName,
        string category,
        AssetType assetType,
        IReadOnlyList<string> tags,
        HashSet<string> removedAssets,
        string projectRoot,
        string? thumbnailPath = null)
    {
        // Uses the same normalisation as MarkAsRemoved, so Windows backslash paths match the
        // forward-slash entries in the manifest.
        var relativePath = Path.GetRelativePath(projectRoot, filePath).Replace('\\', '/');
        if (removedAssets.Contains(relativePath))
            return;

        if (!File.Exists(filePath))
            File.WriteAllText(filePath, content);

        // The sidecar name appends to the full file name, for example studio-soft.svg.asset.json.
        var metadataPath = filePath + ".asset.json";
        // The sidecar is checked separately from the image, so a missing sidecar is recreated next
        // to an existing image and an existing one is kept unchanged.
        if (File.Exists(metadataPath))
            return;

        var meta = new StarterAssetMetadata(
            DisplayName: displayName,
            Category: category,
            AssetType: assetType.ToString(),
            Tags: tags,
            ThumbnailPath: thumbnailPath);

        File.WriteAllText(
            metadataPath,
            JsonSerializer.Serialize(meta, JsonOptions));
    }

    /// <summary>
    /// Returns an empty set when the manifest is missing, unreadable or not a JSON string array, so
    /// in those cases removed starters are seeded again.
    /// </summary>
    private static HashSet<string> LoadRemovedAssetPaths(string projectRoot)
    {
        var manifestPath = GetRemovedAssetsManifestPath(projectRoot);
        if (!File.Exists(manifestPath))
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        try
        {
            var json = File.ReadAllText(manifestPath);
            var items = JsonSerializer.Deserialize<List<string>>(json, JsonOptions) ?? [];
            // Blank entries are dropped and backslashes are turned into slashes so that
            // hand-edited entries still match.
            return new HashSet<string>(
                items.Where(static item => !string.IsNullOrWhiteSpace(item)).Select(static item => item.Replace('\\', '/')),
                StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private static void SaveRemovedAssetPaths(string projectRoot, HashSet<string> removedAssets)
    {
        // Sorting makes the written file the same for the same set, whatever order the hash set
        // enumerates in.
        var ordered = removedAssets.OrderBy(static path => path).ToArray();
        File.WriteAllText(GetRemovedAssetsManifestPath(projectRoot), JsonSerializer.Serialize(ordered, JsonOptions));
    }

    private static string GetRemovedAssetsManifestPath(string projectRoot) =>
        Path.Combine(projectRoot, "Assets", RemovedStarterAssetsFileName);

    /// <summary>
    /// Serialised with camelCase names; AssetType is stored as the enum member name rather than its
    /// number.
    /// </summary>
    private sealed record StarterAssetMetadata(
        string DisplayName,
        string Category,
        string AssetType,
        IReadOnlyList<string> Tags,
        string? ThumbnailPath);
}
