/*
 * Turns a list of structure definitions into a flat list of placement nodes, each with a name, an
 * asset reference, a position, a Y rotation and a per-axis scale. ExpandStructures hands each
 * definition to one expander chosen by its type. Walls, towers, and the wall parts of houses and
 * courtyards are delegated to WallGenerator and TowerGenerator. Scatter draws its points from
 * ScatterAlgorithm, and the other expanders place nodes directly from the definition's corner
 * coordinates. ToWriteSceneNodes then flattens the nodes into string-keyed dictionaries for a
 * scene-write request.
 */
using MeldeTro.McpSceneArchitect.Catalog;

namespace MeldeTro.McpSceneArchitect.Procedural;

/// <summary>
/// Expands high-level structure intents into concrete asset placements.
/// This is the core compiler logic: walls, scatter, towers etc -> catalog assets.
/// </summary>
public sealed class ProceduralEngine
{
    private readonly AssetCatalogCache _catalog;

    public ProceduralEngine(AssetCatalogCache catalog) => _catalog = catalog;

    /// <summary>
    /// Expand all structure definitions into ordered procedural nodes.
    /// </summary>
    public List<ProceduralNode> ExpandStructures(IReadOnlyList<StructureDefinition> structures)
    {
        var nodes = new List<ProceduralNode>();
        foreach (var structure in structures)
        {
            // The type is matched after lowercasing, so "Wall" and "WALL" both reach ExpandWall;
            // an unrecognised type adds no nodes and raises no error. Output keeps input order,
            // with each structure's nodes appended as one block.
            List<ProceduralNode> expanded = structure.Type.ToLowerInvariant() switch
            {
                "wall"      => ExpandWall(structure),
                "tower"     => ExpandTower(structure),
                "scatter"   => ExpandScatter(structure),
                "house"     => ExpandHouse(structure),
                "bridge"    => ExpandBridge(structure),
                "gatehouse" => ExpandGatehouse(structure),
                "courtyard" => ExpandCourtyard(structure),
                _           => new List<ProceduralNode>()
            };
            nodes.AddRange(expanded);
        }
        return nodes;
    }

    private static List<ProceduralNode> ExpandWall(StructureDefinition def)
    {
        // Without a style the wall is built as "plaster"; the openings and the name pass through
        // unchanged.
        var style = def.WallStyle ?? "plaster";
        return WallGenerator.GenerateWall(
            def.StartX, def.StartZ,
            def.EndX, def.EndZ,
            def.Height,
            style,
            def.Openings,
            def.Name);
    }

    private static List<ProceduralNode> ExpandTower(StructureDefinition def)
    {
        // The tower is centred on the midpoint of the two corners, and its size is twice the
        // radius, so the default radius of 4 gives a size of 8; Height is the floor count and a
        // door is always requested.
        var radius = def.Radius ?? 4;
        return TowerGenerator.GenerateTower(
            centerX: (def.StartX + def.EndX) / 2,
            centerZ: (def.StartZ + def.EndZ) / 2,
            size: radius * 2,
            floors: def.Height,
            wallStyle: def.WallStyle ?? "plaster",
            hasRoof: def.HasRoof,
            roofAsset: def.RoofAsset,
            hasDoor: true,
            baseName: def.Name);
    }

    private List<ProceduralNode> ExpandScatter(StructureDefinition def)
    {
        var nodes = new List<ProceduralNode>();
        // A missing or empty asset set falls back to a single tree asset, so every point still
        // gets an asset.
        var assets = def.AssetSet is { Count: > 0 } ? def.AssetSet : new List<string> { "Nature Common Tree 1" };
        // One generator, seeded from the name's hash code, drives both the point sampling and the
        // per-point asset, scale and rotation draws, so reordering these calls changes every
        // result.
        var rng = new Random(def.Name.GetHashCode());

        // Compute area
        var minX = Math.Min(def.StartX, def.EndX);
        var maxX = Math.Max(def.StartX, def.EndX);
        var minZ = Math.Min(def.StartZ, def.EndZ);
        var maxZ = Math.Max(def.StartZ, def.EndZ);

        // Generate Poisson-disk points
        var points = ScatterAlgorithm.PoissonDiskRect(minX, minZ, maxX, maxZ, def.MinSpacing, rng: rng);

        // Filter exclusion zones
        points = ScatterAlgorithm.FilterExclusions(points, def.Exclusions);

        // Limit count
        if (points.Count > def.Count)
            points = points.Take(def.Count).ToList();

        // Trimming keeps the first Count points in generation order, which starts at the
        // rectangle's centre, not a random subset; each kept point becomes a node at ground level
        // (Y 0), named with its index.
        for (int i = 0; i < points.Count; i++)
        {
            var (x, z) = points[i];
            var asset = assets[rng.Next(assets.Count)];
            // Scale is the same on all three axes and lies in [MinScale, MaxScale); for example,
            // 0.8 and 1.2 with a draw of 0.5 give 1.0.
            var scale = def.MinScale + rng.NextDouble() * (def.MaxScale - def.MinScale);
            var rotY = rng.NextDouble() * 360;

            nodes.Add(new ProceduralNode(
                $"{def.Name}_{i}",
                asset,
                x, 0, z,
                rotY,
                scale, scale, scale));
        }

        return nodes;
    }

