/*
 * Produces well-spaced 2D points by Poisson-disk sampling. PoissonDiskRect grows points outward
 * from the rectangle's centre and uses a background grid to check spacing. PoissonDiskCircle runs
 * it on the bounding square and keeps only the points inside the circle. FilterExclusions then
 * drops points that fall within any circular zone.
 */
namespace MeldeTro.McpSceneArchitect.Procedural;

/// <summary>
/// Poisson-disk sampling for natural prop distribution.
/// </summary>
public static class ScatterAlgorithm
{
    /// <summary>
    /// Sample points within a rectangle using Poisson disk sampling.
    /// </summary>
    public static List<(double X, double Z)> PoissonDiskRect(
        double minX, double minZ, double maxX, double maxZ, double minDistance,
        int maxAttempts = 30, Random? rng = null)
    {
        // Without a caller-supplied generator a fixed seed of 42 is used, so identical arguments
        // yield identical points.
        rng ??= new Random(42);
        // With cells of minDistance/√2, a cell's diagonal equals minDistance, so each cell holds
        // at most one accepted point; for example, minDistance 2 gives cells of about 1.414, and a
        // 10-wide area gets ceil(7.07) = 8 columns.
        var cellSize = minDistance / Math.Sqrt(2);
        var gridW = (int)Math.Ceiling((maxX - minX) / cellSize);
        var gridH = (int)Math.Ceiling((maxZ - minZ) / cellSize);
        var grid = new (double X, double Z)?[gridW, gridH];
        var active = new List<(double X, double Z)>();
        var points = new List<(double X, double Z)>();

        // Seed
        var seed = ((minX + maxX) / 2, (minZ + maxZ) / 2);
        // The centre is always the first point returned; in a zero-width rectangle every candidate
        // fails the bounds test, so the result is the centre alone.
        active.Add(seed);
        points.Add(seed);
        var gx = (int)((seed.Item1 - minX) / cellSize);
        var gz = (int)((seed.Item2 - minZ) / cellSize);
        if (gx >= 0 && gx < gridW && gz >= 0 && gz < gridH)
            grid[gx, gz] = seed;

        while (active.Count > 0)
        {
            // Each round picks a random active point and tries up to maxAttempts candidates around
            // it; the first candidate that passes is accepted and becomes active, and a point that
            // yields none is retired, so the loop ends when no active point can grow.
            var idx = rng.Next(active.Count);
            var center = active[idx];
            var found = false;

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                var angle = rng.NextDouble() * 2 * Math.PI;
                // Candidates fall in a ring between minDistance and twice minDistance from the
                // chosen point.
                var radius = minDistance + rng.NextDouble() * minDistance;
                var nx = center.X + radius * Math.Cos(angle);
                var nz = center.Z + radius * Math.Sin(angle);

                if (nx < minX || nx >= maxX || nz < minZ || nz >= maxZ) continue;

                var cellX = (int)((nx - minX) / cellSize);
                var cellZ = (int)((nz - minZ) / cellSize);

                var tooClose = false;
                // Scanning two cells in each direction covers every cell that could hold a point
                // closer than minDistance.
                for (int dx = -2; dx <= 2 && !tooClose; dx++)
                {
                    for (int dz = -2; dz <= 2 && !tooClose; dz++)
                    {
                        var cx = cellX + dx;
                        var cz = cellZ + dz;
                        if (cx < 0 || cx >= gridW || cz < 0 || cz >= gridH) continue;
                        var existing = grid[cx, cz];
                        if (existing is null) continue;
                        var dist2 = (existing.Value.X - nx) * (existing.Value.X - nx) +
                                    (existing.Value.Z - nz) * (existing.Value.Z - nz);
                        if (dist2 < minDistance * minDistance)
                            tooClose = true;
                    }
                }

                if (!tooClose)
                {
                    points.Add((nx, nz));
                    active.Add((nx, nz));
                    if (cellX >= 0 && cellX < gridW && cellZ >= 0 && cellZ < gridH)
                        grid[cellX, cellZ] = (nx, nz);
                    found = true;
                    break;
                }
            }

            if (!found)
                active.RemoveAt(idx);
        }

        return points;
    }

    /// <summary>
    /// Sample points within a circle using Poisson disk sampling.
    /// </summary>
    public static List<(double X, double Z)> PoissonDiskCircle(
        double centerX, double centerZ, double radius, double minDistance,
        int maxAttempts = 30, Random? rng = null)
    {
        var rectPoints = PoissonDiskRect(
            centerX - radius, centerZ - radius, centerX + radius, centerZ + radius,
            minDistance, maxAttempts, rng);
        var r2 = radius * radius;
        // Points at exactly the radius are kept, and the centre seed always survives.
        return rectPoints.Where(p =>
            (p.X - centerX) * (p.X - centerX) + (p.Z - centerZ) * (p.Z - centerZ) <= r2
        ).ToList();
    }

    /// <summary>
    /// Filter out points inside exclusion zones.
    /// </summary>
    public static List<(double X, double Z)> FilterExclusions(
        List<(double X, double Z)> points, IReadOnlyList<ExclusionZone>? exclusions)
    {
        if (exclusions is null || exclusions.Count == 0)
            return points;

        // The distance test is strict, so a point exactly on a zone's edge stays; with no zones,
        // the input list itself is returned.
        return points.Where(p =>
        {
            foreach (var ex in exclusions)
            {
                var dx = p.X - ex.X;
                var dz = p.Z - ex.Z;
                if (dx * dx + dz * dz < ex.Radius * ex.Radius)
                    return false;
            }
            return true;
        }).ToList();
    }
}
