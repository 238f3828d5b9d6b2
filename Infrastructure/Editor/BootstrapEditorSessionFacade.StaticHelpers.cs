/*
 * Helpers for a partial editor session facade that turn domain projects into saved documents and
 * back, render a placeholder SVG thumbnail for a panel, find where an asset is used, and work out
 * which files on disk belong to an asset so they can be deleted. Asset file discovery starts at
 * the primary path. It adds a sidecar, an optimized copy and, for glTF files, the resources that
 * the JSON's uri values point to, and drops any path that resolves outside the project root. Clone
 * and map helpers copy compositions, cameras and settings field by field. Copied lists become new
 * instances, so edits to a copy do not reach the source lists.
 */
using System.Text;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// One recent-projects store per facade instance, created when the facade is constructed.
    /// </summary>
    private readonly BootstrapRecentProjectsStore _recentProjectsStore = new();

    /// <summary>
    /// Gives an empty scene one key light and selects it; a scene that already has nodes is left
    /// unchanged.
    /// </summary>
    private static void SeedScene(PanelScene scene)
    {
        // Any existing node skips seeding, so calling this again on a seeded scene adds no second
        // light.
        if (scene.Nodes.Count > 0)
        {
            return;
        }

        // The id is a fixed literal, so every seeded scene gets a light with the same node id.
        var lightId = new SceneNodeId(Guid.Parse("dddddddd-dddd-dddd-dddd-dddddddddddd"));
        var lightNode = new SceneNode(
            id: lightId,
            name: "Key Light",
            kind: SceneNodeKind.Light,
            transform: new Transform3D(
                position: new Vector3Value(1.5f, 3.2f, 1.5f),
                rotation: QuaternionValue.Identity,
                scale: Vector3Value.One),
            lightSettings: SceneLightSettings.CreateDefault());

        scene.AddNode(lightNode);
        // The new light becomes the selection, so the scene opens with one node selected.
        scene.SelectNodes([lightNode.Id]);
    }

    /// <summary>
    /// Maps the project to its document form. Pages are sorted by Order, and each page's panels are
    /// sorted by their own Order, so the saved document follows display order rather than list
    /// order.
    /// </summary>
    private static ProjectDocument MapProjectDocument(
        ComicProject project,
        string rootDirectory) =>
        new(
            ProjectId: project.Id,
            Name: project.Name,
            Author: project.Author,
            RootDirectory: rootDirectory,
            FormatVersion: project.FormatVersion,
            CreatedAtUtc: project.CreatedAtUtc,
            UpdatedAtUtc: project.UpdatedAtUtc,
            Pages: project.Pages
                .OrderBy(page => page.Order)
                .Select(page => new ProjectPageDocument(
                    PageId: page.Id,
                    Title: page.Title,
                    Order: page.Order,
                    Panels: page.Panels
                        .OrderBy(panel => panel.Order)
                        .Select(panel => new ProjectPanelDocument(
                            PanelId: panel.Id,
                            SceneId: panel.SceneId,
                            Title: panel.Title,
                            Order: panel.Order,
                            Bounds: new PanelBoundsDocument(
                                panel.Bounds.X,
                                panel.Bounds.Y,
                                panel.Bounds.Width,
                                panel.Bounds.Height),
                            Framing: new PanelFramingDocument(
                                panel.Framing.Zoom,
                                panel.Framing.FocusX,
                                panel.Framing.FocusY),
                            SceneDocumentPath: $"Pages/page{page.Order + 1:000}/scene{panel.Order + 1:000}.scene.json",
                            ThumbnailPath: panel.ThumbnailPath,
                            PresentationMode: panel.Scene.Composition.PresentationMode.ToString(),
                            IsReusableTemplate: panel.Scene.Composition.IsReusableTemplate,
                            ReusableTemplateName: panel.Scene.Composition.ReusableTemplateName))
                        .ToList()))
                .ToList());

    /// <summary>
    /// Builds a fixed 512x512 SVG card that shows the panel title, project name, page and scene id,
    /// node and selection counts, and composition values. The output also holds the current UTC
    /// time, so two calls seldom return identical text.
    /// </summary>
    private static string BuildPlaceholderThumbnailSvg(
        SessionState session,
        ComicPage page,
        ComicPanel panel)
    {
        var sceneNodeCount = panel.Scene.Nodes.Count;
        var selectedNodeCount = panel.Scene.SelectedNodeIds.Count;
        // Every piece of dynamic text goes through EscapeSvg before it is put into markup, so
        // titles containing < or & cannot break the SVG.
        var safePanelTitle = EscapeSvg(panel.Title);
        var safeProjectName = EscapeSvg(session.Project.Name);
        var safePageInfo = EscapeSvg($"{page.Title} | Escena {panel.SceneId}");
        var safeSceneStats = EscapeSvg($"Nodos {sceneNodeCount} | Seleccion {selectedNodeCount}");
        var composition = panel.Scene.Composition;
        var safeCompositionInfo = EscapeSvg(
            $"Zoom {composition.Zoom:0.00} | Rot {composition.Rotation:0} | Dist {composition.Distance:0.0}");
        var safeTimestamp = EscapeSvg($"Render {DateTimeOffset.UtcNow:HH:mm:ss}");
        // Null when the panel has no usable image background; the image block below is then
        // skipped and only the gradient shows.
        var backgroundHref = ResolveThumbnailBackgroundHref(session, panel.Scene.Composition.BackgroundAssetId);
        var builder = new StringBuilder();
        builder.AppendLine("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"512\" height=\"512\" viewBox=\"0 0 512 512\">");
        builder.AppendLine("  <defs>");
        builder.AppendLine("    <linearGradient id=\"bg\" x1=\"0\" y1=\"0\" x2=\"1\" y2=\"1\">");
        builder.AppendLine("      <stop offset=\"0%\" stop-color=\"#1f2530\" />");
        builder.AppendLine("      <stop offset=\"100%\" stop-color=\"#10141b\" />");
        builder.AppendLine("    </linearGradient>");
        builder.AppendLine("  </defs>");
        builder.AppendLine("  <rect width=\"512\" height=\"512\" rx=\"28\" fill=\"url(#bg)\" />");
        // The background image fills a 456x250 band and is cropped to fill it ("slice"). A
        // translucent dark rect is drawn over it so the text stays readable.
        if (!string.IsNullOrWhiteSpace(backgroundHref))
        {
            builder.AppendLine($"  <image href=\"{EscapeSvg(backgroundHref)}\" x=\"28\" y=\"92\" width=\"456\" height=\"250\" preserveAspectRatio=\"xMidYMid slice\" opacity=\"0.92\" />");
            builder.AppendLine("  <rect x=\"28\" y=\"92\" width=\"456\" height=\"250\" fill=\"#10141b\" fill-opacity=\"0.32\" />");
        }
        // The dashed border and the text that follows are appended after the image, so they are
        // painted on top of it.
        builder.AppendLine("  <rect x=\"28\" y=\"28\" width=\"456\" height=\"456\" rx=\"24\" fill=\"none\" stroke=\"#4a89ff\" stroke-width=\"4\" stroke-dasharray=\"18 10\" />");
        builder.AppendLine("  <text x=\"42\" y=\"72\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"22\" font-weight=\"700\" fill=\"#7cc7ff\">MeldeTro</text>");
        builder.AppendLine("  <text x=\"42\" y=\"138\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"34\" font-weight=\"700\" fill=\"#f3f7fb\">" + safePanelTitle + "</text>");
        builder.AppendLine("  <text x=\"42\" y=\"184\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"18\" fill=\"#aab9ca\">" + safeProjectName + "</text>");
        builder.AppendLine("  <text x=\"42\" y=\"222\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"16\" fill=\"#8f9eb0\">" + safePageInfo + "</text>");
        builder.AppendLine("  <rect x=\"42\" y=\"346\" width=\"428\" height=\"76\" rx=\"20\" fill=\"#141922\" stroke=\"#2a3647\" />");
        builder.AppendLine("  <circle cx=\"112\" cy=\"394\" r=\"18\" fill=\"#2d77ff\" opacity=\"0.85\" />");
        builder.AppendLine("  <rect x=\"146\" y=\"380\" width=\"214\" height=\"12\" rx=\"6\" fill=\"#7cc7ff\" opacity=\"0.72\" />");
        builder.AppendLine("  <rect x=\"146\" y=\"402\" width=\"154\" height=\"10\" rx=\"5\" fill=\"#aab9ca\" opacity=\"0.52\" />");
        builder.AppendLine("  <text x=\"42\" y=\"452\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"18\" fill=\"#d8e0ea\">" + safeSceneStats + "</text>");
        builder.AppendLine("  <text x=\"42\" y=\"476\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"14\" fill=\"#8f9eb0\">" + safeCompositionInfo + "</text>");
        builder.AppendLine("  <text x=\"360\" y=\"476\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"14\" fill=\"#7cc7ff\">" + safeTimestamp + "</text>");
        builder.AppendLine("</svg>");
        return builder.ToString();
    }

    /// <summary>
    /// Returns an SVG href for the panel's background asset, or null when there is no id, no
    /// catalog entry, no primary file, or a format that is not a listed image type.
    /// </summary>
    private static string? ResolveThumbnailBackgroundHref(SessionState session, AssetId? backgroundAssetId)
    {
        if (!backgroundAssetId.HasValue)
        {
            return null;
        }

        // Matches by asset id in the session catalog; only the first match is used.
        var backgroundAsset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == backgroundAssetId.Value);
        if (backgroundAsset is null || string.IsNullOrWhiteSpace(backgroundAsset.PrimaryFilePath))
        {
            return null;
        }

        // A null format becomes an empty string, which fails the check below and returns null.
        var format = backgroundAsset.Format?.ToUpperInvariant() ?? string.Empty;
        // The comparison runs on the upper-cased format, so "png", "Jpeg" and "svg" are all
        // accepted.
        if (format is not ("PNG" or "JPG" or "JPEG" or "WEBP" or "SVG"))
        {
            return null;
        }

        // Backslashes become forward slashes and "../" is prefixed, so "Assets\bg.png" yields
        // "../Assets/bg.png", a path relative to the parent of the folder the SVG is read from.
        return "../" + backgroundAsset.PrimaryFilePath.Replace('\\', '/');
    }

    /// <summary>
    /// Ampersand is replaced first; doing it later would turn the ampersands of the entities
    /// already produced into "&amp;amp;". Example: "A&amp;B&lt;" becomes "A&amp;amp;B&amp;lt;".
    /// </summary>
    private static string EscapeSvg(string value) =>
        value.Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;")
            .Replace("'", "&apos;");

    /// <summary>
    /// Walks pages, then panels, in Order, and returns a message for the first place the asset is
    /// used, or null if it is not used anywhere in the project.
    /// </summary>
    private static string? FindAssetUsage(ComicProject project, AssetId assetId)
    {
        foreach (var page in project.Pages.OrderBy(page => page.Order))
        {
            foreach (var panel in page.Panels.OrderBy(panel => panel.Order))
            {
                // The panel's background is checked before its nodes, so an asset used both ways
                // is reported as a background.
                if (panel.Scene.Composition.BackgroundAssetId == assetId)
                {
                    return $"El asset esta usado como fondo en {page.Title} / {panel.Title}.";
                }

                // Each node is checked for use as an inserted asset, then as a pose, then as an
                // animation, and the first hit in that order is reported.
                foreach (var node in panel.Scene.Nodes)
                {
                    if (node.AssetReference?.AssetId == assetId)
                    {
                        return $"El asset esta insertado en escena como nodo '{node.Name}' en {page.Title} / {panel.Title}.";
                    }

                    if (node.PoseAssetId == assetId)
                    {
                        return $"El asset esta aplicado como pose al nodo '{node.Name}' en {page.Title} / {panel.Title}.";
                    }

                    if (node.AnimationAssetId == assetId)
                    {
                        return $"El asset esta aplicado como animacion al nodo '{node.Name}' en {page.Title} / {panel.Title}.";
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Lazily yields the absolute paths of files that belong to an asset: the primary file, its
    /// ".asset.json" sidecar, the optimized file and glTF companions. Nothing runs until the result
    /// is enumerated.
    /// </summary>
    private static IEnumerable<string> EnumerateOwnedAssetFiles(
        string projectRoot,
        AssetCatalogItem asset)
    {
        var primaryPath = ResolveProjectFilePath(projectRoot, asset.PrimaryFilePath);
        // An empty primary path, or one that resolves outside the project root, ends the sequence
        // at once, so the other files are not considered either.
        if (primaryPath is null)
        {
            yield break;
        }

        if (!IsWithinDirectory(projectRoot, primaryPath))
        {
            yield break;
        }

        // Case-insensitive de-duplication, so an optimized path or companion that differs from the
        // primary only in letter case is yielded once.
        var yielded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The primary path is yielded whether or not the file exists; only the sidecar and
        // companions are checked with File.Exists.
        if (yielded.Add(primaryPath))
        {
            yield return primaryPath;
        }

        // The sidecar name appends to the full primary name: "model.gltf" gives
        // "model.gltf.asset.json".
        var sidecarPath = primaryPath + ".asset.json";
        if (File.Exists(sidecarPath) && yielded.Add(sidecarPath))
        {
            yield return sidecarPath;
        }

        // A null optimized path becomes empty, which ResolveProjectFilePath turns into null, so
        // nothing is yielded for it.
        var optimizedPath = ResolveProjectFilePath(projectRoot, asset.OptimizedFilePath ?? string.Empty);
        if (optimizedPath is not null && IsWithinDirectory(projectRoot, optimizedPath) && yielded.Add(optimizedPath))
        {
            yield return optimizedPath;
        }

        // Companion paths can climb out through "..", so each one is checked against the root
        // again before it is yielded.
        foreach (var companionPath in EnumerateCompanionAssetFiles(primaryPath))
        {
            if (IsWithinDirectory(projectRoot, companionPath) && yielded.Add(companionPath))
            {
                yield return companionPath;
            }
        }
    }

    /// <summary>
    /// Case-insensitive prefix test on fully resolved paths, used to keep file operations inside
    /// the project root.
    /// </summary>
    private static bool IsWithinDirectory(string rootDirectory, string path)
    {
        var root = Path.GetFullPath(rootDirectory);
        // A trailing separator is added so that root "C:\Proj" does not count "C:\Project2\x" as
        // inside it.
        if (!Path.EndsInDirectorySeparator(root))
        {
            root += Path.DirectorySeparatorChar;
        }

        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Yields existing files referenced by a .gltf primary file, each resolved against the glTF's
    /// own folder; any other extension yields nothing.
    /// </summary>
    private static IEnumerable<string> EnumerateCompanionAssetFiles(string primaryPath)
    {
        if (!string.Equals(Path.GetExtension(primaryPath), ".gltf", StringComparison.OrdinalIgnoreCase))
        {
            yield break;
        }

        var sourceDirectory = Path.GetDirectoryName(primaryPath);
        if (string.IsNullOrWhiteSpace(sourceDirectory))
        {
            yield break;
        }

        // Without the glTF file there is no JSON to read, so no companions are yielded.
        if (!File.Exists(primaryPath))
        {
            yield break;
        }

        foreach (var referencePath in EnumerateGltfResourcePaths(primaryPath))
        {
            // glTF uris use forward slashes, so "textures/a.png" becomes a platform path before it
            // is combined with the folder.
            var relativePath = referencePath
                .Replace('/', Path.DirectorySeparatorChar);
            var candidatePath = Path.GetFullPath(Path.Combine(sourceDirectory, relativePath));
            if (File.Exists(candidatePath))
            {
                yield return candidatePath;
            }
        }
    }

    /// <summary>
    /// Collects the distinct local uri values in a glTF JSON file. If opening or parsing fails for
    /// any reason, it falls back to a same-named ".bin" file next to it, when one exists.
    /// </summary>
    private static IReadOnlyList<string> EnumerateGltfResourcePaths(string gltfFilePath)
    {
        try
        {
            using var stream = File.OpenRead(gltfFilePath);
            using var document = JsonDocument.Parse(stream);
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            CollectUriValues(document.RootElement, paths);
            return paths.ToList();
        }
        catch
        {
            // Only the file name is returned, so the caller's combine with the glTF folder finds
            // it: "scene.gltf" falls back to "scene.bin".
            var fallbackBinPath = Path.ChangeExtension(gltfFilePath, ".bin");
            return File.Exists(fallbackBinPath)
                ? [Path.GetFileName(fallbackBinPath)]
                : Array.Empty<string>();
        }
    }

    /// <summary>
    /// Depth-first walk over the JSON tree that adds every local "uri" string value found at any
    /// depth; scalar values add nothing.
    /// </summary>
    private static void CollectUriValues(JsonElement element, ISet<string> paths)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    // The property name match ignores case, so both "uri" and "URI" count.
                    if (string.Equals(property.Name, "uri", StringComparison.OrdinalIgnoreCase) &&
                        property.Value.ValueKind == JsonValueKind.String)
                    {
                        var uriValue = property.Value.GetString();
                        if (IsLocalResourcePath(uriValue))
                        {
                            // Percent-escapes are decoded so the value matches the file name on
                            // disk: "my%20mesh.bin" becomes "my mesh.bin".
                            paths.Add(Uri.UnescapeDataString(uriValue!));
                        }
                    }

                    // Recursion also descends into the matched uri value itself, but a string has
                    // no children, so that adds nothing.
                    CollectUriValues(property.Value, paths);
                }

                break;
            case JsonValueKind.Array:
                foreach (var item in element.EnumerateArray())
                {
                    CollectUriValues(item, paths);
                }

                break;
        }
    }

    /// <summary>
    /// True only for a non-blank value that is not a data URI, not an http or https URL, and not a
    /// rooted path; relative paths that contain ".." still pass.
    /// </summary>
    private static bool IsLocalResourcePath(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return !value.StartsWith("data:", StringComparison.OrdinalIgnoreCase) &&
            !value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !value.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
            !Path.IsPathRooted(value);
    }

    /// <summary>
    /// Blank input gives null. A rooted path is returned as given, without normalizing; a relative
    /// one is combined with the root and fully resolved: "Assets/a.png" becomes
    /// "&lt;root&gt;\Assets\a.png" on Windows.
    /// </summary>
    private static string? ResolveProjectFilePath(string projectRoot, string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            return null;
        }

        return Path.IsPathRooted(relativePath)
            ? relativePath
            : Path.GetFullPath(Path.Combine(projectRoot, relativePath.Replace('/', Path.DirectorySeparatorChar)));
    }

    /// <summary>
    /// Whitespace-only or null input gives null; other input is trimmed, so "  hero  " becomes
    /// "hero".
    /// </summary>
    private static string? NormalizeOptionalMetadata(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// After asset files have been deleted, removes each parent folder left empty, then walks
    /// upward while folders stay empty and remain under the project's Assets folder.
    /// </summary>
    private static void CleanupEmptyDirectories(string projectRoot, IReadOnlyCollection<string> deletedFiles)
    {
        // Trailing separators are trimmed before "Assets" is combined, so "C:\Proj\" and "C:\Proj"
        // give the same Assets root.
        var assetsRoot = Path.Combine(Path.GetFullPath(projectRoot).TrimEnd(Path.DirectorySeparatorChar), "Assets");
        var candidates = deletedFiles
            .Select(path => Path.GetDirectoryName(path))
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(path => Path.GetFullPath(path!))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(path => path.Length)
            .ToList();

        foreach (var candidate in candidates)
        {
            var current = candidate;
            // The loop stops at the first folder that is missing, not empty, or outside the Assets
            // prefix, so non-empty folders are never removed.
            while (!string.IsNullOrWhiteSpace(current) &&
                   current.StartsWith(assetsRoot, StringComparison.OrdinalIgnoreCase) &&
                   Directory.Exists(current) &&
                   !Directory.EnumerateFileSystemEntries(current).Any())
            {
                Directory.Delete(current);
                // Moving to the parent lets the walk remove a chain of nested folders that the
                // deletion left empty.
                current = Path.GetDirectoryName(current);
            }
        }
    }

    /// <summary>
    /// Builds a new camera with fresh position, rotation and scale values, and copies field of view
    /// and clip planes as they are.
    /// </summary>
    private static CameraState CloneCamera(CameraState camera) =>
        new(
            new Transform3D(
                new Vector3Value(camera.Transform.Position.X, camera.Transform.Position.Y, camera.Transform.Position.Z),
                new QuaternionValue(camera.Transform.Rotation.X, camera.Transform.Rotation.Y, camera.Transform.Rotation.Z, camera.Transform.Rotation.W),
                new Vector3Value(camera.Transform.Scale.X, camera.Transform.Scale.Y, camera.Transform.Scale.Z)),
            camera.FieldOfView,
            camera.NearClipPlane,
            camera.FarClipPlane);

    /// <summary>
    /// Copies a composition. Path keyframes, timeline clips and runtime variables go into new
    /// lists, and runtime scripts and their actions are rebuilt one by one. Settings objects and
    /// JSON strings are passed through unchanged.
    /// </summary>
    private static SceneComposition CloneComposition(SceneComposition composition) =>
        new(
            zoom: composition.Zoom,
            rotation: composition.Rotation,
            height: composition.Height,
            distance: composition.Distance,
            perspective: composition.Perspective,
            projectionMode: composition.ProjectionMode,
            backgroundFitMode: composition.BackgroundFitMode,
            backgroundAssetId: composition.BackgroundAssetId,
            backgroundMusicAssetId: composition.BackgroundMusicAssetId,
            backgroundMusicVolume: composition.BackgroundMusicVolume,
            backgroundMusicLoop: composition.BackgroundMusicLoop,
            target: composition.Target,
            presentationMode: composition.PresentationMode,
            motionPreset: composition.MotionPreset,
            motionTargetNodeId: composition.MotionTargetNodeId,
            motionDurationSeconds: composition.MotionDurationSeconds,
            pathTransitionSeconds: composition.PathTransitionSeconds,
            pathKeyframes: composition.PathKeyframes.ToList(),
            timeline: new SceneTimeline(
                composition.Timeline.DurationSeconds,
                composition.Timeline.Clips.ToList(),
                composition.Timeline.EditorPixelsPerSecond),
            runtimeVariables: composition.RuntimeVariables.ToList(),
            runtimeScripts: composition.RuntimeScripts
                .Select(script => new RuntimeScriptDefinition(
                    script.ScriptId,
                    script.Name,
                    script.IsEnabled,
                    script.Trigger,
                    script.TargetSensorId,
                    script.Actions
                        .Select(action => new RuntimeScriptAction(
                            action.Type,
                            action.VariableKey,
                            action.NumberValue,
                            action.StringValue,
                            action.BooleanValue,
                            action.TargetNodeId,
                            action.TimeSeconds,
                            action.Message,
                            action.OverlayId,
                            action.AssetId,
                            action.ColorHex,
                            action.Intensity,
                            action.Darkness,
                            action.Volume,
                            action.Loop,
                            action.Space,
                            action.X,
                            action.Y,
                            action.Z,
                            action.ParentNodeId,
                            action.DurationSeconds,
                            action.Easing))
                        .ToList(),
                    script.OwnerNodeId))
                .ToList(),
            isReusableTemplate: composition.IsReusableTemplate,
            reusableTemplateName: composition.ReusableTemplateName,
            explorationSettings: composition.ExplorationSettings,
            skySettings: composition.SkySettings,
            lightingSettings: composition.LightingSettings,
            constructionModeJson: composition.ConstructionModeJson,
            brickModeJson: composition.BrickModeJson);

    /// <summary>
    /// Parses a stored mode name ignoring case; input that cannot be parsed falls back to Diorama3D
    /// instead of throwing.
    /// </summary>
    private static PanelPresentationMode ParsePresentationMode(string value) =>
        Enum.TryParse<PanelPresentationMode>(value, true, out var parsed)
            ? parsed
            : PanelPresentationMode.Diorama3D;

    /// <summary>
    /// Copies sky settings field by field into their document form; the reverse is done by
    /// MapSkySettingsFromDocument.
    /// </summary>
    private static SceneSkySettingsDocument MapSkySettingsToDocument(SceneSkySettings settings)
    {
        return new SceneSkySettingsDocument(
            Enabled: settings.Enabled,
            Preset: settings.Preset,
            TopColorHex: settings.TopColorHex,
            HorizonColorHex: settings.HorizonColorHex,
            SunEnabled: settings.SunEnabled,
            SunElevationDeg: settings.SunElevationDeg,
            SunAzimuthDeg: settings.SunAzimuthDeg,
            SunColorHex: settings.SunColorHex,
            CloudsEnabled: settings.CloudsEnabled,
            CloudCoverage: settings.CloudCoverage,
            CloudSpeed: settings.CloudSpeed,
            StarsEnabled: settings.StarsEnabled,
            StarDensity: settings.StarDensity,
            AffectLighting: settings.AffectLighting);
    }

    /// <summary>
    /// A missing sky section gives null rather than defaults, so the caller decides what to use in
    /// its place.
    /// </summary>
    private static SceneSkySettings? MapSkySettingsFromDocument(SceneSkySettingsDocument? document)
    {
        if (document is null)
        {
            return null;
        }

        return new SceneSkySettings(
            enabled: document.Enabled,
            preset: document.Preset,
            topColorHex: document.TopColorHex,
            horizonColorHex: document.HorizonColorHex,
            sunEnabled: document.SunEnabled,
            sunElevationDeg: document.SunElevationDeg,
            sunAzimuthDeg: document.SunAzimuthDeg,
            sunColorHex: document.SunColorHex,
            cloudsEnabled: document.CloudsEnabled,
            cloudCoverage: document.CloudCoverage,
            cloudSpeed: document.CloudSpeed,
            starsEnabled: document.StarsEnabled,
            starDensity: document.StarDensity,
            affectLighting: document.AffectLighting);
    }

    private static SceneLightingSettingsDocument MapLightingSettingsToDocument(SceneLightingSettings settings) =>
        new(
            AmbientIntensity: settings.AmbientIntensity,
            HemisphereIntensity: settings.HemisphereIntensity,
            DirectionalIntensity: settings.DirectionalIntensity,
            Exposure: settings.Exposure);

    /// <summary>
    /// A missing lighting section likewise gives null rather than default values.
    /// </summary>
    private static SceneLightingSettings? MapLightingSettingsFromDocument(
        SceneLightingSettingsDocument? document)
    {
        if (document is null)
        {
            return null;
        }

        return new SceneLightingSettings(
            ambientIntensity: document.AmbientIntensity,
            hemisphereIntensity: document.HemisphereIntensity,
            directionalIntensity: document.DirectionalIntensity,
            exposure: document.Exposure);
    }

    /// <summary>
    /// Copies exploration settings and the nested player definition into document form.
    /// </summary>
    private static ExplorationSettingsDocument MapExplorationSettingsToDocument(ExplorationSettings settings) =>
        new(
            Enabled: settings.Enabled,
            LoopTimeline: settings.LoopTimeline,
            AllowMouseLook: settings.AllowMouseLook,
            AllowArrowMovement: settings.AllowArrowMovement,
            AllowPointerLock: settings.AllowPointerLock,
            Player: new PlayerDefinitionDocument(
                Enabled: settings.Player.Enabled,
                ControllerMode: settings.Player.ControllerMode,
                SpawnMode: settings.Player.SpawnMode,
                SpawnNodeId: settings.Player.SpawnNodeId,
                MoveSpeed: settings.Player.MoveSpeed,
                TurnSpeed: settings.Player.TurnSpeed,
                LookSensitivity: settings.Player.LookSensitivity,
                GravityEnabled: settings.Player.GravityEnabled,
                JumpEnabled: settings.Player.JumpEnabled,
                VisualAssetId: settings.Player.VisualAssetId,
                VisualNodeId: settings.Player.VisualNodeId)
        );

    /// <summary>
    /// A missing exploration section gives ExplorationSettings.CreateDefault(), unlike the sky and
    /// lighting mappers, which give null.
    /// </summary>
    private static ExplorationSettings MapExplorationSettingsFromDocument(ExplorationSettingsDocument? document)
    {
        if (document is null)
        {
            return ExplorationSettings.CreateDefault();
        }

        return new ExplorationSettings(
            enabled: document.Enabled,
            loopTimeline: document.LoopTimeline,
            allowMouseLook: document.AllowMouseLook,
            allowArrowMovement: document.AllowArrowMovement,
            allowPointerLock: document.AllowPointerLock,
            player: new PlayerDefinition(
                enabled: document.Player.Enabled,
                controllerMode: document.Player.ControllerMode,
                spawnMode: document.Player.SpawnMode,
                spawnNodeId: document.Player.SpawnNodeId,
                moveSpeed: document.Player.MoveSpeed,
                turnSpeed: document.Player.TurnSpeed,
                lookSensitivity: document.Player.LookSensitivity,
                gravityEnabled: document.Player.GravityEnabled,
                jumpEnabled: document.Player.JumpEnabled,
                visualAssetId: document.Player.VisualAssetId,
                visualNodeId: document.Player.VisualNodeId)
        );
    }
}