    /// <summary>
    /// House: walls + door + window, optional roof, floor.
    /// </summary>
    private static List<ProceduralNode> ExpandHouse(StructureDefinition def)
    {
        var nodes = new List<ProceduralNode>();
        var prefix = def.Name;

        // Interpret StartX/Z as top-left, EndX/Z as bottom-right
        var w = Math.Abs(def.EndX - def.StartX);
        var d = Math.Abs(def.EndZ - def.StartZ);
        // A side shorter than 2 becomes 4, and the far edges are rebuilt from the lower corner, so
        // (0,0) to (1,6) becomes a 4 by 6 house spanning X 0..4 and Z 0..6.
        if (w < 2) w = 4;
        if (d < 2) d = 4;
        var minX = Math.Min(def.StartX, def.EndX);
        var maxX = minX + w;
        var minZ = Math.Min(def.StartZ, def.EndZ);
        var maxZ = minZ + d;

        var height = Math.Max(1, def.Height);
        // The front wall at minZ gets a centred door, the back wall at maxZ is solid, and the side
        // walls along minX and maxX each get a centred window.
        var style  = def.WallStyle ?? "plaster";

        // 4 walls: door on the front, windows on the sides
        nodes.AddRange(WallGenerator.GenerateWall(
            minX, minZ, maxX, minZ, height, style,
            new List<WallOpening>
            {
                new(0.5, "door_round", 1)
            }, prefix + "_FrontWall"));

        nodes.AddRange(WallGenerator.GenerateWall(
            minX, maxZ, maxX, maxZ, height, style,
            null, prefix + "_BackWall"));

        nodes.AddRange(WallGenerator.GenerateWall(
            minX, minZ, minX, maxZ, height, style,
            height >= 1
                ? new List<WallOpening> { new(0.5, "window_flat", 1) }
                : null,
            prefix + "_LeftWall"));

        nodes.AddRange(WallGenerator.GenerateWall(
            maxX, minZ, maxX, maxZ, height, style,
            height >= 1
                ? new List<WallOpening> { new(0.5, "window_flat", 1) }
                : null,
            prefix + "_RightWall"));

        // Roof
        if (def.HasRoof)
        {
            // The roof sits half a unit above the wall top and is scaled by the longer side over
            // 8, so the 4 by 6 house gets 0.75 on X and Z, with Y kept at 1.
            var roofY = height * 1.0;
            var cx    = (minX + maxX) / 2;
            var cz    = (minZ + maxZ) / 2;
            var roofAsset = def.RoofAsset ?? "Medieval Roof Round Tiles 6x8";
            var scale     = Math.Max(w, d) / 8.0;

            nodes.Add(new ProceduralNode(
                prefix + "_Roof", roofAsset,
                cx, roofY + 0.5, cz, 0,
                scale, 1.0, scale));

            // Overhangs (trim) around all eaves
            var overhangType = string.Equals(style, "brick", StringComparison.OrdinalIgnoreCase)
                || string.Equals(style, "fortress", StringComparison.OrdinalIgnoreCase)
                ? "Medieval Overhang Uneven Brick Long"
                : "Medieval Overhang Plaster Long";
            
            // Each trim piece sits at the midpoint of one edge at wall-top height, turned 0, 180,
            // 270 or 90 degrees; brick and fortress styles, matched case-insensitively, get brick
            // trim and every other style gets plaster.
            nodes.Add(new ProceduralNode(prefix + "_Overhang_Front", overhangType, cx, roofY, minZ, 0, 1.0, 1.0, 1.0));
            nodes.Add(new ProceduralNode(prefix + "_Overhang_Back", overhangType, cx, roofY, maxZ, 180, 1.0, 1.0, 1.0));
            nodes.Add(new ProceduralNode(prefix + "_Overhang_Left", overhangType, minX, roofY, cz, 270, 1.0, 1.0, 1.0));
            nodes.Add(new ProceduralNode(prefix + "_Overhang_Right", overhangType, maxX, roofY, cz, 90, 1.0, 1.0, 1.0));
        }

        // Floor, slightly below ground, covering the footprint
        nodes.Add(new ProceduralNode(
            prefix + "_Floor", "Floor_WoodDark",
            (minX + maxX) / 2, -0.5, (minZ + maxZ) / 2,
            0, w / 2.0, 1.0, d / 2.0));

        // The floor is added with or without a roof and is scaled to half the width and depth, so
        // the 4 by 6 house gets 2 by 3.
        return nodes;
    }

