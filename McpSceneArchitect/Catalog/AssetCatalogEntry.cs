namespace MeldeTro.McpSceneArchitect.Catalog;

/// <summary>
/// A single entry in the asset catalog, supporting both standalone files
/// and sidecar-only format assets.
/// </summary>
public sealed record AssetCatalogEntry(
    /// <summary>Deterministic ID: GUID built from the first 16 bytes of SHA-256 of the lowercased library-relative path.</summary>
    string AssetId,

    /// <summary>Display name (from sidecar or filename without extension).</summary>
    string DisplayName,

    /// <summary>Top-level category under Assets/.</summary>
    string Category,

    /// <summary>Format extension without dot: "glb", "gltf", "vrma", "json", etc.</summary>
    string Format,

    /// <summary>Tags from sidecar.</summary>
    IReadOnlyList<string> Tags,

    /// <summary>Collection subdirectory (e.g., "Quaternius/RPG"), or null if directly in category.</summary>
    string? Collection,

    /// <summary>Relative path anchor for load_asset: "Assets/Category/..." when present, otherwise a relative path from the configured asset root.</summary>
    string PrimaryFilePath
);
