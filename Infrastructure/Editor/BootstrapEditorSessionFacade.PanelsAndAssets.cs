/*
 * Edits the pages, panels and assets of an open editor session, and exports or imports panel
 * scenes as JSON or packages. Each call first resolves the session, page or panel through helper
 * lookups that throw when the target is missing. It then changes the in-memory project model or
 * files under the session's root directory. Most methods that change the model or files end with
 * TouchProject, but the optimization calls do not. Asset methods re-read the catalog with
 * RefreshAssetCatalog before looking an asset up, and again after writing files, so lookups and
 * callers see what is on disk. Work runs synchronously and returns completed tasks, and
 * cancellation is checked only on entry.
 */
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Assets;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// Clona una página completa: copia sus paneles con escenas clonadas.
    /// </summary>
    public Task<PageId> ClonePageAsync(
        ProjectId projectId,
        PageId sourcePageId,
        CancellationToken cancellationToken = default)
    {
        // The token is checked only here, and nothing later in the method observes it.
        cancellationToken.ThrowIfCancellationRequested();

        var session = GetRequiredSession(projectId);
        var project = session.Project;
        // A missing source page throws before AddPage runs, so a failed lookup adds no page to the
        // project.
        var sourcePage = project.Pages.FirstOrDefault(p => p.Id == sourcePageId)
            ?? throw new InvalidOperationException($"Page '{sourcePageId}' does not exist in the active project.");

        var copyTitle = $"{sourcePage.Title} (copia)";
        // The copy always gets a new page with a " (copia)" suffix, even if a page with that title
        // already exists.
        var clonedPage = project.AddPage(copyTitle);

        // Panels are copied in ascending Order, so the clones are appended in the same reading
        // sequence as the source panels.
        foreach (var sourcePanel in sourcePage.Panels.OrderBy(p => p.Order))
        {
            // Each clone gets its own scene copy with new ids, so later edits to the copy never
            // change the source panel's scene.
            var clonedScene = sourcePanel.Scene.CloneWithNewIds();
            // AddPanel is used only to obtain a fresh PanelId on the new page. The placeholder it
            // creates is swapped below for a panel that carries the cloned scene.
            var clonePanel = clonedPage.AddPanel(sourcePanel.Title, sourcePanel.Bounds);
            // Title, bounds and framing are copied unchanged, and Order is the placeholder's index
            // because the count already includes it. For example, if the page already holds two
            // clones, the count is three and the Order is 2. ThumbnailPath is not copied, so a
            // cloned panel starts without a thumbnail.
            var updatedPanel = new ComicPanel(
                clonePanel.Id,
                clonedScene.SceneId,
                sourcePanel.Title,
                clonedPage.Panels.Count - 1,
                sourcePanel.Bounds,
                clonedScene,
                sourcePanel.Framing);
            // The remove must come before AddExistingPanel, or the page would briefly hold two
            // panels with the same id.
            clonedPage.RemovePanel(clonePanel.Id);
            clonedPage.AddExistingPanel(updatedPanel);
        }

        TouchProject(projectId);
        return Task.FromResult(clonedPage.Id);
    }

    public Task RemovePageAsync(
        ProjectId projectId,
        PageId pageId,
        CancellationToken cancellationToken = default)
    {
        // Removing a page discards its panels together with their scenes, and no asset files are
        // touched.
        cancellationToken.ThrowIfCancellationRequested();
        var session = GetRequiredSession(projectId);
        session.Project.RemovePage(pageId);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task<PanelId> AddPanelAsync(
        ProjectId projectId,
        PageId pageId,
        string? title,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var page = GetRequiredPage(projectId, pageId);
        // A blank or null title becomes a numbered default from the current count. For example, a
        // page with 3 panels gives "Panel 4". Any other title is trimmed.
        var panelTitle = string.IsNullOrWhiteSpace(title)
            ? $"Panel {page.Panels.Count + 1}"
            : title.Trim();

        // The current count is the zero-based slot index of the new panel, so the layout helper
        // returns bounds for the next position.
        var suggestedBounds = BootstrapPageLayouts.CreateSuggestedBounds(page.Panels.Count);
        var panel = page.AddPanel(panelTitle, suggestedBounds);
        // SeedScene fills only new empty panels. Clones and imported panels carry their own scene
        // instead.
        SeedScene(panel.Scene);
        TouchProject(projectId);
        return Task.FromResult(panel.Id);
    }

    public Task RenamePanelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string title,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A title that is only whitespace is rejected here rather than being stored as blank.
        // Valid titles are trimmed before Rename.
        if (string.IsNullOrWhiteSpace(title))
        {
            throw new ArgumentException("Panel title is required.", nameof(title));
        }

        var panel = GetRequiredPanel(projectId, pageId, panelId);
        panel.Rename(title.Trim());
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clona un panel existente añadiendolo al final de la misma página.
    /// Genera un nuevo PanelId, SceneId y UUIDs nuevos en cada entidad de la escena.
    /// </summary>
    public Task<PanelId> ClonePanelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId sourcePanelId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var page = GetRequiredPage(projectId, pageId);
        // The source is searched only on the given page, so a panel that exists on another page
        // still throws here.
        var sourcePanel = page.Panels.FirstOrDefault(p => p.Id == sourcePanelId)
            ?? throw new InvalidOperationException($"Panel '{sourcePanelId}' does not exist in page '{pageId}'.");

        var clonedScene = sourcePanel.Scene.CloneWithNewIds();
        var copyTitle = $"{sourcePanel.Title} (copia)";
        // Unlike a page clone, the copy does not keep the source bounds. It takes the suggested
        // layout slot for the next index, so it does not sit exactly on top of the original.
        var clonedBounds = BootstrapPageLayouts.CreateSuggestedBounds(page.Panels.Count);
        var clonePanel = page.AddPanel(copyTitle, clonedBounds);

        // Title, scene and framing come from the clone. Order is Count - 1 while the placeholder
        // is still on the page, which is the placeholder's index. For example, 4 existing panels
        // plus the placeholder gives Order 4.
        var clonedPanel = new ComicPanel(
            clonePanel.Id,
            clonedScene.SceneId,
            copyTitle,
            page.Panels.Count - 1,
            clonedBounds,
            clonedScene,
            sourcePanel.Framing);
        // This replaces the placeholder while keeping its PanelId, so the returned id refers to
        // the panel that holds the cloned scene.
        page.RemovePanel(clonePanel.Id);
        page.AddExistingPanel(clonedPanel);
        TouchProject(projectId);
        return Task.FromResult(clonedPanel.Id);
    }

    public Task<string> ExportPanelSceneJsonAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var panel = GetRequiredPanel(projectId, pageId, panelId);
        // The scene is converted to a scene definition and serialized by the project store. This
        // produces the same format that AddPanelFromSceneJsonAsync reads back.
        var definition = CreateSceneDefinition(panel.Scene);
        return Task.FromResult(BootstrapComicProjectStore.SerializeSceneDefinition(definition));
    }

    public Task<PanelId> AddPanelFromSceneJsonAsync(
        ProjectId projectId,
        PageId pageId,
        string sceneJson,
        string? title,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var page = GetRequiredPage(projectId, pageId);
        // The JSON is parsed before the page is touched, so if parsing throws, no placeholder
        // panel is left behind.
        var sceneDefinition = BootstrapComicProjectStore.DeserializeSceneDefinition(sceneJson, title);
        // An explicit title wins and is trimmed. Otherwise the definition's display name is used.
        var panelTitle = string.IsNullOrWhiteSpace(title)
            ? sceneDefinition.DisplayName
            : title.Trim();
        var bounds = BootstrapPageLayouts.CreateSuggestedBounds(page.Panels.Count);
        var panel = page.AddPanel(panelTitle, bounds);

        // The scene is built from the definition and then cloned with new ids, so importing the
        // same JSON twice yields two independent scenes.
        var scene = CreatePanelScene(
            panel.Id,
            sceneDefinition.SceneId,
            sceneDefinition).CloneWithNewIds();

        // Framing comes from the freshly added placeholder, so an imported panel starts with the
        // default framing that AddPanel gives.
        var updatedPanel = new ComicPanel(
            panel.Id,
            scene.SceneId,
            panelTitle,
            page.Panels.Count - 1,
            bounds,
            scene,
            panel.Framing);

        page.RemovePanel(panel.Id);
        page.AddExistingPanel(updatedPanel);
        TouchProject(projectId);
        return Task.FromResult(updatedPanel.Id);
    }

    public async Task<string> ExportPanelScenePackageAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string templateName,
        byte[]? thumbnailPng,
        string? globalLibraryRootDirectory,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var session = GetRequiredSession(projectId);
        // The project catalog is refreshed before packaging, so the package builder sees the
        // assets that are currently on disk.
        RefreshAssetCatalog(session);

        var sceneJson = await ExportPanelSceneJsonAsync(projectId, pageId, panelId, cancellationToken);
        // The global library is scanned on each export, using a fixed catalog id and base URI.
        // This lets scene references to global models be resolved alongside project assets.
        var globalCatalog = FilesystemAssetCatalogDiscovery.Discover(
            globalLibraryRootDirectory,
            "global.model-library",
            "https://global-library.meldetro.local");
        // Each invalid file-name character acts as a split point and is replaced by "_". For
        // example, "Hero/Night" becomes "Hero_Night". The random GUID suffix keeps repeated
        // exports of the same name from overwriting each other in the temp folder.
        var safeName = string.Join("_", templateName.Trim().Split(Path.GetInvalidFileNameChars()));
        var outputPath = Path.Combine(
            Path.GetTempPath(),
            "MeldeTro",
            "global-scene-template",
            $"{safeName}-{Guid.NewGuid():N}.zip");

        // The untrimmed template name goes into the package, and only the file name uses the
        // sanitized form. The returned string is whatever BuildPackage reports for the written
        // package.
        return SceneTemplatePackageService.BuildPackage(
            sceneJson,
            templateName,
            thumbnailPng,
            session.RootDirectory,
            session.AssetCatalog,
            globalLibraryRootDirectory,
            globalCatalog,
            outputPath);
    }

    public async Task<ScenePackageImportDocument> AddPanelFromScenePackageAsync(
        ProjectId projectId,
        PageId pageId,
        string packagePath,
        string? title,
        string? globalLibraryRootDirectory,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var session = GetRequiredSession(projectId);
        // The package's assets are installed into the project and global roots before the scene is
        // added. The catalog is then refreshed so the scene's asset references find the newly
        // installed files.
        var importResult = SceneTemplatePackageService.InstallPackage(
            packagePath,
            session.RootDirectory,
            globalLibraryRootDirectory);
        RefreshAssetCatalog(session);
        // Blank titles fall back to the package's template name. If that is blank too,
        // AddPanelFromSceneJsonAsync falls back again to the scene's display name.
        var panelId = await AddPanelFromSceneJsonAsync(
            projectId,
            pageId,
            importResult.SceneJson,
            string.IsNullOrWhiteSpace(title) ? importResult.TemplateName : title,
            cancellationToken);

        // The install statistics and warnings are passed through unchanged, together with the new
        // panel id.
        return new ScenePackageImportDocument(
            panelId,
            importResult.InstalledAssetCount,
            importResult.ReusedAssetCount,
            importResult.RenamedAssetCount,
            importResult.Warnings);
    }

    public Task UpdatePanelBoundsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        float x,
        float y,
        float width,
        float height,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var panel = GetRequiredPanel(projectId, pageId, panelId);
        // No range checks are done here. Any validation of position or size is left to PanelBounds
        // and UpdateBounds.
        panel.UpdateBounds(new PanelBounds(x, y, width, height));
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdatePanelFramingAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        float zoom,
        float focusX,
        float focusY,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var panel = GetRequiredPanel(projectId, pageId, panelId);
        // Zoom and focus values are passed straight to PanelFraming, with no clamping in this
        // method.
        panel.UpdateFraming(new PanelFraming(zoom, focusX, focusY));
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task MovePanelAsync(
        ProjectId projectId,
        PageId sourcePageId,
        PageId targetPageId,
        PanelId panelId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var sourcePage = GetRequiredPage(projectId, sourcePageId);
        var targetPage = GetRequiredPage(projectId, targetPageId);
        var panel = sourcePage.GetPanel(panelId);
        // The panel is rebuilt with the same ids and the same scene object, so the move keeps its
        // identity and content. Order is the target's count before the add, which makes it the
        // last slot. For example, a target page with 4 panels gives Order 4.
        var preservedPanel = new ComicPanel(
            panel.Id,
            panel.SceneId,
            panel.Title,
            targetPage.Panels.Count,
            panel.Bounds,
            panel.Scene,
            panel.Framing);
        // ThumbnailPath is not a constructor argument, so it is copied explicitly. Without this
        // step, the moved panel would lose its thumbnail.
        preservedPanel.UpdateThumbnail(panel.ThumbnailPath);
        // The panel is removed from the source before it is added to the target, so it is never
        // listed on both pages.
        sourcePage.RemovePanel(panelId);
        targetPage.AddExistingPanel(preservedPanel);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task RemovePanelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var page = GetRequiredPage(projectId, pageId);
        page.RemovePanel(panelId);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task<ThumbnailDescriptor> GeneratePanelThumbnailAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        byte[]? snapshotBytes = null,
        int? snapshotWidth = null,
        int? snapshotHeight = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var session = GetRequiredSession(projectId);
        var page = GetRequiredPage(projectId, pageId);
        var panel = page.GetPanel(panelId);
        // A null or empty snapshot means no captured image. In that case an SVG placeholder is
        // generated instead of a PNG.
        var hasSnapshot = snapshotBytes is not null && snapshotBytes.Length > 0;
        var thumbnailRelativePath = hasSnapshot
            ? $"Thumbnails/panel-{panel.Id}.png"
            : $"Thumbnails/panel-{panel.Id}.svg";
        // The stored relative path uses forward slashes. The physical path is rebuilt from the
        // root directory, the Thumbnails folder and the file name, so it uses the platform's
        // separator. A repeat call for the same panel and format overwrites the earlier file.
        var thumbnailPath = Path.Combine(session.RootDirectory, "Thumbnails", Path.GetFileName(thumbnailRelativePath));
        Directory.CreateDirectory(Path.GetDirectoryName(thumbnailPath)!);

        if (hasSnapshot)
        {
            File.WriteAllBytes(thumbnailPath, snapshotBytes!);
        }
        else
        {
            File.WriteAllText(thumbnailPath, BuildPlaceholderThumbnailSvg(session, page, panel));
        }

        panel.UpdateThumbnail(thumbnailRelativePath);
        TouchProject(projectId);

        // The reported size is the caller's width and height, or 512 when they are missing. It is
        // not measured from the bytes or the SVG.
        return Task.FromResult(new ThumbnailDescriptor(
            panel.Id,
            thumbnailRelativePath,
            snapshotWidth ?? 512,
            snapshotHeight ?? 512,
            DateTimeOffset.UtcNow));
    }

    public Task<ImportedAssetDocument> ImportAssetAsync(
        ProjectId projectId,
        string sourceFilePath,
        string? importCategory,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var session = GetRequiredSession(projectId);
        // The import service returns the asset's path relative to the project root. That path is
        // the only link back to the catalog entry found below.
        var importedAsset = BootstrapAssetImportService.Import(
            session.RootDirectory,
            sourceFilePath,
            importCategory);

        RefreshAssetCatalog(session);
        TouchProject(projectId);

        // The catalog is rebuilt from disk, so the new asset is found by matching its primary file
        // path case-insensitively. If the rescan does not produce an entry for that path, the
        // method throws.
        var asset = session.AssetCatalog.FirstOrDefault(item =>
            string.Equals(item.PrimaryFilePath, importedAsset.RelativePath, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Imported asset was not found after refreshing the catalog.");

        return Task.FromResult(new ImportedAssetDocument(
            asset.AssetId,
            asset.DisplayName,
            asset.Category,
            asset.Format ?? string.Empty,
            asset.PrimaryFilePath ?? importedAsset.RelativePath,
            asset.ThumbnailPath));
    }

    public Task DeleteAssetAsync(
        ProjectId projectId,
        AssetId assetId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var session = GetRequiredSession(projectId);
        RefreshAssetCatalog(session);

        // The catalog was refreshed just above, so an asset whose files were removed outside the
        // editor is reported as missing here.
        var asset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == assetId)
            ?? throw new InvalidOperationException($"Asset '{assetId}' no existe en el catalogo activo.");

        // FindAssetUsage returns a message when any scene in the project still references the
        // asset, and null otherwise. An asset in use is rejected before any file is deleted.
        var usageError = FindAssetUsage(session.Project, assetId);
        if (usageError is not null)
        {
            throw new InvalidOperationException(usageError);
        }

        // The owned file list is materialized before any deletion. This means the enumeration is
        // not affected by the deletes, and the same list is reused for directory cleanup.
        var assetFiles = EnumerateOwnedAssetFiles(session.RootDirectory, asset).ToList();
        if (assetFiles.Count == 0)
        {
            throw new InvalidOperationException($"No se encontraron archivos locales para el asset '{asset.DisplayName}'.");
        }

        foreach (var assetPath in assetFiles)
        {
            // A listed file may already be gone, so each one is checked first. Deleting is
            // best-effort per file.
            if (File.Exists(assetPath))
            {
                File.Delete(assetPath);
            }
        }

        // For an asset tagged "starter" (in any letter case), the removal is recorded with
        // BootstrapStarterAssets using the resolved primary file path.
        if (asset.Tags.Contains("starter", StringComparer.OrdinalIgnoreCase))
        {
            var deletedPrimaryPath = ResolveProjectFilePath(session.RootDirectory, asset.PrimaryFilePath);
            if (!string.IsNullOrWhiteSpace(deletedPrimaryPath))
            {
                BootstrapStarterAssets.MarkAsRemoved(session.RootDirectory, deletedPrimaryPath!);
            }
        }

        // Folders left empty by the deletions are pruned. The catalog is then refreshed, so the
        // asset no longer appears in it.
        CleanupEmptyDirectories(session.RootDirectory, assetFiles);
        RefreshAssetCatalog(session);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateAssetMetadataAsync(
        ProjectId projectId,
        AssetId assetId,
        AssetMetadataUpdateDocument metadata,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(metadata);

        var session = GetRequiredSession(projectId);
        RefreshAssetCatalog(session);

        var asset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == assetId)
            ?? throw new InvalidOperationException($"Asset '{assetId}' no existe en el catalogo activo.");

        var assetFilePath = ResolveProjectFilePath(session.RootDirectory, asset.PrimaryFilePath);
        // Metadata is stored next to the asset's primary file, so a missing file stops the update
        // before anything is written.
        if (string.IsNullOrWhiteSpace(assetFilePath) || !File.Exists(assetFilePath))
        {
            throw new InvalidOperationException($"No se encontro el archivo principal de '{asset.DisplayName}'.");
        }

        var existing = BootstrapAssetMetadataStore.TryRead(assetFilePath);
        // Merge rules: a blank display name keeps the current one, and category and type always
        // come from the catalog. Tags and thumbnail prefer the stored values. Library type, source
        // name and the validated flag are taken from the request. Optimization data is carried
        // over. The sprite sheet is replaced only when the request supplies one.
        var updated = new BootstrapAssetMetadataStore.BootstrapAssetMetadata(
            string.IsNullOrWhiteSpace(metadata.DisplayName) ? asset.DisplayName : metadata.DisplayName.Trim(),
            asset.Category,
            asset.AssetType.ToString(),
            existing?.Tags ?? asset.Tags,
            existing?.ThumbnailPath ?? asset.ThumbnailPath,
            NormalizeOptionalMetadata(metadata.LibraryType),
            NormalizeOptionalMetadata(metadata.SourceName),
            metadata.IsValidated,
            existing?.OptimizedFilePath,
            existing?.OptimizationProfile,
            existing?.OriginalFileSizeBytes,
            existing?.OptimizedFileSizeBytes,
            metadata.SpriteSheet is not null
                ? BootstrapAssetMetadataStore.ToSpriteSheetMetadata(metadata.SpriteSheet)
                : existing?.SpriteSheet);

        BootstrapAssetMetadataStore.Write(assetFilePath, updated);
        RefreshAssetCatalog(session);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public AssetOptimizationRunDocument StartOptimizeAsset(
        ProjectId projectId,
        AssetId assetId)
    {
        // The optimization calls take no cancellation token and return a result document instead
        // of throwing on failure. They do not call TouchProject.
        var session = GetRequiredSession(projectId);
        RefreshAssetCatalog(session);

        var asset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == assetId)
            ?? throw new InvalidOperationException($"Asset '{assetId}' no existe en el catalogo activo.");

        var assetFilePath = ResolveProjectFilePath(session.RootDirectory, asset.PrimaryFilePath);
        if (string.IsNullOrWhiteSpace(assetFilePath) || !File.Exists(assetFilePath))
        {
            throw new InvalidOperationException($"No se encontro el archivo principal de '{asset.DisplayName}'.");
        }

        // The service receives the resolved file path together with the asset's category, id text,
        // display name and the "project" scope. Its success flag and message are returned
        // unchanged.
        var result = BootstrapGltfOptimizationService.StartOptimizeAsset(
            assetFilePath,
            asset.Category,
            asset.AssetId.ToString(),
            asset.DisplayName,
            "project");

        return new AssetOptimizationRunDocument(result.Success, result.Message);
    }

    public AssetOptimizationRunDocument StartOptimizeProjectAssets(
        ProjectId projectId)
    {
        var session = GetRequiredSession(projectId);

        // This starts from the project root directly and does not refresh the catalog first. Which
        // files are included is decided by the service.
        var result = BootstrapGltfOptimizationService.StartOptimizeLibrary(
            session.RootDirectory,
            "project",
            "assets del proyecto");

        return new AssetOptimizationRunDocument(result.Success, result.Message);
    }

    public AssetOptimizationRunDocument CancelActiveOptimization()
    {
        // Cancel and status take no project id. They act on the optimization service as a whole
        // rather than on any one session.
        var result = BootstrapGltfOptimizationService.CancelActiveOptimization();
        return new AssetOptimizationRunDocument(result.Success, result.Message);
    }

    public AssetOptimizationStatusDocument GetOptimizationStatus()
    {
        var status = BootstrapGltfOptimizationService.GetStatus();
        // Each field of the service status is copied one-to-one into the document.
        return new AssetOptimizationStatusDocument(
            status.Target,
            status.IsRunning,
            status.CanStop,
            status.Scope,
            status.StatusText,
            status.AssetId,
            status.AssetDisplayName,
            status.ProcessedCount,
            status.TotalCount,
            status.OptimizedCount,
            status.FailedCount,
            status.IsCanceled,
            status.IsCompleted,
            status.IsFailed);
    }

    public Task<AssetThumbnailDocument> GenerateAssetThumbnailAsync(
        ProjectId projectId,
        AssetId assetId,
        byte[] snapshotBytes,
        int? snapshotWidth = null,
        int? snapshotHeight = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike panel thumbnails, asset thumbnails have no placeholder fallback, so an empty
        // snapshot is an error.
        if (snapshotBytes is null || snapshotBytes.Length == 0)
        {
            throw new InvalidOperationException("La miniatura del asset no contiene imagen.");
        }

        var session = GetRequiredSession(projectId);
        RefreshAssetCatalog(session);

        var asset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == assetId)
            ?? throw new InvalidOperationException($"Asset '{assetId}' no existe en el catalogo activo.");

        var assetFilePath = ResolveProjectFilePath(session.RootDirectory, asset.PrimaryFilePath);
        if (string.IsNullOrWhiteSpace(assetFilePath) || !File.Exists(assetFilePath))
        {
            throw new InvalidOperationException($"No se encontro el archivo principal de '{asset.DisplayName}'.");
        }

        var directory = Path.GetDirectoryName(assetFilePath)
            ?? throw new InvalidOperationException($"No se pudo resolver la carpeta del asset '{asset.DisplayName}'.");

        Directory.CreateDirectory(directory);
        // The thumbnail sits beside the asset, named after it with a ".thumb.png" suffix. For
        // example, "tree.glb" gets "tree.thumb.png" in the same folder, and a repeat call
        // overwrites it.
        var thumbnailFileName = Path.GetFileNameWithoutExtension(assetFilePath) + ".thumb.png";
        var thumbnailFilePath = Path.Combine(directory, thumbnailFileName);
        File.WriteAllBytes(thumbnailFilePath, snapshotBytes);

        var existing = BootstrapAssetMetadataStore.TryRead(assetFilePath);
        // Only the thumbnail field changes, and it stores the bare file name relative to the
        // asset's folder. Every other field keeps its stored value, falling back to the catalog
        // entry when no metadata file exists yet.
        var updated = new BootstrapAssetMetadataStore.BootstrapAssetMetadata(
            existing?.DisplayName ?? asset.DisplayName,
            asset.Category,
            asset.AssetType.ToString(),
            existing?.Tags ?? asset.Tags,
            thumbnailFileName,
            existing?.LibraryType ?? asset.LibraryType,
            existing?.SourceName ?? asset.SourceName,
            existing?.IsValidated ?? asset.IsValidated,
            existing?.OptimizedFilePath,
            existing?.OptimizationProfile,
            existing?.OriginalFileSizeBytes,
            existing?.OptimizedFileSizeBytes,
            existing?.SpriteSheet);
        BootstrapAssetMetadataStore.Write(assetFilePath, updated);
        RefreshAssetCatalog(session);
        TouchProject(projectId);

        // The returned path is relative to the project root with forward slashes. For example, an
        // asset at Assets/Props/tree.glb gives "Assets/Props/tree.thumb.png". The size defaults to
        // 640 when the caller gives none.
        return Task.FromResult(new AssetThumbnailDocument(
            asset.AssetId,
            Path.GetRelativePath(session.RootDirectory, thumbnailFilePath).Replace('\\', '/'),
            snapshotWidth ?? 640,
            snapshotHeight ?? 640,
            DateTimeOffset.UtcNow));
    }
}