    /// <summary>
    /// Bridge: deck + side railings between two points.
    /// </summary>
    private static List<ProceduralNode> ExpandBridge(StructureDefinition def)
    {
        var nodes = new List<ProceduralNode>();
        var prefix = def.Name;
        var style = def.WallStyle ?? "stone";

        var minX = Math.Min(def.StartX, def.EndX);
        var maxX = Math.Max(def.StartX, def.EndX);
        var minZ = Math.Min(def.StartZ, def.EndZ);
        var maxZ = Math.Max(def.StartZ, def.EndZ);

        // The longer span sets the length, and a length below 2 becomes 4 while the lower corner
        // stays fixed, so a bridge whose corners coincide runs 4 units from that corner.
        var length = Math.Max(maxX - minX, maxZ - minZ);
        if (length < 2) length = 4;

        // Determine if bridge runs X or Z
        var runsX = (maxX - minX) >= (maxZ - minZ);
        var cx = (minX + maxX) / 2;
        var cz = (minZ + maxZ) / 2;
        // Equal spans count as running along X; a bridge running along Z turns every piece 90
        // degrees and keeps it on the centre X line.
        var rotY = runsX ? 0d : 90d;

        // Deck segments along the bridge
        var segments = Math.Max(2, (int)Math.Round(length));
        // Segments are about one unit long, with at least two, and each is stretched to step on
        // its Z scale; a length of 5 gives 5 segments with a step of 1.
        var step = length / segments;

        for (int s = 0; s < segments; s++)
        {
            // Each segment is placed at its centre, so a length of 5 puts them at 0.5, 1.5 … 4.5
            // from the lower corner.
            var t = (s + 0.5) / segments; // 0..1
            var x = runsX ? minX + t * length : cx;
            var z = runsX ? cz : minZ + t * length;

            nodes.Add(new ProceduralNode($"{prefix}_Deck_{s}",
                "Medieval Floor Brick",
                x, 0.5, z, rotY, 1.5, 1.0, step));
        }

        var pillarAsset = style == "stone" ? "Medieval Wall Plaster Straight" : "Medieval Wall Plaster Straight";
        // Pillars at start and end
        nodes.Add(new ProceduralNode(prefix + "_Pillar_Start",
            pillarAsset, runsX ? minX : cx, 0, runsX ? cz : minZ, rotY, 1.5, 1.5, 1.5));
        // The pillars sit at the two original corners on the centre line, even when the length was
        // stretched to 4.
        nodes.Add(new ProceduralNode(prefix + "_Pillar_End",
            pillarAsset, runsX ? maxX : cx, 0, runsX ? cz : maxZ, rotY, 1.5, 1.5, 1.5));

        // Railings: metal fence pairs along the length
        for (int s = 0; s < segments; s += 2) // every other segment
        {
            var t = (s + 0.5) / segments;
            var x = runsX ? minX + t * length : cx;
            var z = runsX ? cz : minZ + t * length;
            // Only even-numbered segments get railings, so 5 segments get rails at 0, 2 and 4;
            // each pair is offset 0.8 to either side across the run, at Y 1.
            var railOffset = 0.8;
            nodes.Add(new ProceduralNode($"{prefix}_Rail_L_{s}",
                "Prop_MetalFence_Ornament",
                runsX ? x : x - railOffset, 1.0, runsX ? z - railOffset : z, rotY, 1, 1, 1));
            nodes.Add(new ProceduralNode($"{prefix}_Rail_R_{s}",
                "Prop_MetalFence_Ornament",
                runsX ? x : x + railOffset, 1.0, runsX ? z + railOffset : z, rotY, 1, 1, 1));
        }

        return nodes;
    }

