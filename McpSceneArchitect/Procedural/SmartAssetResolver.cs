/*
 * Maps loose asset names, which may be Spanish, camelCase or carry extra prefixes and suffixes, to
 * entries of an AssetCatalogCache. Resolve tries lookups from strictest to loosest and returns at
 * the first that yields an entry: exact display name, stripped '.optimized' and leading words,
 * catalog search, Spanish-to-English translation, per-part search of split compound names, then a
 * collection or category guessed from keywords. The static helpers share the translation table and
 * the exclusion set and hold no instance state. ResolveAll runs Resolve over a list and tallies
 * the confidence levels, and FindForRole is a separate search by role name.
 */
using MeldeTro.McpSceneArchitect.Catalog;

namespace MeldeTro.McpSceneArchitect.Procedural;

/// <summary>
/// Smart Asset Resolver: maps generic asset references (like "ground", "wall.optimized",
/// "cliff.narrow.optimized") to real catalog entries with tiered matching:
/// 1. Exact match → use as-is
/// 2. Suffix stripped → "wall.optimized" → "wall" → retry
/// 3. Fuzzy match → use catalog FuzzySearch to find closest match
/// 4. Category fallback → pick best entry from the right collection
/// </summary>
public sealed class SmartAssetResolver
{
    /// <summary>
    /// Records which tier produced a result, ordered from strictest match to none; ResolveAll
    /// counts results by this value.
    /// </summary>
    public enum Confidence
    {
        Exact,
        StrippedSuffix,
        Fuzzy,
        Translated,
        CategoryFallback,
        NotFound
    }

    /// <summary>
    /// Entry is null only with NotFound; SuggestedAlternative carries a human-readable trace of how
    /// translated, split or fallback matches were reached, and is null for the other tiers.
    /// </summary>
    public sealed record ResolutionResult(
        AssetCatalogEntry? Entry,
        Confidence MatchConfidence,
        string OriginalReference,
        string? SuggestedAlternative = null);

    /// <summary>
    /// Fuzzy here counts both Fuzzy and StrippedSuffix results, so Exact + Fuzzy + Translated +
    /// Fallback + Failed always equals Total.
    /// </summary>
    public sealed record ResolutionReport(
        int Total,
        int Exact,
        int Fuzzy,
        int Translated,
        int Fallback,
        int Failed,
        List<string> FailedReferences);

    /// <summary>
    /// The only instance state; every lookup and search in the resolver goes through this cache.
    /// </summary>
    private readonly AssetCatalogCache _catalog;

    public SmartAssetResolver(AssetCatalogCache catalog) => _catalog = catalog;

