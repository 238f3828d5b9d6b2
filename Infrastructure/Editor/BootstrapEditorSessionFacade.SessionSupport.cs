/*
 * Handles the active editor session: it saves pose JSON as a project asset, rebuilds the in-memory
 * comic project from a stored definition, and turns that project back into a definition for
 * saving. LoadSession is the only code here that assigns _currentSession. Every lookup that takes
 * a projectId goes through GetRequiredSession, which throws unless that project is the open one.
 * The session's asset catalog is a snapshot of the project folder; it is rediscovered after file
 * writes and after a root change so that later lookups see the current files. Saving runs
 * SaveSessionAsync, then CreateDefinition and CreateSceneDefinition, then the project store and
 * finally the recent-projects store.
 */
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Assets;
using SnapshotQuaternionValue = MeldeTro.Application.Scenes.QuaternionValue;
using SnapshotVector3Value = MeldeTro.Application.Scenes.Vector3Value;
using QuaternionValue = MeldeTro.Domain.Common.Mathematics.QuaternionValue;
using Vector3Value = MeldeTro.Domain.Common.Mathematics.Vector3Value;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// Writes the pose either over an existing JSON pose asset or to a new unique file under
    /// Assets/Poses, then rewrites its metadata sidecar. It refreshes the catalog and returns the
    /// catalog entry found by the file's relative path. All work is synchronous and is returned as
    /// a completed Task.
    /// </summary>
    public Task<ImportedAssetDocument> SavePoseAssetAsync(
        ProjectId projectId,
        string displayName,
        string poseJson,
        AssetId? existingAssetId = null,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here, before any validation or file I/O; once writing
        // starts it runs to the end.
        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new InvalidOperationException("La pose necesita un nombre.");
        }

        if (string.IsNullOrWhiteSpace(poseJson))
        {
            throw new InvalidOperationException("No hay contenido de pose para guardar.");
        }

        // Throws if no project is open or if the open project has a different id.
        var session = GetRequiredSession(projectId);
        // Refreshing before the lookup lets an asset that was added on disk since the last refresh
        // be found by its id.
        RefreshAssetCatalog(session);

        string targetPath;
        BootstrapAssetMetadataStore.BootstrapAssetMetadata? currentMetadata = null;
        if (existingAssetId.HasValue)
        {
            var existing = session.AssetCatalog.FirstOrDefault(item => item.AssetId == existingAssetId);
            if (existing is null)
            {
                throw new InvalidOperationException($"La pose '{existingAssetId}' no existe en el catalogo activo.");
            }

            if (existing.AssetType != AssetType.Pose)
            {
                throw new InvalidOperationException($"El asset '{existing.DisplayName}' no es una pose.");
            }

            // Only JSON poses are overwritten in place; for any other format the caller is told to
            // save a new pose instead.
            if (!string.Equals(existing.Format, "JSON", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    $"La pose '{existing.DisplayName}' no se puede sobrescribir porque usa formato '{existing.Format ?? "desconocido"}'. Guarda una nueva pose JSON en su lugar.");
            }

            // The catalog path is relative to the project root. The existing metadata is read so
            // that the rewrite below keeps its tags, thumbnail, validation and optimization
            // fields.
            targetPath = ResolveProjectFilePath(session.RootDirectory, existing.PrimaryFilePath!);
            currentMetadata = BootstrapAssetMetadataStore.TryRead(targetPath);
        }
        else
        {
            // CreateDirectory does nothing if the folder already exists, so this is safe on every
            // new save.
            var posesDirectory = Path.Combine(session.RootDirectory, "Assets", "Poses");
            Directory.CreateDirectory(posesDirectory);
            // For example, "Mi Pose!" becomes "mi-pose.json", or "mi-pose-2.json" if that name is
            // already taken.
            targetPath = BuildUniquePoseAssetPath(posesDirectory, SlugifyFileName(displayName) + ".json");
        }

        // The whole file is replaced; no merge with earlier content happens.
        File.WriteAllText(targetPath, poseJson, System.Text.Encoding.UTF8);
        // Name, category and type are always rewritten from this call. The other fields come from
        // the existing metadata; when there is none, tags are "pose" and "custom", IsValidated is
        // true, and everything else is null.
        BootstrapAssetMetadataStore.Write(
            targetPath,
            new BootstrapAssetMetadataStore.BootstrapAssetMetadata(
                displayName.Trim(),
                "Poses",
                AssetType.Pose.ToString(),
                currentMetadata?.Tags ?? new[] { "pose", "custom" },
                currentMetadata?.ThumbnailPath,
                currentMetadata?.LibraryType,
                currentMetadata?.SourceName,
                currentMetadata?.IsValidated ?? true,
                currentMetadata?.OptimizedFilePath,
                currentMetadata?.OptimizationProfile,
                currentMetadata?.OriginalFileSizeBytes,
                currentMetadata?.OptimizedFileSizeBytes,
                currentMetadata?.SpriteSheet));

        // A second refresh is needed because the catalog was built before the file and metadata
        // were written, so the new or renamed entry is not in it yet.
        RefreshAssetCatalog(session);
        // The project is touched only after the files and catalog are updated, so an exception
        // above leaves it unmodified.
        TouchProject(projectId);

        // Catalog paths are relative to the root and use forward slashes, so the absolute target
        // is converted the same way, e.g. root/Assets/Poses/a.json becomes "Assets/Poses/a.json".
        // The comparison ignores case.
        var relativePath = Path.GetRelativePath(session.RootDirectory, targetPath).Replace('\\', '/');
        var saved = session.AssetCatalog.FirstOrDefault(item =>
            string.Equals(item.PrimaryFilePath, relativePath, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("La pose guardada no se encontro despues de refrescar el catalogo.");

        // Falls back to "JSON" and to the computed relative path when the catalog entry leaves
        // format or path null.
        return Task.FromResult(new ImportedAssetDocument(
            saved.AssetId,
            saved.DisplayName,
            saved.Category,
            saved.Format ?? "JSON",
            saved.PrimaryFilePath ?? relativePath,
            saved.ThumbnailPath));
    }

    /// <summary>
    /// Builds the ComicProject aggregate from a stored definition, adding pages and then their
    /// panels in ascending Order. Each panel's scene is built by CreatePanelScene. The result
    /// replaces any previous session.
    /// </summary>
    private ProjectDocument LoadSession(BootstrapComicProjectStore.BootstrapProjectDefinition definition)
    {
        var project = new ComicProject(
            definition.ProjectId,
            definition.Name,
            definition.Author,
            definition.FormatVersion,
            definition.CreatedAtUtc,
            definition.UpdatedAtUtc);

        foreach (var pageDefinition in definition.Pages.OrderBy(page => page.Order))
        {
            var page = new ComicPage(pageDefinition.PageId, pageDefinition.Title, pageDefinition.Order);
            foreach (var panelDefinition in pageDefinition.Panels.OrderBy(panel => panel.Order))
            {
                var scene = CreatePanelScene(panelDefinition.PanelId, panelDefinition.SceneId, panelDefinition.Scene);
                var panel = new ComicPanel(
                    panelDefinition.PanelId,
                    panelDefinition.SceneId,
                    panelDefinition.Title,
                    panelDefinition.Order,
                    panelDefinition.Bounds,
                    scene,
                    panelDefinition.Framing);
                // The thumbnail is not a constructor argument, so it is applied after the panel is
                // built.
                panel.UpdateThumbnail(panelDefinition.ThumbnailPath);
                page.AddExistingPanel(panel);
            }

            project.AddExistingPage(page);
        }

        // Unlike RefreshAssetCatalog, this only discovers assets; it does not seed the starter
        // assets first.
        var assets = FilesystemAssetCatalogDiscovery.Discover(definition.RootDirectory);
        // The session is assigned only after the whole project has been built, so an exception
        // while building keeps the previous session active.
        _currentSession = new SessionState(
            definition.RootDirectory,
            project,
            assets,
            definition.GlobalCustomExpressions,
            definition.AvatarConfigJson);

        return MapProjectDocument(project, definition.RootDirectory);
    }

    /// <summary>
    /// Rebuilds a panel scene in a fixed order: stored nodes, then SeedScene, then selection,
    /// groups and form slots. The selection filter and the groups therefore see every node that
    /// exists by then.
    /// </summary>
    private PanelScene CreatePanelScene(
        PanelId panelId,
        SceneId sceneId,
        BootstrapComicProjectStore.BootstrapSceneDefinition sceneDefinition)
    {
            var scene = new PanelScene(
                panelId,
                sceneId,
                sceneDefinition.DisplayName,
                CloneCamera(sceneDefinition.Camera),
                CloneComposition(sceneDefinition.Composition));

        // Nodes are added in their stored order.
        foreach (var nodeDefinition in sceneDefinition.Nodes)
        {
            var node = new SceneNode(
                nodeDefinition.NodeId,
                nodeDefinition.Name,
                nodeDefinition.Kind,
                nodeDefinition.Transform,
                nodeDefinition.AssetReference,
                nodeDefinition.PoseAssetId,
                nodeDefinition.ExpressionKey,
                nodeDefinition.AnimationAssetId,
                nodeDefinition.AnimationNormalizedTime,
                nodeDefinition.AnimationRepeatCount,
                nodeDefinition.IsAnimationPlaying,
                nodeDefinition.PoseBoneAdjustments,
                nodeDefinition.LightSettings,
                nodeDefinition.EmitterSettings,
                nodeDefinition.WaterSurfaceSettings,
                nodeDefinition.ExplorationStarterPointSettings,
                nodeDefinition.IsLocked,
                nodeDefinition.IsWireframe,
                nodeDefinition.Highlight,
                nodeDefinition.Cutaway,
                nodeDefinition.ObjectPath,
                nodeDefinition.ProximitySensors,
                nodeDefinition.IsPhysicsEnabled,
                nodeDefinition.PhysicsConfig,
                nodeDefinition.Material,
                nodeDefinition.SubSceneSourceSceneId,
                nodeDefinition.SubSceneSourcePanelId,
                nodeDefinition.SubSceneSourceName,
                nodeDefinition.AudioEmitterSettings,
                nodeDefinition.Sprite2DSettings,
                nodeDefinition.ExpressionBlendWeight,
                nodeDefinition.VirtualCameraSettings,
                nodeDefinition.RalbetixProps);

            // A null list and an empty list both skip the call.
            if (nodeDefinition.CustomExpressions is { Count: > 0 })
            {
                node.SetCustomExpressions(nodeDefinition.CustomExpressions);
            }

            // Visibility is not a constructor argument, so only hidden nodes need this extra call.
            if (!nodeDefinition.IsVisible)
            {
                node.SetVisibility(false);
            }

            scene.AddNode(node);
        }

        // SeedScene runs before the selection filter below, so any node it adds counts as an
        // existing node.
        SeedScene(scene);
        // Stored selection ids that no longer match a node are dropped; if none remain,
        // SelectNodes is not called.
        var selectedNodes = sceneDefinition.SelectedNodeIds
            .Where(nodeId => scene.Nodes.Any(node => node.Id == nodeId))
            .ToList();
        if (selectedNodes.Count > 0)
        {
            scene.SelectNodes(selectedNodes);
        }

        // Groups are restored after all nodes exist, since they refer to member node ids.
        foreach (var groupDefinition in sceneDefinition.Groups)
        {
            scene.RestoreGroup(groupDefinition.GroupId, groupDefinition.Name, groupDefinition.MemberNodeIds, groupDefinition.Pivot, groupDefinition.ObjectPath);
        }

        // A null list means the scene has no form slots; each stored slot is added as a Clone.
        if (sceneDefinition.FormSlots is not null)
        {
            foreach (var slot in sceneDefinition.FormSlots)
            {
                scene.AddFormSlot(slot.Clone());
            }
        }

        return scene;
    }

    /// <summary>
    /// Resolves the root to a full path and writes the definition there. If the root changed, it
    /// moves the session to the new root and rediscovers assets from it. It then maps the saved
    /// project and records it as recent.
    /// </summary>
    private async Task<SaveProjectResult> SaveSessionAsync(
        SessionState session,
        string rootDirectory,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var fullRootDirectory = Path.GetFullPath(rootDirectory);
        var definition = CreateDefinition(session, fullRootDirectory);
        BootstrapComicProjectStore.Save(fullRootDirectory, definition);

        // Roots that differ only in letter case count as the same root, so no catalog refresh
        // happens in that case.
        if (!string.Equals(session.RootDirectory, fullRootDirectory, StringComparison.OrdinalIgnoreCase))
        {
            session.RootDirectory = fullRootDirectory;
            RefreshAssetCatalog(session);
        }

        var savedProject = MapProjectDocument(session.Project, session.RootDirectory);
        // Recent tracking happens after the manifest is written; if it throws, the project files
        // are already saved.
        await TrackRecentAsync(session, cancellationToken);

        // This method does not touch the project, so the timestamp is whatever the project already
        // held.
        return new SaveProjectResult(savedProject, session.RootDirectory, session.Project.UpdatedAtUtc);
    }

    /// <summary>
    /// Mirrors LoadSession: pages and panels are written in ascending Order. The root comes from
    /// the argument, not from the session, so the new root is written into the manifest before the
    /// session's own root is switched.
    /// </summary>
    private BootstrapComicProjectStore.BootstrapProjectDefinition CreateDefinition(
        SessionState session,
        string rootDirectory)
    {
        var pages = session.Project.Pages
            .OrderBy(page => page.Order)
            .Select(page => new BootstrapComicProjectStore.BootstrapPageDefinition(
                page.Id,
                page.Title,
                page.Order,
                page.Panels
                    .OrderBy(panel => panel.Order)
                    .Select(panel => new BootstrapComicProjectStore.BootstrapPanelDefinition(
                        panel.Id,
                        panel.SceneId,
                        panel.Title,
                        panel.Order,
                        panel.Bounds,
                        panel.Framing,
                        panel.ThumbnailPath,
                        CreateSceneDefinition(panel.Scene)))
                    .ToList()))
            .ToList();

        return new BootstrapComicProjectStore.BootstrapProjectDefinition(
            session.Project.Id,
            session.Project.Name,
            session.Project.Author,
            rootDirectory,
            session.Project.FormatVersion,
            session.Project.CreatedAtUtc,
            session.Project.UpdatedAtUtc,
            pages,
            session.GlobalCustomExpressions.Count > 0 ? session.GlobalCustomExpressions.ToList() : null,
            session.AvatarConfigJson);
    }

    /// <summary>
    /// Each collection is copied with ToList, so the definition does not share the scene's live
    /// lists. Form slots are cloned, and an empty slot set is written as null, which
    /// CreatePanelScene reads as no slots.
    /// </summary>
    private static BootstrapComicProjectStore.BootstrapSceneDefinition CreateSceneDefinition(PanelScene scene)
    {
        return new BootstrapComicProjectStore.BootstrapSceneDefinition(
            scene.SceneId,
            scene.DisplayName,
            scene.Camera,
            scene.Composition,
            scene.Nodes
                .Select(node => new BootstrapComicProjectStore.BootstrapSceneNodeDefinition(
                    node.Id,
                    node.Name,
                    node.Kind,
                    node.Transform,
                    node.AssetReference,
                    node.PoseAssetId,
                    node.ExpressionKey,
                    node.AnimationAssetId,
                    node.AnimationNormalizedTime,
                    node.AnimationRepeatCount,
                    node.IsAnimationPlaying,
                    node.PoseBoneAdjustments.ToList(),
                    node.LightSettings,
                    node.EmitterSettings,
                    node.WaterSurfaceSettings,
                    node.ExplorationStarterPointSettings,
                    node.IsLocked,
                    node.IsVisible,
                    node.IsWireframe,
                    node.IsPhysicsEnabled,
                    node.PhysicsConfig,
                    node.Highlight,
                    node.Cutaway,
                    node.ObjectPath,
                    node.ProximitySensors,
                    node.Material,
                    node.SubSceneSourceSceneId,
                    node.SubSceneSourcePanelId,
                    node.SubSceneSourceName,
                    node.AudioEmitterSettings,
                    node.Sprite2DSettings,
                    node.ExpressionBlendWeight,
                    node.VirtualCameraSettings,
                    node.CustomExpressions.ToList(),
                    node.RalbetixProps))
                .ToList(),
            scene.SelectedNodeIds.ToList(),
            scene.Groups
                .Select(group => new BootstrapComicProjectStore.BootstrapSceneGroupDefinition(
                    group.Id,
                    group.Name,
                    group.MemberNodeIds.ToList(),
                    group.Pivot,
                    group.ObjectPath))
                .ToList(),
            scene.FormSlots.Count > 0 ? scene.FormSlots.Select(s => s.Clone()).ToList() : null);
    }

    /// <summary>
    /// For a project named "Heroes": "/work" becomes "/work/Heroes"; "/work/heroes" is kept as it
    /// is; and a folder that already contains a manifest is used as it is, whatever its name.
    /// </summary>
    private static string ResolveSaveAsRoot(SessionState session, string destinationDirectory)
    {
        var fullDestination = Path.GetFullPath(destinationDirectory);
        if (File.Exists(Path.Combine(fullDestination, BootstrapComicProjectStore.ManifestFileName)))
        {
            return fullDestination;
        }

        if (string.Equals(Path.GetFileName(fullDestination), session.Project.Name, StringComparison.OrdinalIgnoreCase))
        {
            return fullDestination;
        }

        return Path.Combine(fullDestination, session.Project.Name);
    }

    private SessionState GetRequiredSession(ProjectId projectId)
    {
        // Beyond the check that a project is open, this also rejects calls aimed at a project
        // other than the open one.
        var session = GetRequiredSession();
        if (session.Project.Id != projectId)
        {
            throw new InvalidOperationException($"Project '{projectId}' is not the active session.");
        }

        return session;
    }

    private SessionState GetRequiredSession()
    {
        return _currentSession ?? throw new InvalidOperationException("No project is currently open.");
    }

    /// <summary>
    /// Starter assets are seeded before discovery so that they appear in the catalog; the old
    /// catalog list is replaced as a whole.
    /// </summary>
    private static void RefreshAssetCatalog(SessionState session)
    {
        BootstrapStarterAssets.EnsureSeeded(session.RootDirectory);
        session.AssetCatalog = FilesystemAssetCatalogDiscovery.Discover(session.RootDirectory);
    }

    /// <summary>
    /// Checks both the file and its metadata sidecar, so a new pose never takes over a leftover
    /// metadata file. Names run "pose.json", "pose-2.json", "pose-3.json" and so on, with no upper
    /// bound.
    /// </summary>
    private static string BuildUniquePoseAssetPath(string posesDirectory, string fileName)
    {
        var baseName = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var path = Path.Combine(posesDirectory, fileName);
        var counter = 2;

        while (File.Exists(path) || File.Exists(BootstrapAssetMetadataStore.GetMetadataPath(path)))
        {
            path = Path.Combine(posesDirectory, $"{baseName}-{counter}{extension}");
            counter++;
        }

        return path;
    }

    /// <summary>
    /// Letters and digits are lowercased. Each run of other characters becomes a single hyphen,
    /// leading ones are dropped, and a trailing one is trimmed. For example, " Mano Abierta!! "
    /// becomes "mano-abierta", and "!!!" falls back to "pose-custom".
    /// </summary>
    private static string SlugifyFileName(string value)
    {
        var builder = new System.Text.StringBuilder();
        foreach (var ch in value.Trim())
        {
            // IsLetterOrDigit also accepts non-ASCII letters, so accented names keep those letters
            // in the slug.
            if (char.IsLetterOrDigit(ch))
            {
                builder.Append(char.ToLowerInvariant(ch));
            }
            else if (builder.Length > 0 && builder[^1] != '-')
            {
                builder.Append('-');
            }
        }

        var slug = builder.ToString().Trim('-');
        return !string.IsNullOrWhiteSpace(slug) ? slug : "pose-custom";
    }

    /// <summary>
    /// Checks the active project first, then finds the page by id, throwing if it is absent.
    /// </summary>
    private ComicPage GetRequiredPage(ProjectId projectId, PageId pageId)
    {
        var session = GetRequiredSession(projectId);
        return session.Project.Pages.FirstOrDefault(candidate => candidate.Id == pageId)
            ?? throw new InvalidOperationException($"Page '{pageId}' does not exist in the active project.");
    }

    /// <summary>
    /// Throws if the page or the panel is missing, each with its own message.
    /// </summary>
    private ComicPanel GetRequiredPanel(ProjectId projectId, PageId pageId, PanelId panelId)
    {
        return GetRequiredPage(projectId, pageId).Panels.FirstOrDefault(candidate => candidate.Id == panelId)
            ?? throw new InvalidOperationException($"Panel '{panelId}' does not exist in page '{pageId}'.");
    }

    private PanelScene GetRequiredScene(ProjectId projectId, PageId pageId, PanelId panelId)
    {
        return GetRequiredPanel(projectId, pageId, panelId).Scene;
    }

    /// <summary>
    /// Also validates projectId, so touching a project that is not active throws.
    /// </summary>
    private void TouchProject(ProjectId projectId)
    {
        GetRequiredSession(projectId).Project.Touch();
    }

    /// <summary>
    /// The entry's timestamp is the moment of this call, not the project's UpdatedAtUtc.
    /// </summary>
    private Task TrackRecentAsync(SessionState session, CancellationToken cancellationToken)
    {
        return _recentProjectsStore.TrackAsync(
            new RecentProjectEntry(
                session.Project.Id,
                session.Project.Name,
                session.RootDirectory,
                DateTimeOffset.UtcNow),
            cancellationToken);
    }

    /// <summary>
    /// Copies each component from the domain transform into the application snapshot types.
    /// </summary>
    private static TransformSnapshot MapTransform(Transform3D transform)
    {
        return new TransformSnapshot(
            new SnapshotVector3Value(transform.Position.X, transform.Position.Y, transform.Position.Z),
            new SnapshotQuaternionValue(transform.Rotation.X, transform.Rotation.Y, transform.Rotation.Z, transform.Rotation.W),
            new SnapshotVector3Value(transform.Scale.X, transform.Scale.Y, transform.Scale.Z));
    }

    /// <summary>
    /// A null transform maps to null; a present one goes through the mapper above.
    /// </summary>
    private static TransformSnapshot? MapNullableTransform(Transform3D? transform)
    {
        return transform.HasValue ? MapTransform(transform.Value) : null;
    }

    private static Transform3D? MapOptionalTransform(TransformSnapshot? transform)
    {
        return transform is null ? null : MapTransform(transform);
    }

    /// <summary>
    /// The inverse of the snapshot mapping, copying each component back into the domain value
    /// types.
    /// </summary>
    private static Transform3D MapTransform(TransformSnapshot transform)
    {
        return new Transform3D(
            new Vector3Value(transform.Position.X, transform.Position.Y, transform.Position.Z),
            new QuaternionValue(transform.Rotation.X, transform.Rotation.Y, transform.Rotation.Z, transform.Rotation.W),
            new Vector3Value(transform.Scale.X, transform.Scale.Y, transform.Scale.Z));
    }

    /// <summary>
    /// Any asset type other than Prop or Background, Pose included, becomes a Character node.
    /// </summary>
    private static SceneNodeKind MapNodeKind(AssetType assetType)
    {
        return assetType switch
        {
            AssetType.Prop => SceneNodeKind.Prop,
            AssetType.Background => SceneNodeKind.Background2D,
            _ => SceneNodeKind.Character
        };
    }

    /// <summary>
    /// Comparison ignores case. For example, with "Chair" and "chair 2" present, "Chair" becomes
    /// "Chair 3". A blank base name becomes "Asset".
    /// </summary>
    private static string CreateUniqueNodeName(PanelScene scene, string baseName)
    {
        var normalizedBaseName = string.IsNullOrWhiteSpace(baseName) ? "Asset" : baseName.Trim();
        var existingNames = scene.Nodes
            .Select(node => node.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (!existingNames.Contains(normalizedBaseName))
        {
            return normalizedBaseName;
        }

        // Tries suffixes 2 through 999; if all are taken, a GUID suffix is used instead.
        for (var suffix = 2; suffix < 1000; suffix++)
        {
            var candidate = $"{normalizedBaseName} {suffix}";
            if (!existingNames.Contains(candidate))
            {
                return candidate;
            }
        }

        return $"{normalizedBaseName} {Guid.NewGuid():N}";
    }
}
