using System.Collections.Concurrent;

namespace MeldeTro.McpSceneArchitect.Catalog;

/// <summary>
/// Thread-safe cache of scanned assets. Scans once on first access,
/// refreshes only on explicit Refresh().
/// </summary>
public sealed class AssetCatalogCache
{
    private readonly GlobalLibraryScanner _scanner;
    /// <summary>
    /// RebuildIndex replaces the indexes and the list as whole objects and never changes them in
    /// place. Readers take no lock.
    /// </summary>
    private ConcurrentDictionary<string, AssetCatalogEntry> _byId = new();
    private ConcurrentDictionary<string, AssetCatalogEntry> _byDisplayName = new(StringComparer.OrdinalIgnoreCase);
    private List<AssetCatalogEntry> _all = new();
    private DateTime _lastScanTime;
    private readonly object _scanLock = new();

    public AssetCatalogCache(GlobalLibraryScanner scanner)
    {
        _scanner = scanner;
    }

    public string LibraryRoot => _scanner.LibraryRoot;

    /// <summary>All cataloged assets (triggers initial scan if needed).</summary>
    public IReadOnlyList<AssetCatalogEntry> GetAll()
    {
        EnsureLoaded();
        // The list is replaced on refresh rather than changed, so a list a caller already holds
        // keeps its contents.
        return _all;
    }

    /// <summary>Lookup by deterministic AssetId.</summary>
    public AssetCatalogEntry? GetById(string assetId)
    {
        EnsureLoaded();
        _byId.TryGetValue(assetId, out var entry);
        return entry;
    }

    /// <summary>Lookup by exact DisplayName (case-insensitive).</summary>
    public AssetCatalogEntry? GetByDisplayName(string displayName)
    {
        EnsureLoaded();
        _byDisplayName.TryGetValue(displayName, out var entry);
        return entry;
    }

    /// <summary>Filter by category.</summary>
    public IReadOnlyList<AssetCatalogEntry> GetByCategory(string category)
    {
        EnsureLoaded();
        return _all.Where(e => e.Category.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>Filter by collection.</summary>
    public IReadOnlyList<AssetCatalogEntry> GetByCollection(string collection)
    {
        EnsureLoaded();
        return _all.Where(e => e.Collection != null && e.Collection.Equals(collection, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>Fuzzy search across all entries.</summary>
    public IReadOnlyList<AssetCatalogEntry> Search(string query, int maxResults = 20)
    {
        EnsureLoaded();
        return FuzzySearch.Search(_all, query, maxResults);
    }

    /// <summary>Force a full rescan of the library (e.g., after user added new files).</summary>
    public void Refresh()
    {
        // Takes the same lock as the first load, so a refresh and a first-access scan never run at
        // once.
        lock (_scanLock)
        {
            var entries = _scanner.Scan();
            RebuildIndex(entries);
        }
    }

    /// <summary>Number of cataloged assets currently loaded.</summary>
    public int Count => _all.Count;

    /// <summary>When the last scan occurred.</summary>
    public DateTime LastScanTime => _lastScanTime;

    private void EnsureLoaded()
    {
        // Loaded means _all is non-empty. An empty scan result therefore counts as not loaded, and
        // the next access scans again.
        if (_all.Count > 0) return;
        lock (_scanLock)
        {
            if (_all.Count > 0) return; // Double-check after lock
            var entries = _scanner.Scan();
            RebuildIndex(entries);
        }
    }

    private void RebuildIndex(IReadOnlyList<AssetCatalogEntry> entries)
    {
        // Se llenan indices nuevos y se cambian de una vez, para que una busqueda concurrente no vea uno vacio.
        var byId = new ConcurrentDictionary<string, AssetCatalogEntry>();
        var byDisplayName = new ConcurrentDictionary<string, AssetCatalogEntry>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in entries)
        {
            // A duplicate AssetId keeps the last entry in the id index, while _all keeps every
            // entry.
            byId[entry.AssetId] = entry;
            byDisplayName.TryAdd(entry.DisplayName, entry);  // First wins on collision
        }

        // _all is assigned last. EnsureLoaded checks it without the lock, so once it is non-empty
        // both dictionaries are already in place.
        _byId = byId;
        _byDisplayName = byDisplayName;
        _all = entries.ToList();
        _lastScanTime = DateTime.UtcNow;
    }
}
