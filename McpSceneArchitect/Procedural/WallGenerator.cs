/*
 * Lays out a straight wall as rows of named asset nodes. It picks an asset set by style, splits
 * the wall into near unit-width segments, maps openings onto segment indices, then emits one node
 * per segment for each story and short overhang pieces along the top. GenerateCorner uses the same
 * style lookup to return a single corner node at base height. Style lookup ignores case, and any
 * unknown style falls back to the plaster set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldeTro.McpSceneArchitect.Procedural;

public static class WallGenerator
{
    /// <summary>
    /// This is the target width only; the real spacing is stretched or shrunk so that a whole
    /// number of segments exactly fills the wall length.
    /// </summary>
    private const double SegmentWidth = 1.0;
    private const double BaseHeight = 0.0;
    /// <summary>
    /// Story heights. Together they give story n a height of n, so each story is one unit tall.
    /// </summary>
    private const double Floor1Y = 1.0;
    private const double Floor2Y = 2.0;
    private const double TopY = 3.0;

    /// <summary>
    /// Only Straight is required. Selection code replaces a null door or window slot with Straight,
    /// and uses StraightL or StraightR only when they are non-null.
    /// </summary>
    private sealed record WallAssets(
        string Straight,
        string? StraightL,
        string? StraightR,
        string? Base,
        string? DoorFlat,
        string? DoorRound,
        string? WindowFlat,
        string? WindowSide,
        string? WoodGrid,
        string? Corner
    );

    /// <summary>
    /// Plaster is the only set with end pieces. It must stay present because every lookup falls
    /// back to it through the indexer, which would throw if the key were missing.
    /// </summary>
    private static readonly Dictionary<string, WallAssets> s_wallAssetSets = new(StringComparer.OrdinalIgnoreCase)
    {
        ["plaster"] = new WallAssets(
            Straight: "Medieval Wall Plaster Straight",
            StraightL: "Medieval Wall Plaster Straight L",
            StraightR: "Medieval Wall Plaster Straight R",
            Base: "Medieval Wall Plaster Straight Base",
            DoorFlat: "Medieval Wall Plaster Door Flat",
            DoorRound: "Medieval Wall Plaster Door Round",
            WindowFlat: "Medieval Wall Plaster Window Wide Flat",
            WindowSide: "Medieval Wall Plaster Window Thin Round",
            WoodGrid: "Medieval Wall Plaster Wood Grid",
            Corner: "Medieval Corner Exterior Brick"
        ),
        ["brick"] = new WallAssets(
            Straight: "Medieval Wall Uneven Brick Straight",
            StraightL: null,
            StraightR: null,
            Base: null,
            DoorFlat: "Medieval Wall Uneven Brick Door Flat",
            DoorRound: "Medieval Wall Uneven Brick Door Round",
            WindowFlat: "Medieval Wall Uneven Brick Window Wide Flat",
            WindowSide: "Medieval Wall Uneven Brick Window Thin Round",
            WoodGrid: null,
            Corner: "Medieval Corner Exterior Wide Brick"
        ),
        ["wood"] = new WallAssets(
            Straight: "Medieval Wall Plaster Wood Grid",
            StraightL: null,
            StraightR: null,
            Base: "Medieval Wall Plaster Straight Base",
            DoorFlat: "Medieval Wall Plaster Door Flat",
            DoorRound: "Medieval Wall Plaster Door Round",
            WindowFlat: "Medieval Wall Plaster Window Wide Flat",
            WindowSide: "Medieval Wall Plaster Window Thin Round",
            WoodGrid: "Medieval Wall Plaster Wood Grid",
            Corner: "Medieval Corner Exterior Wood"
        ),
        ["stone"] = new WallAssets(
            Straight: "Medieval Wall Plaster Straight",
            StraightL: null,
            StraightR: null,
            Base: null,
            DoorFlat: "Medieval Wall Plaster Door Flat",
            DoorRound: "Medieval Wall Plaster Door Round",
            WindowFlat: "Medieval Wall Plaster Window Wide Flat",
            WindowSide: "Medieval Wall Plaster Window Thin Round",
            WoodGrid: null,
            Corner: "Medieval Corner Exterior Brick"
        ),
        ["fortress"] = new WallAssets(
            Straight: "Medieval Wall Uneven Brick Straight",
            StraightL: null,
            StraightR: null,
            Base: null,
            DoorFlat: "Medieval Wall Uneven Brick Door Flat",
            DoorRound: "Medieval Wall Uneven Brick Door Round",
            WindowFlat: "Medieval Wall Uneven Brick Window Wide Flat",
            WindowSide: "Medieval Wall Uneven Brick Window Thin Round",
            WoodGrid: null,
            Corner: "Medieval Corner Exterior Wide Brick"
        )
    };

    /// <summary>
    /// Generates a straight wall using reusable wall segment assets.
    /// </summary>
    public static List<ProceduralNode> GenerateWall(
        double startX, double startZ,
        double endX, double endZ,
        int floors = 1,
        string wallStyle = "plaster",
        IReadOnlyList<WallOpening>? openings = null,
        string? baseName = null)
    {
        var result = new List<ProceduralNode>();
        var asset = s_wallAssetSets.GetValueOrDefault(wallStyle) ?? s_wallAssetSets["plaster"];

        double dx = endX - startX;
        double dz = endZ - startZ;
        double length = Math.Sqrt(dx * dx + dz * dz);
        // Walls shorter than 0.1 produce no nodes. This also keeps the unit-vector division below
        // away from a zero length.
        if (length < 0.1) return result;

        // Yaw is measured from +X toward +Z. A wall running along +Z gets 90 and one running along
        // -X gets 180.
        double yawDeg = Math.Atan2(dz, dx) * 180.0 / Math.PI;
        // Math.Round rounds halves to even. Length 4.4 gives 4 segments spaced 1.1 apart, length
        // 2.5 gives 2, and 0.3 rounds to 0, which Max lifts to 1.
        int segmentCount = Math.Max(1, (int)Math.Round(length / SegmentWidth));
        double spacing = length / segmentCount;

        // Unit vector along wall
        double ux = dx / length;
        double uz = dz / length;

        // Determine where openings place door/window meshes
        var openingPositionMap = new Dictionary<int, string>(); // segment index -> opening type
        if (openings != null)
        {
            foreach (var opening in openings)
            {
                // Position is a 0..1 fraction across the segment indices. With 4 segments, 0.5
                // maps to Round(1.5) = 2. A wide opening then spreads to higher indices.
                int segIdx = (int)Math.Round(opening.Position * (segmentCount - 1));
                for (int w = 0; w < opening.Width; w++)
                {
                    int idx = segIdx + w;
                    // Indices past either end are dropped. If openings overlap, the one listed
                    // later overwrites the earlier one.
                    if (idx >= 0 && idx < segmentCount)
                    {
                        openingPositionMap[idx] = opening.Type;
                    }
                }
            }
        }

        string bName = baseName ?? "Wall";

        // ─── Generate wall along endpoints per story ──────────
        for (int floor = 0; floor < floors; floor++)
        {
            // Floor 0 gives 0, floor 1 gives 1, and floor 4 gives 2 + 2·1 = 4.
            double floorY = floor == 0 ? BaseHeight :
                            floor == 1 ? Floor1Y : Floor2Y + (floor - 2) * (Floor2Y - Floor1Y);

            for (int i = 0; i < segmentCount; i++)
            {
                // Each segment is placed at its start point rather than its centre. The last one
                // sits at length − spacing, so no piece is placed at the end point itself.
                double x = startX + ux * i * spacing;
                double z = startZ + uz * i * spacing;

                string componentType;
                // An opening takes precedence over the end pieces. Door_round falls back to the
                // flat door and then to Straight, and any unrecognised opening type gets Straight.
                if (openingPositionMap.TryGetValue(i, out var openingType))
                {
                    componentType = openingType switch
                    {
                        "door_flat" => asset.DoorFlat ?? asset.Straight,
                        "door_round" => asset.DoorRound ?? asset.DoorFlat ?? asset.Straight,
                        "window_flat" => asset.WindowFlat ?? asset.Straight,
                        "window_side" => asset.WindowSide ?? asset.Straight,
                        _ => asset.Straight
                    };
                }
                else if (i == 0 && asset.StraightL != null)
                {
                    componentType = asset.StraightL;
                }
                else if (i == segmentCount - 1 && asset.StraightR != null)
                {
                    componentType = asset.StraightR;
                }
                else
                {
                    componentType = asset.Straight;
                }

                // The name combines the prefix, asset, story and index, so it is distinct within
                // one call.
                result.Add(new ProceduralNode(
                    $"{bName}_{componentType}_F{floor}_{i}",
                    componentType, x, floorY, z, yawDeg, 1.0, 1.0, 1.0));
            }
        }

        // ─── Add top overhang for the last floor ──────────────
        if (floors >= 1)
        {
            // This yields the same height as the story count: 1 → 1, 2 → 2, 4 → 3 + 1 = 4. The
            // overhang therefore sits on top of the last story. The guard above means a count of
            // zero or less adds no overhang.
            double topY = floors switch { 1 => Floor1Y, 2 => Floor2Y, _ => TopY + (floors - 3) * (Floor2Y - Floor1Y) };
            // Use half the segments for top overhang
            for (int i = 0; i < segmentCount; i++)
            {
                // Only even indices get an overhang. With 5 segments, pieces go at 0, 2 and 4.
                if (i % 2 != 0) continue; // skip every other segment for top
                double x = startX + ux * i * spacing;
                double z = startZ + uz * i * spacing;
                // This tests the raw style string rather than the resolved asset set. Brick and
                // fortress get uneven brick, while every other value, including unknown ones, gets
                // plaster.
                var overhangType = string.Equals(wallStyle, "brick", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(wallStyle, "fortress", StringComparison.OrdinalIgnoreCase)
                    ? "Medieval Overhang Uneven Brick Short"
                    : "Medieval Overhang Plaster Short";
                result.Add(new ProceduralNode(
                    $"{bName}_Top_{i}",
                    overhangType, x, topY, z, yawDeg, 1.0, 1.0, 1.0));
            }
        }

        return result;
    }

    /// <summary>
    /// Generates a corner piece at an intersection.
    /// </summary>
    public static ProceduralNode GenerateCorner(
        double x, double z,
        double rotationDeg,
        string wallStyle = "plaster",
        string? baseName = null)
    {
        // Uses the same fallback as GenerateWall, so an unknown style yields the plaster set's
        // corner asset.
        var asset = s_wallAssetSets.GetValueOrDefault(wallStyle) ?? s_wallAssetSets["plaster"];
        // The default name prints coordinates with no decimals, so x values of 1.6 and 2.4 both
        // appear as 2.
        return new ProceduralNode(
            baseName ?? $"Corner_{x:F0}_{z:F0}",
            asset.Corner, x, BaseHeight, z, rotationDeg, 1.0, 1.0, 1.0);
    }
}
