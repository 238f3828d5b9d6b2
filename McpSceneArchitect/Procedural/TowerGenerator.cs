using System;
using System.Collections.Generic;

namespace MeldeTro.McpSceneArchitect.Procedural;

/// <summary>
/// Builds a square tower as one flat list of nodes. The list holds corner stacks, four walls from
/// WallGenerator, an optional roof with supports, and one slab per floor. Each story is one unit
/// tall, which matches the heights WallGenerator uses.
/// </summary>
public static class TowerGenerator
{
    /// <summary>
    /// Generates a defensive tower with walls, corners, roofing, door, and internal floors.
    /// </summary>
    /// <param name="centerX">Center X of the tower.</param>
    /// <param name="centerZ">Center Z of the tower.</param>
    /// <param name="size">Side length of the square tower.</param>
    /// <param name="floors">Number of floors / stories.</param>
    /// <param name="wallStyle">Visual style: "plaster", "brick", "wood", etc.</param>
    /// <param name="hasRoof">Include the roof and roof supports.</param>
    /// <param name="roofAsset">Roof top asset name.</param>
    /// <param name="hasDoor">Include entrance door.</param>
    /// <param name="baseName">Root prefix for all node names.</param>
    public static List<ProceduralNode> GenerateTower(
        double centerX, double centerZ,
        double size = 4.0,
        int floors = 3,
        string wallStyle = "plaster",
        bool hasRoof = true,
        string? roofAsset = null,
        bool hasDoor = true,
        string? baseName = null)
    {
        var nodes = new List<ProceduralNode>();
        string bName = baseName ?? "Tower";
        // Corners sit at centre ± halfSize, so size 4 gives a 4 × 4 footprint. Below size 0.1 the
        // walls come back empty, but corners, roof and slabs are still added.
        double halfSize = size / 2;

        // ─── Corner pieces (4 outer corners of the tower base) ──
        var corners = new[]
        {
            (x: centerX - halfSize, z: centerZ - halfSize, rotDeg: 0.0),
            (x: centerX + halfSize, z: centerZ - halfSize, rotDeg: 90.0),
            (x: centerX + halfSize, z: centerZ + halfSize, rotDeg: 180.0),
            (x: centerX - halfSize, z: centerZ + halfSize, rotDeg: 270.0),
        };

        // The corner asset is fixed and does not follow wallStyle. With floors = 3 this adds 12
        // corner nodes, and zero floors adds none.
        for (int c = 0; c < 4; c++)
        {
            var (cx, cz, rotDeg) = corners[c];
            for (int floor = 0; floor < floors; floor++)
            {
                double floorY = floor * 1.0;
                nodes.Add(new ProceduralNode(
                    $"{bName}_Corner{c}_F{floor}",
                    "Medieval Corner Exterior Brick",
                    cx, floorY, cz, rotDeg,
                    1.0, 1.0, 1.0));
            }
        }

        // ─── Wall segments (between corners) ──────────────────
        for (int w = 0; w < 4; w++)
        {
            var (x0, z0, _) = corners[w];
            // The modulo closes the square, so wall 3 runs from corner 3 back to corner 0.
            var (x1, z1, _) = corners[(w + 1) % 4];

            // First wall gets a door
            IReadOnlyList<WallOpening>? wallOpenings = null;
            // The door on wall 0 and the windows on walls 1 and 3 never land on the same wall.
            // Wall 2 gets no openings.
            if (w == 0 && hasDoor)
            {
                // Position 0.5 picks the middle segment. With size 4 that is round(0.5 × 3) = 2.
                wallOpenings = new List<WallOpening> { new(0.5, "door_round", 1) };
            }

            // Side walls get windows on towers with two or more floors
            if ((w == 1 || w == 3) && floors >= 2)
            {
                wallOpenings = new List<WallOpening> { new(0.5, "window_flat", 1) };
            }

            var segments = WallGenerator.GenerateWall(
                x0, z0, x1, z1,
                floors, wallStyle,
                wallOpenings,
                $"{bName}_Wall{w}");
            nodes.AddRange(segments);
        }

        // ─── Roof / Top cap ───────────────────────────────────
        if (hasRoof)
        {
            // topY equals floors, the same height WallGenerator uses for its top overhangs.
            double topY = floors * 1.0;
            // X and Z are scaled by size / 6, for example 0.667 for size 4. A custom roofAsset
            // gets the same factor.
            var roof = roofAsset ?? "Medieval Roof Round Tiles 6x6";
            nodes.Add(new ProceduralNode(
                bName + "_Roof",
                roof,
                centerX, topY + 1.0, centerZ,
                RotY: 0.0,
                ScaleX: size / 6.0, ScaleY: 1.0, ScaleZ: size / 6.0));

            // Top piece (overhang) at the middle of each wall
            for (int c = 0; c < 4; c++)
            {
                var (cx, cz, _) = corners[c];
                var (nx, nz, _) = corners[(c + 1) % 4];
                double midX = (cx + nx) / 2;
                double midZ = (cz + nz) / 2;
                // Yaw follows the wall direction as in WallGenerator. Walls 0 to 2 give 0°, 90°
                // and 180°, and wall 3 gives −90°.
                double angle = Math.Atan2(nz - cz, nx - cx) * 180.0 / Math.PI;
                // Brick and fortress get the brick overhang. Every other style, including unknown
                // ones, gets plaster.
                var overhangType = string.Equals(wallStyle, "brick", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(wallStyle, "fortress", StringComparison.OrdinalIgnoreCase)
                    ? "Medieval Overhang Uneven Brick Long"
                    : "Medieval Overhang Plaster Long";
                nodes.Add(new ProceduralNode(
                    $"{bName}_RoofSupport_{c}",
                    overhangType,
                    midX, topY, midZ, angle,
                    1.0, 1.0, 1.0));
            }
        }

        // ─── Interior floor slabs ─────────────────────────────
        for (int floor = 0; floor < floors; floor++)
        {
            double floorY = floor * 1.0;
            // Slabs sit half a unit below each story base and are scaled by size / 2, so size 4
            // gives 2.
            nodes.Add(new ProceduralNode(
                $"{bName}_Floor_{floor}",
                "Medieval Floor Brick",
                centerX, floorY - 0.5, centerZ, 0.0,
                size / 2, 1.0, size / 2));
        }

        return nodes;
    }
}