    /// <summary>
    /// Resolve a single asset reference using the tiered strategy.
    /// </summary>
    public ResolutionResult Resolve(string assetReference)
    {
        // Null, empty and whitespace-only references go straight to NotFound without touching the
        // catalog, and a null reference is echoed back as OriginalReference.
        if (string.IsNullOrWhiteSpace(assetReference))
            return new ResolutionResult(null, Confidence.NotFound, assetReference);

        // --- TIER 1: Exact match ---
        var exact = _catalog.GetByDisplayName(assetReference);
        if (exact is not null)
            return new ResolutionResult(exact, Confidence.Exact, assetReference);

        // --- TIER 2: Strip known suffixes ---
        // ".optimized" versions → original
        if (assetReference.Contains(".optimized"))
        {
            // Replace removes every occurrence, not only a trailing one, so
            // "cliff.optimized.narrow" also becomes "cliff.narrow".
            var stripped = assetReference.Replace(".optimized", "");
            var dedotted = _catalog.GetByDisplayName(stripped);
            if (dedotted is not null)
                return new ResolutionResult(dedotted, Confidence.StrippedSuffix, assetReference);
        }

        // Generic prefixes like "Medieval " → try without prefix
        var withoutPrefix = assetReference.Replace("Medieval ", "").Replace("Nature ", "")
            .Replace("Fantasy ", "").Replace("Builder ", "").Trim();
        // Each listed word is removed wherever it appears, including the trailing space, and the
        // rest is trimmed: "Medieval Wall" becomes "Wall"; this tier also reports StrippedSuffix.
        if (withoutPrefix != assetReference)
        {
            var trimmed = _catalog.GetByDisplayName(withoutPrefix);
            if (trimmed is not null)
                return new ResolutionResult(trimmed, Confidence.StrippedSuffix, assetReference);
        }

        // --- TIER 3: Fuzzy search via catalog FuzzySearch ---
        var hits = SearchExcluding(assetReference, 3);
        // A search hit is accepted here only if its name contains the whole reference ignoring
        // case, e.g. "wall" accepts "Wall_Plaster"; otherwise the later tiers run and may reuse
        // the search with other terms.
        if (hits.Count > 0 && hits[0].DisplayName.Contains(assetReference, StringComparison.OrdinalIgnoreCase))
            return new ResolutionResult(hits[0], Confidence.Fuzzy, assetReference);

        // --- TIER 3.5: Translate Spanish → English ---
        var translated = TranslateToEnglish(assetReference);
        // TranslateToEnglish never returns null but can return an empty string when every part
        // maps to "", as with "castillo"; that case and an unchanged translation skip this tier.
        if (!string.IsNullOrWhiteSpace(translated) && !translated.Equals(assetReference, StringComparison.OrdinalIgnoreCase))
        {
            var trans = _catalog.GetByDisplayName(translated);
            if (trans is not null)
                return new ResolutionResult(trans, Confidence.Translated, assetReference,
                    $"Translated '{assetReference}' → '{translated}'");

            // Unlike tier 3, any hit of the translated query is accepted without a containment
            // check. For "muro_norte" the translation is "Wall" because "norte" is dropped.
            hits = SearchExcluding(translated, 5);
            if (hits.Count > 0)
                return new ResolutionResult(hits[0], Confidence.Translated, assetReference,
                    $"Translated '{assetReference}' → '{translated}' → {hits[0].DisplayName}");

            // Also try each translated word independently
            var words = translated.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Longer words are tried first because they are more specific; words shorter than
            // three characters are skipped to avoid matching almost anything.
            foreach (var w in words.OrderByDescending(w => w.Length))
            {
                if (w.Length < 3) continue;
                hits = SearchExcluding(w, 3);
                if (hits.Count > 0)
                    return new ResolutionResult(hits[0], Confidence.Translated, assetReference,
                        $"Translated '{assetReference}' → keyword '{w}' → {hits[0].DisplayName}");
            }
        }

        // --- TIER 3.6: Decompose compound names → try each part ---
        var parts = SplitCompoundName(assetReference);
        // A single-part name was already covered by the earlier tiers, so splitting only helps
        // when there are at least two parts.
        if (parts.Length > 1)
        {
            foreach (var p in parts.OrderByDescending(p => p.Length))
            {
                if (p.Length < 3) continue;
                // Try translation first (Spanish → English)
                var pTrans = TranslateToEnglish(p);
                // When a part translates to nothing (a word mapped to ""), the raw part is
                // searched instead of an empty query.
                var searchP = !string.IsNullOrWhiteSpace(pTrans) ? pTrans : p;
                hits = SearchExcluding(searchP, 3);
                if (hits.Count > 0)
                    return new ResolutionResult(hits[0], Confidence.Translated, assetReference,
                        $"Split '{assetReference}' → '{p}' → '{searchP}' → {hits[0].DisplayName}");
            }
        }

        // --- TIER 4: Category fallback ---
        var guessedCategory = GuessCategory(assetReference);
        // GuessCategory returns a collection-style name; it is first tried as a collection and, if
        // that yields nothing after exclusions, as a category.
        if (guessedCategory is not null)
        {
            // Prefer entries that match the keywords in assetReference
            var allFromCollection = _catalog.GetByCollection(guessedCategory)
                .Where(e => !s_excludedAssets.Contains(e.DisplayName)).ToList();
            if (allFromCollection.Count > 0)
            {
                var translatedRef = TranslateToEnglish(assetReference).ToLowerInvariant();
                // Keywords come from the lowercased translation, so Spanish words score against
                // English entry names; words under three characters are dropped.
                var keywords = translatedRef.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => w.Length >= 3).ToArray();
                // Highest keyword score wins and the edit distance to the original reference
                // breaks ties; First is safe because the list was checked to be non-empty.
                // Example: keywords ["wall","large"] score "Wall_Plaster_Large" at 60.
                var best = allFromCollection
                    .Select(a => (entry: a, score: ScoreCollectionMatch(a, keywords)))
                    .OrderByDescending(x => x.score)
                    .ThenBy(x => LevenshteinDistance(x.entry.DisplayName.ToLowerInvariant(), assetReference.ToLowerInvariant()))
                    .First();
                return new ResolutionResult(best.entry, Confidence.CategoryFallback, assetReference,
                    $"Guessed collection '{guessedCategory}', picked: {best.entry.DisplayName} (score: {best.score})");
            }

            // Category fallback has no keyword scoring and picks purely by smallest edit distance
            // to the reference.
            var categoryEntries = _catalog.GetByCategory(guessedCategory)
                .Where(e => !s_excludedAssets.Contains(e.DisplayName)).ToList();
            if (categoryEntries.Count > 0)
            {
                var closest = categoryEntries
                    .OrderBy(a => LevenshteinDistance(a.DisplayName.ToLowerInvariant(), assetReference.ToLowerInvariant()))
                    .First();
                return new ResolutionResult(closest, Confidence.CategoryFallback, assetReference,
                    $"Guessed category '{guessedCategory}', picked closest: " + closest.DisplayName);
            }
        }

