namespace MeldeTro.McpSceneArchitect.Catalog;

/// <summary>
/// Multi-signal fuzzy search over the asset catalog.
///
/// Scoring strategy:
/// 1. Exact match on DisplayName (case-insensitive) → 100 points
/// 2. DisplayName starts with query → 70 points
/// 3. DisplayName contains query as substring → 40 points
/// 4. Query terms matched against DisplayName words → +25 per match
/// 5. Query terms matched against Tags → +20 per match
/// 6. Query terms matched against Collection → +10 per match
/// 7. Category match → +5
/// 8. Primitive/procedural collections DEMOTED unless query explicitly requests them:
///    - Multiplier: 0.3x for entries whose collection contains "Builder"
///    - This ensures high-quality architectural/scene assets outrank code-generated primitives
/// 9. Architectural detail bonus: +50% for entries in known architectural collections
///    (QuaterniusMedieval, QuaterniusCity, etc.) when at least one query term matches the DisplayName
/// </summary>
public static class FuzzySearch
{
    /// <summary>Collections considered "procedural/primitive" — demoted in scoring.</summary>
    private static readonly HashSet<string> s_primitiveCollections = new(StringComparer.OrdinalIgnoreCase)
    {
        "Builder/Primitives"
    };

    /// <summary>Collections known to contain high-quality architectural/scene assets.</summary>
    private static readonly HashSet<string> s_architecturalCollections = new(StringComparer.OrdinalIgnoreCase)
    {
        "QuaterniusMedieval", "QuaterniusCity", "QuaterniusFantasy", "QuaterniusNature"
    };

    /// <summary>
    /// Search the catalog entries for the given query. Returns up to <paramref name="maxResults"/>,
    /// ordered by relevance score descending.
    /// </summary>
    public static IReadOnlyList<AssetCatalogEntry> Search(
        IReadOnlyList<AssetCatalogEntry> entries,
        string query,
        int maxResults = 20)
    {
        // A blank query skips scoring and returns the first maxResults entries in catalog order.
        if (string.IsNullOrWhiteSpace(query))
            return entries.Take(maxResults).ToList();

        var queryLower = query.ToLowerInvariant();
        // The query is lowercased before splitting. Only spaces, hyphens, underscores and
        // letter/digit boundaries split it; the CamelCase steps take effect on display names.
        var queryTerms = SplitIntoWords(queryLower);

        // Entries that score zero are dropped. OrderByDescending is stable, so equal scores keep
        // catalog order.
        return entries
            .Select(entry => (Entry: entry, Score: ComputeScore(entry, queryLower, queryTerms)))
            .Where(x => x.Score > 0)
            .OrderByDescending(x => x.Score)
            .Take(maxResults)
            .Select(x => x.Entry)
            .ToList();
    }

    /// <summary>Split a string into lowercase words (by spaces, hyphens, underscores, CamelCase and letter/digit boundaries).</summary>
    private static string[] SplitIntoWords(string input)
    {
        // Expand CamelCase AND separator boundaries: CorsairRedeem_001 → Corsair Redeem 001
        // 1) lowercase/digit → UpperCase
        var expanded = System.Text.RegularExpressions.Regex.Replace(input, @"(?<=[a-z0-9])(?=[A-Z])", " ");
        // 2) uppercase -> uppercase+lowercase (e.g., "ABCDef" -> "ABC Def")
        expanded = System.Text.RegularExpressions.Regex.Replace(expanded, @"(?<=[A-Z])(?=[A-Z][a-z])", " ");
        // 3) letter <-> digit boundaries (e.g., "Model3" → "Model 3")
        expanded = System.Text.RegularExpressions.Regex.Replace(expanded, @"(?<=[a-zA-Z])(?=[0-9])|(?<=[0-9])(?=[a-zA-Z])", " ");
        // 4) separator sequences → single space (_ _ _, --, etc.)
        expanded = System.Text.RegularExpressions.Regex.Replace(expanded, @"[_\-]+", " ");

        // Words shorter than two characters are dropped. "Model3" yields only "model", and
        // "CorsairRedeem_001" yields "corsair", "redeem" and "001".
        return expanded
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant())
            .Where(w => w.Length >= 2)
            .ToArray();
    }

    private static double ComputeScore(AssetCatalogEntry entry, string queryLower, string[] queryTerms)
    {
        double score = 0;
        var displayNameLower = entry.DisplayName.ToLowerInvariant();
        var displayNameParts = SplitIntoWords(entry.DisplayName);

        // Signal 1: Exact match on DisplayName
        if (displayNameLower == queryLower)
            score += 100;
        else if (displayNameLower.StartsWith(queryLower, StringComparison.Ordinal))
            score += 70;
        else if (displayNameLower.Contains(queryLower, StringComparison.Ordinal))
            score += 40;

        // Signal 2: Per-term matches against DisplayName words
        // score per term capped at 25 (one match in display name is enough for full signal)
        int termsMatched = 0;
        // Each term adds at most 25 for the display name, because the loop breaks at the first
        // matching word. A term adds 20 for every tag that contains it, plus 10 and 5 for
        // collection and category substrings. Query "wall" against "Stone Wall", with no other
        // hits, scores 40 + 25 = 65.
        foreach (var term in queryTerms)
        {
            if (term.Length < 2) continue;

            foreach (var part in displayNameParts)
            {
                if (part == term)
                {
                    score += 25;
                    termsMatched++;
                    break;
                }
            }

            // Term matches against tags
            foreach (var tag in entry.Tags)
            {
                if (tag.ToLowerInvariant().Contains(term, StringComparison.Ordinal))
                    score += 20;
            }

            // Term matches against collection path
            if (entry.Collection != null &&
                entry.Collection.ToLowerInvariant().Contains(term, StringComparison.Ordinal))
                score += 10;

            // Term matches against category
            if (entry.Category.ToLowerInvariant().Contains(term, StringComparison.Ordinal))
                score += 5;
        }

        // Signal: Architectural bonus + Builder demotion
        if (entry.Collection != null)
        {
            // Demote builder/primitive entries
            if (entry.Collection.Contains("Builder", StringComparison.OrdinalIgnoreCase) &&
                !queryLower.Contains("builder") && !queryLower.Contains("primitive")
                && !queryLower.Contains("cube") && !queryLower.Contains("sphere"))
                score *= 0.3;

            // Boost architectural detail assets when a query term matched the display name
            if (s_architecturalCollections.Contains(entry.Collection) && termsMatched > 0)
                score *= 1.5;
        }

        // At this point the multipliers have been applied. The x0.3 applies when the collection
        // contains "Builder" and the query mentions none of builder, primitive, cube or sphere.
        // The x1.5 needs an exact architectural collection name (any case) and at least one
        // display-name word hit. So 65 becomes 19.5 or 97.5.
        return score;
    }
}
