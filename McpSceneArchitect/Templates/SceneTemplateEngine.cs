/*
 * Turns a template id into a fixed list of StructureDefinition entries that describe a small scene
 * or a whole level, and separately publishes a catalog of those ids for callers to browse.
 * Generate lower-cases the id, fills in a default style and hands off to one private builder per
 * template. Each builder creates a fresh list, multiplies its hard-coded layout literals by the
 * scale factor and returns the list. ListTemplates builds its catalog on every call and can filter
 * it by category. The catalog and the switch in Generate are kept in step only by hand, so an id
 * added to one must be added to the other; no state is shared between calls.
 */
using MeldeTro.McpSceneArchitect.Procedural;
using Microsoft.Extensions.Logging;

namespace MeldeTro.McpSceneArchitect.Templates;

/// <summary>
/// Predefined scene templates for complete medieval fantasy environments.
/// </summary>
public static class SceneTemplateEngine
{
    /// <summary>
    /// Catalog entry returned by ListTemplates. EstimatedNodes is a literal written into the
    /// catalog, not a count taken from what Generate produces: the castle builder adds ten
    /// definitions against an estimate of 120.
    /// </summary>
    public sealed record TemplateInfo(string Id, string DisplayName, string Description, string Category, int EstimatedNodes);

    /// <summary>
    /// A null or empty category returns the whole catalog. Any other value is compared
    /// case-insensitively, so "Nature" yields forest_clearing and garden_courtyard. An unmatched
    /// category yields an empty list rather than an error.
    /// </summary>
    public static IReadOnlyList<TemplateInfo> ListTemplates(string? category = null)
    {
        // Rebuilt on every call. The order written here is the order callers see, and a filtered
        // result keeps it.
        var all = new List<TemplateInfo>
        {
            new("medieval_castle", "Medieval Castle", "Fortified castle with 4 towers, curtain walls, and keep", "medieval", 120),
            new("village_square", "Village Square", "Town square with houses, market stall, well, and trees", "medieval", 70),
            new("tavern_interior", "Tavern Interior", "Cozy tavern with tables, barrels, fireplace, and shelves", "interior", 35),
            new("forest_clearing", "Forest Clearing", "Natural clearing with trees, rocks, flowers, and mushrooms", "nature", 50),
            new("throne_room", "Throne Room", "Grand throne room with columns, carpet, and throne", "interior", 35),
            new("market_street", "Market Street", "Bustling market street with stalls, banners, and crates", "medieval", 65),
            new("siege_camp", "Siege Camp", "Military camp with tents, weapons, and siege equipment", "military", 45),
            new("garden_courtyard", "Garden Courtyard", "Enclosed garden with fountain, hedges, and flowers", "nature", 40),
            new("watchtower", "Watchtower", "Isolated watchtower with stairs and signal fire", "medieval", 25),
            new("bridge_crossing", "Bridge Crossing", "Stone bridge over river with pillars and railings", "medieval", 30),
            new("level_castle_valley", "Castle Valley", "Complete level: castle, village, forest and a river bridge", "level", 220),
            new("level_forest_outpost", "Forest Outpost", "Complete level: watchtower in a dense forest with a stone bridge", "level", 120),
            new("level_market_town", "Market Town", "Complete level: market street, houses and a walled garden", "level", 160),
            new("level_siege_field", "Siege Field", "Complete level: besieging camp facing a fortified wall and towers", "level", 150)
        };

        if (!string.IsNullOrEmpty(category))
            return all.Where(t => t.Category.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList();

        return all;
    }

    /// <summary>
    /// Ids are matched after ToLowerInvariant, so "Medieval_Castle" selects the same builder as
    /// "medieval_castle". Each builder applies scale exactly as given by multiplying its layout
    /// literals. With scale 2.0 the castle's half-width R = 12 becomes 24, so its walls run from
    /// -24 to 24.
    /// </summary>
    public static List<StructureDefinition> Generate(string templateId, string? style = null, double scale = 1.0)
    {
        // A null style falls back to "plaster". Some entries ignore it anyway: siege_camp's wall
        // always uses "brick", and the level templates hard-code "stone" bridges and "fortress"
        // walls and towers.
        var s = style ?? "plaster";

        // forest_clearing is the one arm that gets no style, because its builder adds only scatter
        // entries, which pass null for style. Any id outside these arms throws ArgumentException
        // naming the id and pointing to list_templates.
        return templateId.ToLowerInvariant() switch
        {
            "medieval_castle" => GenerateMedievalCastle(s, scale),
            "village_square" => GenerateVillageSquare(s, scale),
            "tavern_interior" => GenerateTavernInterior(s, scale),
            "forest_clearing" => GenerateForestClearing(scale),
            "throne_room" => GenerateThroneRoom(s, scale),
            "market_street" => GenerateMarketStreet(s, scale),
            "siege_camp" => GenerateSiegeCamp(s, scale),
            "garden_courtyard" => GenerateGardenCourtyard(s, scale),
            "watchtower" => GenerateWatchtower(s, scale),
            "bridge_crossing" => GenerateBridgeCrossing(s, scale),
            "level_castle_valley" => GenerateLevelCastleValley(s, scale),
            "level_forest_outpost" => GenerateLevelForestOutpost(s, scale),
            "level_market_town" => GenerateLevelMarketTown(s, scale),
            "level_siege_field" => GenerateLevelSiegeField(s, scale),
            _ => throw new ArgumentException($"Unknown template: {templateId}. Use list_templates to see available templates.")
        };
    }

    private static List<StructureDefinition> GenerateMedievalCastle(string style, double s)
    {
        // R is the half-width of the square enclosure before scaling. The four walls trace that
        // square's edges from corner to corner, and the towers sit on the same four corners.
        var R = 12.0;
        var list = new List<StructureDefinition>();

        // Only the south wall is given a WallOpening list; the other three walls are passed none.
        list.Add(new StructureDefinition("wall", "SouthWall", -R * s, -R * s, R * s, -R * s, 2, style,
            new List<WallOpening> { new(0.5, "door_round", 1) }));
        list.Add(new StructureDefinition("wall", "NorthWall", -R * s, R * s, R * s, R * s, 2, style));
        list.Add(new StructureDefinition("wall", "WestWall", -R * s, -R * s, -R * s, R * s, 2, style));
        list.Add(new StructureDefinition("wall", "EastWall", R * s, -R * s, R * s, R * s, 2, style));

        // Each tower passes identical start and end points, which pins it to one corner. The
        // trailing 2.5 * s value is scaled with the layout so proportions hold at any scale.
        list.Add(new StructureDefinition("tower", "TowerSW", -R * s, -R * s, -R * s, -R * s, 3, style, null, 2.5 * s));
        list.Add(new StructureDefinition("tower", "TowerSE", R * s, -R * s, R * s, -R * s, 3, style, null, 2.5 * s));
        list.Add(new StructureDefinition("tower", "TowerNW", -R * s, R * s, -R * s, R * s, 3, style, null, 2.5 * s));
        list.Add(new StructureDefinition("tower", "TowerNE", R * s, R * s, R * s, R * s, 3, style, null, 2.5 * s));

        // The keep (6 by 4 before scaling) lies inside the 12 by 12 courtyard, which lies inside
        // the 24 by 24 wall square, so all three nest around the origin.
        list.Add(new StructureDefinition("house", "Keep", -3.0 * s, -2.0 * s, 3.0 * s, 2.0 * s, 2, style));
        list.Add(new StructureDefinition("courtyard", "InnerCourt", -6.0 * s, -6.0 * s, 6.0 * s, 6.0 * s, 1, style));

        return list;
    }

    private static List<StructureDefinition> GenerateVillageSquare(string style, double s)
    {
        var list = new List<StructureDefinition>();

        // The houses take three of the four corners around the square; none is placed where x and
        // y are both positive.
        list.Add(new StructureDefinition("house", "House1", -12 * s, -8 * s, -6 * s, -3 * s, 1, style));
        list.Add(new StructureDefinition("house", "House2", 6 * s, -8 * s, 12 * s, -3 * s, 1, style));
        list.Add(new StructureDefinition("house", "House3", -12 * s, 3 * s, -6 * s, 8 * s, 1, style));

        // Scatter entries share one shape across this file: a bounding rectangle, a null style,
        // two numbers after the true flag (15 and 4.0 * s here, with only the second scaled), a
        // list of asset names, the 0.8 and 1.2 pair that every scatter passes, and optional
        // exclusion zones. This one covers 40 by 40 with a single zone at the origin.
        list.Add(new StructureDefinition("scatter", "Trees", -20 * s, -20 * s, 20 * s, 20 * s, 1, null,
            null, null, true, null, 15, 4.0 * s,
            new List<string> { "Nature Common Tree 1", "Nature Common Tree 2", "Nature Common Tree 3" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 8 * s) }));
        return list;
    }