        // --- TIER 5: Nothing found
        return new ResolutionResult(null, Confidence.NotFound, assetReference);
    }

    // -----------------------------------------------------------------------
    // Spanish → English translation with keyword fallback
    // -----------------------------------------------------------------------

    private static readonly Dictionary<string, string> s_spanishToEnglish = new(StringComparer.OrdinalIgnoreCase)
    {
        // Structure elements keep their identity for better catalog matching
        ["suelo"] = "Floor", ["piso"] = "Floor", ["terreno"] = "Ground",
        ["muro"] = "Wall", ["pared"] = "Wall", ["muros"] = "Wall",
        ["techo"] = "Roof", ["tejado"] = "Roof",
        ["puerta"] = "Door", ["puertas"] = "Door",
        ["ventana"] = "Window", ["ventanas"] = "Window",
        ["torre"] = "Brick", ["torres"] = "Brick",
        ["escalera"] = "Stair", ["escaleras"] = "Stairs", ["escalones"] = "Stairs",
        ["balcon"] = "Balcony", ["balcón"] = "Balcony", ["terraza"] = "Balcony",
        ["esquina"] = "Corner", ["rincon"] = "Corner", ["rincón"] = "Corner",
        ["columna"] = "Column", ["pilar"] = "Pillar",
        ["arco"] = "Arch", ["arcos"] = "Arch",
        ["verja"] = "Fence", ["valla"] = "Fence", ["cerca"] = "Fence",
        ["camino"] = "Path", ["sendero"] = "Path", ["camminos"] = "Path",
        ["patio"] = "Floor", ["plaza"] = "Floor",
        ["casa"] = "Wall", ["casas"] = "Wall",
        ["castillo"] = "", ["fortaleza"] = "", ["mercado"] = "",
        ["tienda"] = "", ["puesto"] = "",
        ["habitacion"] = "Room", ["habitación"] = "Room", ["sala"] = "Room",
        ["forja"] = "Forge", ["fragua"] = "Forge", ["herrero"] = "Forge",
        ["taberna"] = "Tavern", ["posada"] = "Inn",
        ["mazmorra"] = "Dungeon", ["calabozo"] = "Dungeon",
        ["banner"] = "Banner", ["estandarte"] = "Banner",
        ["mastil"] = "Brick", ["mástil"] = "Brick",
        ["almena"] = "Overhang", ["crenelacion"] = "Overhang",
        ["arbol"] = "Tree", ["árbol"] = "Tree", ["arboles"] = "Tree",
        ["arbusto"] = "Bush", ["matojo"] = "Bush",
        ["roca"] = "Rock", ["piedra"] = "Rock", ["rocas"] = "Rock",
        ["hierba"] = "Grass", ["cesped"] = "Grass", ["césped"] = "Grass",
        ["flor"] = "Flower", ["flores"] = "Flower", ["florero"] = "Flower",
        ["planta"] = "Plant", ["plantas"] = "Plant",
        ["cristal"] = "Crystal", ["gema"] = "Gem",
        ["mesa"] = "Table", ["mesas"] = "Table",
        ["silla"] = "Chair", ["sillas"] = "Chair",
        ["barril"] = "Barrel", ["barriles"] = "Barrel", ["tonel"] = "Barrel",
        ["caja"] = "Chest", ["cajas"] = "Chest", ["cofre"] = "Chest",
        ["bolsa"] = "Bag", ["saco"] = "Bag",
        ["yunque"] = "Anvil", ["espada"] = "Sword",
        ["rey"] = "King", ["reina"] = "Queen", ["caballero"] = "Knight",
        ["manzana"] = "Apple", ["manzanas"] = "Apple",
        ["lanterna"] = "Lantern", ["linterna"] = "Lantern", ["farol"] = "Lantern",
        ["pozo"] = "Well", ["fuente"] = "Fountain",
        ["estatura"] = "Statue", ["estatua"] = "Statue",
        // Directions & generic modifiers → strip
        ["norte"] = "", ["sur"] = "", ["este"] = "", ["oeste"] = "",
        ["izq"] = "", ["izquierdo"] = "", ["izquierda"] = "",
        ["der"] = "", ["derecho"] = "", ["derecha"] = "",
        ["arriba"] = "", ["abajo"] = "",
        ["a"] = "", ["b"] = "", ["c"] = "", ["d"] = "", // building labels
        ["grande"] = "Large", ["pequeno"] = "Small", ["pequeño"] = "Small",
        ["viejo"] = "Old", ["nuevo"] = "New",
        ["principal"] = "Main", ["secundario"] = "Side",
    };

    /// <summary>
    /// Splits the input into parts and replaces each part found in the case-insensitive table with
    /// its English word; parts mapped to "" are dropped, and unknown parts are kept with their
    /// original casing.
    /// </summary>
    private static string TranslateToEnglish(string input)
    {
        // Splitting first lets camelCase and underscored names such as "muroNorte" or "muro_norte"
        // be looked up word by word.
        var parts = SplitCompoundName(input);
        var result = new List<string>();
        foreach (var p in parts)
        {
            if (s_spanishToEnglish.TryGetValue(p, out var en))
            {
                if (!string.IsNullOrWhiteSpace(en))
                    result.Add(en);
            }
            else
            {
                // Keep as-is (probably already English or a proper noun)
                result.Add(p);
            }
        }
        // Joined with single spaces, so callers can split the result on ' ' again; the result is
        // empty when all parts were dropped.
        return string.Join(" ", result);
    }

    /// <summary>
    /// Inserts spaces at case and digit boundaries, then splits on space, underscore and hyphen
    /// with empty pieces removed. Example: "WallCorner_02" becomes "Wall Corner_02" and then
    /// ["Wall", "Corner", "02"].
    /// </summary>
    private static string[] SplitCompoundName(string name)
    {
        // Split on underscore, hyphen, space, and camelCase
        var cleaned = System.Text.RegularExpressions.Regex.Replace(name, @"(?<=[a-z0-9])(?=[A-Z])", " ");
        // Separates a run of capitals from a following capitalized word: "ABWall" becomes "AB
        // Wall", while "AB" itself stays together.
        cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"(?<=[A-Z])(?=[A-Z][a-z])", " ");
        // Splits letter/digit boundaries such as "Wall2" into "Wall 2"; the classes are ASCII
        // only, so accented letters never trigger a split.
        cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"(?<=[a-zA-Z])(?=[0-9])|(?<=[0-9])(?=[a-zA-Z])", " ");
        return cleaned.Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
    }

    // -----------------------------------------------------------------------
    // Batch resolution for a procedure's asset list
    // -----------------------------------------------------------------------

    /// <summary>
    /// Resolve all asset references from a list and return a diagnostic report.
    /// </summary>
    public (List<ResolutionResult> Results, ResolutionReport Report) ResolveAll(IEnumerable<string> references)
    {
        // ToList runs Resolve once per reference, so the counts below reuse the same results
        // instead of resolving again.
        var results = references.Select(r => Resolve(r)).ToList();
        var report = new ResolutionReport(
            Total: results.Count,
            Exact: results.Count(r => r.MatchConfidence == Confidence.Exact),
            Fuzzy: results.Count(r => r.MatchConfidence == Confidence.Fuzzy || r.MatchConfidence == Confidence.StrippedSuffix),
            Translated: results.Count(r => r.MatchConfidence == Confidence.Translated),
            Fallback: results.Count(r => r.MatchConfidence == Confidence.CategoryFallback),
            Failed: results.Count(r => r.MatchConfidence == Confidence.NotFound),
            FailedReferences: results.Where(r => r.MatchConfidence == Confidence.NotFound).Select(r => r.OriginalReference).ToList()
        );
        return (results, report);
    }

    /// <summary>
    /// Find the best catalog entry for a semantic role.
    /// Roles: "exterior_wall", "interior_wall", "floor", "door_opening", "window_opening",
    /// "roof", "ground", "fence", "tower", "ceiling".
    /// </summary>
    public AssetCatalogEntry? FindForRole(string role, string? preferredCategory = null)
    {
        // Uses the catalog search directly, so the exclusion list does not apply here; among up to
        // five hits the first in the preferred category wins, otherwise the top hit.
        var hits = _catalog.Search(role, 5);
        if (hits.Count > 0)
        {
            if (preferredCategory is not null)
            {
                var preferred = hits.FirstOrDefault(r =>
                    r.Category.Equals(preferredCategory, StringComparison.OrdinalIgnoreCase));
                if (preferred is not null) return preferred;
            }
            return hits[0];
        }

        // Reached only when the search returned nothing; falls back to the first entry of the
        // preferred category whose name contains the role text.
        if (preferredCategory is not null)
        {
            var any = _catalog.GetByCategory(preferredCategory)
                .FirstOrDefault(a => a.DisplayName.Contains(role, StringComparison.OrdinalIgnoreCase));
            if (any is not null) return any;
        }

        return null;
    }

    // -----------------------------------------------------------------------
    // Excluded assets (puzzle/dev items, not building blocks)
    // -----------------------------------------------------------------------
    private static readonly HashSet<string> s_excludedAssets = new(StringComparer.OrdinalIgnoreCase)
    {
        "tower_of_terror",      // puzzle item
        "BuilderSphereYellow",  // generic sphere, not building material
    };

    /// <summary>
    /// Filters the catalog search through the case-insensitive exclusion set, so fewer than
    /// maxResults entries may come back even when the catalog had that many hits.
    /// </summary>
    private IReadOnlyList<AssetCatalogEntry> SearchExcluding(string query, int maxResults)
    {
        return _catalog.Search(query, maxResults)
            .Where(e => !s_excludedAssets.Contains(e.DisplayName))
            .ToList();
    }

    /// <summary>
    /// Checks run top to bottom and the first match wins, so the order matters: "doorframe" is kept
    /// out of the first rule to reach the second, and "bookcase" is kept out of the book rule to
    /// reach the interior rule.
    /// </summary>
    private static string? GuessCategory(string reference)
    {
        // Normalize Spanish → English for keyword matching
        var translated = TranslateToEnglish(reference).ToLowerInvariant();
        // Combining the original text and its translation lets both Spanish and English words
        // trigger a rule.
        var lower = reference.ToLowerInvariant() + " " + translated;

        // Contains matches substrings, so a keyword also fires inside longer words, e.g. "axe"
        // inside "pickaxe" in the later item rule.
        if (lower.Contains("wall") || lower.Contains("roof") || lower.Contains("floor")
            || (lower.Contains("door") && !lower.Contains("doorframe")) || lower.Contains("window") || lower.Contains("overhang")
            || lower.Contains("balcony") || lower.Contains("brick") || lower.Contains("plaster")
            || lower.Contains("uneven"))
            return "QuaterniusMedieval";
        if (lower.Contains("column") || lower.Contains("pillar") || lower.Contains("trim")
            || lower.Contains("cornice") || lower.Contains("doorframe") || lower.Contains("ornament")
            || (lower.Contains("corner") && lower.Contains("exterior")))
            return "QuaterniusCity";
        if (lower.Contains("barrel") || lower.Contains("anvil") || lower.Contains("sword")
            || lower.Contains("chest") || lower.Contains("banner") || lower.Contains("shield")
            || lower.Contains("weapon") || (lower.Contains("book") && !lower.Contains("bookcase")) || lower.Contains("shelf")
            || lower.Contains("axe") || lower.Contains("bag") || lower.Contains("coffer"))
            return "QuaterniusFantasy";
        // Must come before the general vegetation rule, which would otherwise claim every tree or
        // bush reference.
        if (lower.Contains("builder") && (lower.Contains("tree") || lower.Contains("bush")))
            return "Builder/Vegetation";
        if (lower.Contains("tree") || lower.Contains("bush") || lower.Contains("rock")
            || lower.Contains("grass") || lower.Contains("flower") || lower.Contains("mushroom")
            || lower.Contains("nature") || lower.Contains("leaf") || lower.Contains("clover")
            || lower.Contains("fern") || lower.Contains("pebble"))
            return "QuaterniusNature";
        if (lower.Contains("bed") || lower.Contains("sofa") || lower.Contains("couch")
            || lower.Contains("curtain") || lower.Contains("lamp") || lower.Contains("furniture")
            || lower.Contains("wardrobe") || lower.Contains("bookcase"))
            return "Builder/Interior";
        // "escalera" translates to "Stair", so the Spanish check rarely decides alone; both rules
        // here return the same collection as the first rule.
        if (lower.Contains("stair") || lower.Contains("escalera"))
            return "QuaterniusMedieval"; // stairs are in medieval structures
        if (lower.Contains("fence") || lower.Contains("valla") || lower.Contains("verja"))
            return "QuaterniusMedieval"; // fences are medieval structures
        if (lower.Contains("table") || lower.Contains("chair") || lower.Contains("crate"))
            return "QuaterniusFantasy"; // furniture/items
        return null;
    }

    /// <summary>
    /// Score how well a catalog entry matches a set of keywords within a collection.
    /// </summary>
    private static int ScoreCollectionMatch(AssetCatalogEntry entry, string[] keywords)
    {
        // Entry names are split only on separators, not on camelCase, and lowercased so they
        // compare with the lowercased keywords.
        var entryWords = entry.DisplayName.Split(new[] { '_', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant()).ToArray();
        int score = 0;

        // Each keyword adds at most once: 30 for an exact word match, else 15 if an entry word and
        // the keyword contain one another, e.g. "walls" versus "wall".
        foreach (var keyword in keywords)
        {
            // Exact full-word match = highest score
            if (entryWords.Any(nw => nw == keyword))
                score += 30;
            // Entry word contains keyword or keyword contains word (partial match)
            else if (entryWords.Any(nw => nw.Contains(keyword) || keyword.Contains(nw)))
                score += 15;
        }

        return score;
    }

    private static int LevenshteinDistance(string a, string b)
    {
        // Standard dynamic-programming edit distance using an (a+1)×(b+1) table; row and column
        // zero hold the cost of deleting or inserting every character.
        var costs = new int[a.Length + 1, b.Length + 1];
        for (int i = 0; i <= a.Length; i++) costs[i, 0] = i;
        for (int j = 0; j <= b.Length; j++) costs[0, j] = j;
        for (int i = 1; i <= a.Length; i++)
            for (int j = 1; j <= b.Length; j++)
            {
                // Each cell takes the cheapest of deletion, insertion or substitution, with
                // substitution free on equal characters; for "wall" and "walls" the result is 1.
                var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                costs[i, j] = Math.Min(Math.Min(
                    costs[i - 1, j] + 1, costs[i, j - 1] + 1), costs[i - 1, j - 1] + cost);
            }
        return costs[a.Length, b.Length];
    }
}