    /// <summary>
    /// Gatehouse: two towers + passage between them.
    /// </summary>
    private static List<ProceduralNode> ExpandGatehouse(StructureDefinition def)
    {
        var nodes = new List<ProceduralNode>();
        var prefix = def.Name;
        var style = def.WallStyle ?? "plaster";
        // The default radius is 3; the towers sit that far either side of the midpoint along X
        // only, whatever direction the corners span.
        var radius = def.Radius ?? 3;
        var cx = (def.StartX + def.EndX) / 2;
        var cz = (def.StartZ + def.EndZ) / 2;

        var tower1X = cx - radius;
        var tower2X = cx + radius;

        // Towers on either side
        nodes.AddRange(TowerGenerator.GenerateTower(tower1X, cz, radius, def.Height, style, def.HasRoof, null, true, prefix + "_TowerL"));
        // Both towers get Height floors and share the roof flag, with no roof asset passed.
        nodes.AddRange(TowerGenerator.GenerateTower(tower2X, cz, radius, def.Height, style, def.HasRoof, null, true, prefix + "_TowerR"));

        // Stacked passage blocks between them (door arch at ground level)
        for (int i = 0; i < def.Height; i++)
        {
            // One passage block is added per floor, stacked at Y equal to the floor index, and the
            // ground block is a round-door wall; a Height of 0 gives no blocks.
            var archType = i == 0 ? "Medieval Wall Plaster Door Round" : "Medieval Wall Plaster Straight";
            nodes.Add(new ProceduralNode($"{prefix}_Arch_F{i}",
                archType,
                cx, i, cz, 0, 1, 1, 1));
        }

        // Overhang between towers
        var roofY      = def.Height;
        // The overhang sits at Y equal to Height, and its X scale of overhangW / 2 equals the
        // radius (3 by default); its material follows the same brick/fortress rule as houses.
        var overhangW  = radius * 2;
        var overhangType = string.Equals(style, "brick", StringComparison.OrdinalIgnoreCase)
            || string.Equals(style, "fortress", StringComparison.OrdinalIgnoreCase)
            ? "Medieval Overhang Uneven Brick Long"
            : "Medieval Overhang Plaster Long";
        nodes.Add(new ProceduralNode(prefix + "_Overhang", overhangType,
            cx, roofY, cz, 0, overhangW / 2, 1, 1));

        return nodes;
    }

    /// <summary>
    /// Courtyard: perimeter walls + internal floor area.
    /// </summary>
    private static List<ProceduralNode> ExpandCourtyard(StructureDefinition def)
    {
        var nodes = new List<ProceduralNode>();
        var prefix = def.Name;
        var style = def.WallStyle ?? "plaster";

        var minX = Math.Min(def.StartX, def.EndX);
        var maxX = Math.Max(def.StartX, def.EndX);
        var minZ = Math.Min(def.StartZ, def.EndZ);
        var maxZ = Math.Max(def.StartZ, def.EndZ);

        var w = maxX - minX;
        var d = maxZ - minZ;
        // A side shorter than 3 becomes 6 and the far edges are rebuilt from the lower corner, so
        // (0,0) to (2,10) grows to X 0..6, Z 0..10.
        if (w < 3) w = 6;
        if (d < 3) d = 6;

        maxX = minX + w;
        maxZ = minZ + d;

        // 4 perimeter walls
        nodes.AddRange(WallGenerator.GenerateWall(
            minX, minZ, maxX, minZ, def.Height, style,
            new List<WallOpening> { new(0.5, "door_round", 1) },
            prefix + "_SouthWall"));
        // Only the south wall at minZ has an opening, a centred round door; all four walls use
        // Height as given, with no clamping.
        nodes.AddRange(WallGenerator.GenerateWall(
            minX, maxZ, maxX, maxZ, def.Height, style,
            null, prefix + "_NorthWall"));
        nodes.AddRange(WallGenerator.GenerateWall(
            minX, minZ, minX, maxZ, def.Height, style,
            null, prefix + "_WestWall"));
        nodes.AddRange(WallGenerator.GenerateWall(
            maxX, minZ, maxX, maxZ, def.Height, style,
            null, prefix + "_EastWall"));

        // Floor
        var cx = (minX + maxX) / 2;
        var cz = (minZ + maxZ) / 2;
        // The floor scale is half the extent, 3 by 5 in the example above.
        nodes.Add(new ProceduralNode(prefix + "_Floor",
            "Medieval Floor Brick",
            cx, -0.5, cz, 0, w / 2.0, 1.0, d / 2.0));

        // Central well
        nodes.Add(new ProceduralNode(prefix + "_Well",
            "Prop_Crate", cx, 0, cz, 0, 1.5, 1.0, 1.5));

        return nodes;
    }

    /// <summary>
    /// Map procedural nodes to the WriteSceneRequestDto node shape.
    /// </summary>
    public static List<Dictionary<string, object?>> ToWriteSceneNodes(List<ProceduralNode> nodes)
    {
        // Each node becomes one dictionary with fixed keys, all marked "SceneObject"; the values
        // are copied as they are and list order is kept.
        return nodes.Select(n => new Dictionary<string, object?>
        {
            ["name"]           = n.Name,
            ["kind"]           = "SceneObject",
            ["assetReference"] = n.AssetReference,
            ["posX"]           = n.PosX,
            ["posY"]           = n.PosY,
            ["posZ"]           = n.PosZ,
            ["rotY"]           = n.RotY,
            ["scaleX"]         = n.ScaleX,
            ["scaleY"]         = n.ScaleY,
            ["scaleZ"]         = n.ScaleZ,
        }).ToList();
    }
}