    private static List<StructureDefinition> GenerateTavernInterior(string style, double s)
    {
        var list = new List<StructureDefinition>();
        // Passes an explicit false after two nulls, where the other houses rely on the
        // constructor's remaining defaults.
        list.Add(new StructureDefinition("house", "TavernWalls", -8 * s, -6 * s, 8 * s, 6 * s, 1, style,
            null, null, false));
        // At scale 1 the furniture rectangle (12 by 8) is inset 2 units from each side of the 16
        // by 12 tavern walls.
        list.Add(new StructureDefinition("scatter", "Furniture", -6 * s, -4 * s, 6 * s, 4 * s, 1, null,
            null, null, true, null, 8, 2.0 * s,
            new List<string> { "Interior Table Round Large", "Interior Chair", "Interior Stool", "Fantasy Barrel", "Fantasy Chest Wood" },
            0.8, 1.2));
        return list;
    }

    /// <summary>
    /// Takes no style because every entry is a scatter with a null style.
    /// </summary>
    private static List<StructureDefinition> GenerateForestClearing(double s)
    {
        var list = new List<StructureDefinition>();
        // The three scatters shrink from 50 to 40 to 30 units square. Trees and flowers get
        // exclusion zones at the origin (8 * s and 5 * s); rocks get none.
        list.Add(new StructureDefinition("scatter", "Trees", -25 * s, -25 * s, 25 * s, 25 * s, 1, null,
            null, null, true, null, 30, 4.0 * s,
            new List<string> { "Nature Common Tree 1", "Nature Common Tree 2", "Nature Pine 1", "Nature Twisted Tree 1" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 8 * s) }));
        list.Add(new StructureDefinition("scatter", "Rocks", -20 * s, -20 * s, 20 * s, 20 * s, 1, null,
            null, null, true, null, 10, 3.0 * s,
            new List<string> { "Nature Rock Path Round Small 1", "Nature Rock Path Round Small 2" },
            0.8, 1.2));
        list.Add(new StructureDefinition("scatter", "Flowers", -15 * s, -15 * s, 15 * s, 15 * s, 1, null,
            null, null, true, null, 12, 2.0 * s,
            new List<string> { "Nature Flower 3 Group", "Nature Flower 4 Group", "Nature Bush Common" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 5 * s) }));
        return list;
    }

    private static List<StructureDefinition> GenerateThroneRoom(string style, double s)
    {
        var list = new List<StructureDefinition>();
        list.Add(new StructureDefinition("house", "ThroneRoomWalls", -10 * s, -8 * s, 10 * s, 8 * s, 2, style));
        // Columns are scattered over a rectangle 2 units inside each side of the 20 by 16 room,
        // all drawn from a single asset name.
        list.Add(new StructureDefinition("scatter", "Columns", -8 * s, -6 * s, 8 * s, 6 * s, 1, null,
            null, null, true, null, 8, 3.0 * s,
            new List<string> { "Interior Column Round" },
            0.8, 1.2));
        return list;
    }

    private static List<StructureDefinition> GenerateMarketStreet(string style, double s)
    {
        var list = new List<StructureDefinition>();
        list.Add(new StructureDefinition("house", "ShopLeft", -12 * s, -6 * s, -6 * s, -1 * s, 1, style));
        list.Add(new StructureDefinition("house", "ShopRight", 6 * s, -6 * s, 12 * s, -1 * s, 1, style));
        list.Add(new StructureDefinition("house", "ShopBack", -12 * s, 1 * s, -6 * s, 6 * s, 1, style));
        // The props rectangle spans -4 to 4 on both axes, short of the shops, whose nearest x
        // edges are at -6 and 6; both sides scale alike, so the gap holds at any scale.
        list.Add(new StructureDefinition("scatter", "MarketProps", -4 * s, -4 * s, 4 * s, 4 * s, 1, null,
            null, null, true, null, 10, 1.5 * s,
            new List<string> { "Fantasy Barrel", "Fantasy Chest Wood", "Fantasy Bag", "Fantasy Anvil" },
            0.8, 1.2));
        return list;
    }

    private static List<StructureDefinition> GenerateSiegeCamp(string style, double s)
    {
        var list = new List<StructureDefinition>();
        list.Add(new StructureDefinition("scatter", "Tents", -15 * s, -10 * s, 15 * s, 10 * s, 1, null,
            null, null, true, null, 8, 4.0 * s,
            new List<string> { "Fantasy Chest Wood", "Fantasy Barrel", "Fantasy Crate Wooden" },
            0.8, 1.2));
        // The wall style is the literal "brick", so the style argument has no effect on this
        // entry. Its opening uses a different kind and trailing value than the castle's.
        list.Add(new StructureDefinition("wall", "SiegeWall", -8 * s, -12 * s, 8 * s, -12 * s, 1, "brick",
            new List<WallOpening> { new(0.5, "door_flat", 2) }));
        list.Add(new StructureDefinition("scatter", "Weapons", -10 * s, -8 * s, 10 * s, 8 * s, 1, null,
            null, null, true, null, 6, 3.0 * s,
            new List<string> { "Fantasy Sword Bronze", "Fantasy Shield Wooden", "Fantasy Dummy" },
            0.8, 1.2));
        return list;
    }

    private static List<StructureDefinition> GenerateGardenCourtyard(string style, double s)
    {
        var list = new List<StructureDefinition>();
        // The garden is a 20 by 20 courtyard. The hedge and flower scatters sit inside it at 16
        // and 14 units square, each with its own smaller exclusion at the origin.
        list.Add(new StructureDefinition("courtyard", "GardenWalls", -10 * s, -10 * s, 10 * s, 10 * s, 1, style));
        list.Add(new StructureDefinition("scatter", "Hedges", -8 * s, -8 * s, 8 * s, 8 * s, 1, null,
            null, null, true, null, 12, 2.0 * s,
            new List<string> { "Nature Bush Common", "Nature Bush Common Flowers" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 3 * s) }));
        list.Add(new StructureDefinition("scatter", "Flowers", -7 * s, -7 * s, 7 * s, 7 * s, 1, null,
            null, null, true, null, 8, 2.0 * s,
            new List<string> { "Nature Flower 3 Group", "Nature Flower 4 Single" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 2 * s) }));
        return list;
    }

    private static List<StructureDefinition> GenerateWatchtower(string style, double s)
    {
        var list = new List<StructureDefinition>();
        // Placed at the origin with equal start and end points. The rock exclusion zone below is
        // centred on the same point.
        list.Add(new StructureDefinition("tower", "Watchtower", 0, 0, 0, 0, 4, style, null, 3 * s));
        list.Add(new StructureDefinition("scatter", "Rocks", -10 * s, -10 * s, 10 * s, 10 * s, 1, null,
            null, null, true, null, 6, 3.0 * s,
            new List<string> { "Nature Rock Path Round Small 1" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 5 * s) }));
        return list;
    }

    private static List<StructureDefinition> GenerateBridgeCrossing(string style, double s)
    {
        var list = new List<StructureDefinition>();
        // The y values are literal zeros, which stay zero under any scale, so the bridge always
        // lies on the x axis from -8 * s to 8 * s. The rock exclusion at the origin is centred on
        // the bridge's midpoint.
        list.Add(new StructureDefinition("bridge", "Bridge", -8 * s, 0, 8 * s, 0, 1, style));
        list.Add(new StructureDefinition("scatter", "Rocks", -12 * s, -5 * s, 12 * s, 5 * s, 1, null,
            null, null, true, null, 8, 2.0 * s,
            new List<string> { "Nature Rock Path Round Small 1", "Nature Rock Path Round Small 2" },
            0.8, 1.2,
            new List<ExclusionZone> { new(0, 0, 6 * s) }));
        return list;
    }

    private static List<StructureDefinition> GenerateLevelCastleValley(string style, double s)
    {
        // Each tree exclusion zone below sits on a structure placed above. (-11, -11) is next to
        // the keep's footprint centre (-11, -11.5). (8, 1) falls between the first two village
        // houses (x 6..11, y -5..7). (0, 8) is near the third house's centre (0.5, 8), and (-1,
        // 13) is the bridge midpoint. The rock scatter reuses only the first two zones.
        var list = new List<StructureDefinition>();

        // Castle
        list.Add(new StructureDefinition("house", "Keep", -14 * s, -14 * s, -8 * s, -9 * s, 2, style));
        // KeepTower repeats the keep's corner (-14, -14) as a point placement.
        list.Add(new StructureDefinition("tower", "KeepTower", -14 * s, -14 * s, -14 * s, -14 * s, 3, style, null, 2.2 * s));
        list.Add(new StructureDefinition("wall", "KeepWall", -15 * s, -7 * s, -4 * s, -7 * s, 2, style,
            new List<WallOpening> { new(0.5, "door_round", 1) }));

        // Village
        list.Add(new StructureDefinition("house", "VillageHouse1", 6 * s, -5 * s, 11 * s, -1 * s, 1, style));
        list.Add(new StructureDefinition("house", "VillageHouse2", 6 * s, 3 * s, 11 * s, 7 * s, 1, style));
        list.Add(new StructureDefinition("house", "VillageHouse3", -2 * s, 6 * s, 3 * s, 10 * s, 1, style));

        // Bridge
        list.Add(new StructureDefinition("bridge", "ValleyBridge", -7 * s, 13 * s, 5 * s, 13 * s, 1, "stone"));

        // Trees
        list.Add(new StructureDefinition("scatter", "ValleyTrees", -22 * s, -22 * s, 22 * s, 22 * s, 1, null,
            null, null, true, null, 22, 4.0 * s,
            new List<string> { "Nature Common Tree 1", "Nature Common Tree 2", "Nature Pine 1", "Nature Pine 2" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(-11 * s, -11 * s, 7 * s),
                new(8 * s, 1 * s, 6 * s),
                new(0, 8 * s, 5 * s),
                new(-1 * s, 13 * s, 6 * s)
            }));

        // Rocks
        list.Add(new StructureDefinition("scatter", "ValleyRocks", -20 * s, -20 * s, 20 * s, 20 * s, 1, null,
            null, null, true, null, 8, 3.0 * s,
            new List<string> { "Nature Rock Medium 1", "Nature Rock Medium 2" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(-11 * s, -11 * s, 7 * s),
                new(8 * s, 1 * s, 6 * s)
            }));

        return list;
    }

    private static List<StructureDefinition> GenerateLevelForestOutpost(string style, double s)
    {
        // The tree zones surround the tower at the origin and the bridge midpoint (-5, 9), halfway
        // between x -11 and 1. Rocks and flowers exclude only smaller circles around the tower.
        var list = new List<StructureDefinition>();

        // Watchtower
        list.Add(new StructureDefinition("tower", "OutpostTower", 0, 0, 0, 0, 4, style, null, 2.5 * s));

        // Forest bridge
        list.Add(new StructureDefinition("bridge", "ForestBridge", -11 * s, 9 * s, 1 * s, 9 * s, 1, "stone"));

        // Forest trees
        list.Add(new StructureDefinition("scatter", "ForestTrees", -24 * s, -24 * s, 24 * s, 24 * s, 1, null,
            null, null, true, null, 34, 3.5 * s,
            new List<string> { "Nature Common Tree 1", "Nature Common Tree 3", "Nature Pine 1", "Nature Pine 3", "Nature Twisted Tree 1" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(0, 0, 6 * s),
                new(-5 * s, 9 * s, 6 * s)
            }));

        // Forest rocks
        list.Add(new StructureDefinition("scatter", "ForestRocks", -20 * s, -20 * s, 20 * s, 20 * s, 1, null,
            null, null, true, null, 10, 3.0 * s,
            new List<string> { "Nature Rock Medium 1", "Nature Rock Medium 3" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(0, 0, 5 * s)
            }));

        // Forest flowers
        list.Add(new StructureDefinition("scatter", "ForestFlowers", -18 * s, -18 * s, 18 * s, 18 * s, 1, null,
            null, null, true, null, 12, 2.0 * s,
            new List<string> { "Nature Flower 3 Group", "Nature Bush Common", "Nature Mushroom Common" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(0, 0, 4 * s)
            }));

        return list;
    }

    private static List<StructureDefinition> GenerateLevelMarketTown(string style, double s)
    {
        // The tree exclusion centres track the structures. (-11, -4) and (11, -4) are at the
        // middle of the two front shops (x -14..-8 and 8..14, y -7..-2). (-11, 4) is at the back
        // shop, (9, 6) is near the garden centre (9.5, 6.5), and (0, 0) covers the market props.
        // Every coordinate is scaled by the same s, so the match holds at any scale.
        var list = new List<StructureDefinition>();

        // Shops
        list.Add(new StructureDefinition("house", "TownShopLeft", -14 * s, -7 * s, -8 * s, -2 * s, 1, style));
        list.Add(new StructureDefinition("house", "TownShopRight", 8 * s, -7 * s, 14 * s, -2 * s, 1, style));
        list.Add(new StructureDefinition("house", "TownShopBack", -14 * s, 2 * s, -8 * s, 7 * s, 1, style));
        list.Add(new StructureDefinition("courtyard", "TownGarden", 5 * s, 2 * s, 14 * s, 11 * s, 1, style));

        // Market props
        list.Add(new StructureDefinition("scatter", "TownMarketProps", -5 * s, -5 * s, 4 * s, 4 * s, 1, null,
            null, null, true, null, 10, 1.6 * s,
            new List<string> { "Fantasy Stall Empty", "Fantasy Barrel", "Fantasy Crate Wooden", "Fantasy Chest Wood" },
            0.8, 1.2));

        // Trees
        list.Add(new StructureDefinition("scatter", "TownTrees", -22 * s, -22 * s, 22 * s, 22 * s, 1, null,
            null, null, true, null, 14, 4.0 * s,
            new List<string> { "Nature Common Tree 1", "Nature Common Tree 2" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(-11 * s, -4 * s, 6 * s),
                new(11 * s, -4 * s, 6 * s),
                new(-11 * s, 4 * s, 6 * s),
                new(9 * s, 6 * s, 7 * s),
                new(0, 0, 6 * s)
            }));

        return list;
    }

    private static List<StructureDefinition> GenerateLevelSiegeField(string style, double s)
    {
        // The first rock exclusion (0, -12) is the fort wall's midpoint, and its 16 * s value
        // exceeds the towers' 14 * s offset from it. The second, (0, 7), is near the tent area's
        // centre (0, 7.5).
        var list = new List<StructureDefinition>();

        // Enemy fortification
        list.Add(new StructureDefinition("wall", "FortWall", -14 * s, -12 * s, 14 * s, -12 * s, 2, "fortress",
            new List<WallOpening> { new(0.5, "door_round", 2) }));
        // Both towers repeat the wall's end points, so they stand at its two ends, and they use
        // "fortress" whatever style was passed.
        list.Add(new StructureDefinition("tower", "FortTowerLeft", -14 * s, -12 * s, -14 * s, -12 * s, 3, "fortress", null, 2.2 * s));
        list.Add(new StructureDefinition("tower", "FortTowerRight", 14 * s, -12 * s, 14 * s, -12 * s, 3, "fortress", null, 2.2 * s));

        // Besieging camp
        list.Add(new StructureDefinition("scatter", "SiegeTents", -12 * s, 2 * s, 12 * s, 13 * s, 1, null,
            null, null, true, null, 8, 4.0 * s,
            new List<string> { "Fantasy Crate Wooden", "Fantasy Barrel", "Fantasy Chest Wood" },
            0.8, 1.2));
        // The upper y bound is a literal 0, so this rectangle always ends on the x axis. At scale
        // 2 it spans x -20..20 and y -12..0, between the wall at y -24 and the tents, which start
        // at y 4.
        list.Add(new StructureDefinition("scatter", "SiegeWeapons", -10 * s, -6 * s, 10 * s, 0, 1, null,
            null, null, true, null, 6, 3.0 * s,
            new List<string> { "Fantasy Dummy", "Fantasy Weapon Stand", "Fantasy Anvil" },
            0.8, 1.2));

        // Field rocks
        list.Add(new StructureDefinition("scatter", "FieldRocks", -20 * s, -18 * s, 20 * s, 18 * s, 1, null,
            null, null, true, null, 8, 3.0 * s,
            new List<string> { "Nature Rock Medium 1", "Nature Rock Medium 2" },
            0.8, 1.2,
            new List<ExclusionZone>
            {
                new(0, -12 * s, 16 * s),
                new(0, 7 * s, 12 * s)
            }));

        return list;
    }
}
