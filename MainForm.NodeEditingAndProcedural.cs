/*
 * Handles editor bridge messages that change scene nodes in a panel, manage a project's prefab
 * file, create a project directly and build scenes from procedural templates. Each handler reads a
 * typed payload with GetRequiredPayload, turns string ids into typed ids, and hands the change to
 * _editorSessionFacade. It then replies with a Response whose correlation id is the request's
 * MessageId. Handlers that also emit events send the response first, then a
 * scene.selection.changed event and/or PublishSceneChangedAsync with a short reason tag.
 * Procedural generation expands a template, maps each node to a project asset (importing from the
 * global model library when needed), inserts the nodes, and then adds two lights.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Projects;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Applies a facial expression to a character node and then announces the scene change. Two
    /// fire-and-forget JSON events are posted to a local HTTP endpoint around the apply call, and
    /// neither is awaited.
    /// </summary>
    private async Task HandleSceneCharacterExpressionApplyAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCharacterExpressionApplyCommandDto>(envelope);
        // The event task runs on the thread pool without being awaited, so the expression is
        // applied whether or not the post has finished or succeeded.
        _ = Task.Run(async () =>
        {
            try
            {
                // A new HttpClient is created for each post and disposed when the task ends. The
                // empty catch swallows every failure, including when nothing is listening on the
                // local port.
                using var client = new System.Net.Http.HttpClient();
                await client.PostAsync(
                    "http://127.0.0.1:7780/event",
                    new System.Net.Http.StringContent(
                        System.Text.Json.JsonSerializer.Serialize(new
                        {
                            sessionId = "vrm-expression-video",
                            runId = "pre-fix",
                            hypothesisId = "A",
                            location = "MainForm.cs:HandleSceneCharacterExpressionApplyAsync:entry",
                            message = "[DEBUG] host received character expression apply",
                            data = new
                            {
                                projectId = command.ProjectId,
                                pageId = command.PageId,
                                panelId = command.PanelId,
                                characterNodeId = command.CharacterNodeId,
                                expressionKey = command.ExpressionKey
                            },
                            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        }),
                        System.Text.Encoding.UTF8,
                        "application/json"));
            }
            catch
            {
            }
        });

        // A null BlendWeight falls back to 1f. For example, a payload with no weight applies the
        // expression at weight 1, while 0.4 is passed on unchanged.
        await _editorSessionFacade.ApplyExpressionAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.CharacterNodeId),
            command.ExpressionKey,
            command.BlendWeight ?? 1f,
            CancellationToken.None);

        // This second event is only queued if ApplyExpressionAsync returned without throwing, so a
        // failed apply yields just the entry event.
        _ = Task.Run(async () =>
        {
            try
            {
                using var client = new System.Net.Http.HttpClient();
                await client.PostAsync(
                    "http://127.0.0.1:7780/event",
                    new System.Net.Http.StringContent(
                        System.Text.Json.JsonSerializer.Serialize(new
                        {
                            sessionId = "vrm-expression-video",
                            runId = "pre-fix",
                            hypothesisId = "A",
                            location = "MainForm.cs:HandleSceneCharacterExpressionApplyAsync:applied",
                            message = "[DEBUG] host finished character expression apply",
                            data = new
                            {
                                characterNodeId = command.CharacterNodeId,
                                expressionKey = command.ExpressionKey
                            },
                            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        }),
                        System.Text.Encoding.UTF8,
                        "application/json"));
            }
            catch
            {
            }
        });

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.character.expression.apply.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        // The reason tag "expression-applied" is passed on to PublishSceneChangedAsync so
        // listeners can tell which kind of edit caused the refresh.
        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "expression-applied", envelope.MessageId);
    }

    /// <summary>
    /// Sets or updates a character's animation state: clip, normalized time, repeat count and
    /// playing flag. Unlike the expression and pose handlers, it publishes no scene-changed event
    /// after the response.
    /// </summary>
    private async Task HandleSceneCharacterAnimationApplyAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCharacterAnimationApplyCommandDto>(envelope);

        // AnimationAssetId goes through ParseOptionalAssetId, so the command may leave the clip
        // empty. The other values are forwarded as they arrive.
        await _editorSessionFacade.ApplyAnimationAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.CharacterNodeId),
            ParseOptionalAssetId(command.AnimationAssetId),
            command.NormalizedTime,
            command.AnimationRepeatCount,
            command.IsPlaying,
            CancellationToken.None);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.character.animation.apply.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Replaces a character's per-bone pose adjustments, given as Euler rotations per bone name,
    /// and then publishes a scene-changed event.
    /// </summary>
    private async Task HandleSceneCharacterPoseAdjustmentsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCharacterPoseAdjustmentsUpdateCommandDto>(envelope);

        // A null Adjustments array becomes an empty list before it reaches the facade. Each DTO is
        // copied field by field into a PoseBoneAdjustmentDocument, and ToList materializes it
        // before the call.
        await _editorSessionFacade.UpdatePoseBoneAdjustmentsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.CharacterNodeId),
            (command.Adjustments ?? Array.Empty<PoseBoneAdjustmentDto>())
                .Select(adjustment => new PoseBoneAdjustmentDocument(
                    adjustment.BoneName,
                    adjustment.RotationX,
                    adjustment.RotationY,
                    adjustment.RotationZ))
                .ToList(),
            CancellationToken.None);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.character.pose-adjustments.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "pose-adjustments-updated", envelope.MessageId);
    }

    /// <summary>
    /// Saves a pose as an asset either in the global library or in the active project. The choice
    /// depends only on SaveToGlobalLibrary.
    /// </summary>
    private async Task HandleSceneCharacterPoseAssetSaveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCharacterPoseAssetSaveCommandDto>(envelope);
        ImportedAssetDocument importedAsset;
        // The global path uses the PNG snapshot and its size and ignores ProjectId and
        // ExistingAssetId. The project path uses neither snapshot field.
        if (command.SaveToGlobalLibrary)
        {
            // SaveGlobalPoseAsset is a synchronous call, so this branch does not await anything.
            importedAsset = SaveGlobalPoseAsset(
                command.DisplayName,
                command.PoseJson,
                command.SnapshotBase64Png,
                command.SnapshotWidth,
                command.SnapshotHeight);
        }
        else
        {
            // A blank or whitespace ExistingAssetId becomes null. Otherwise it is parsed, and a
            // malformed id throws before anything is saved.
            importedAsset = await _editorSessionFacade.SavePoseAssetAsync(
                ParseProjectId(command.ProjectId),
                command.DisplayName,
                command.PoseJson,
                string.IsNullOrWhiteSpace(command.ExistingAssetId) ? null : ParseAssetId(command.ExistingAssetId),
                CancellationToken.None);
        }

        // The reply carries the saved asset's id and display name so the caller can refer to the
        // stored pose.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.character.pose-asset.save.response",
            new SceneCharacterPoseAssetSaveResponseDto(
                true,
                importedAsset.AssetId.ToString(),
                importedAsset.DisplayName),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Removes a node, clears the editor selection and publishes a scene-changed event, in that
    /// order.
    /// </summary>
    private async Task HandleSceneNodeRemoveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeRemoveCommandDto>(envelope);

        await _editorSessionFacade.RemoveNodeAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            CancellationToken.None);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.remove.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        // The selection is reset to an empty id list, so no selection can point at the removed
        // node.
        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(
                command.ProjectId,
                command.PageId,
                command.PanelId,
                Array.Empty<string>()),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "node-removed", envelope.MessageId);
    }

    /// <summary>
    /// Duplicates a node and selects the new copy.
    /// </summary>
    private async Task HandleSceneNodeCloneAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeCloneCommandDto>(envelope);
        // CloneNodeAsync returns the id of the copy. That id, not the source NodeId, becomes the
        // sole selected node below.
        var clonedNodeId = await _editorSessionFacade.CloneNodeAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            CancellationToken.None);

        // The response uses the same message type as the request, "scene.node.clone", with no
        // ".response" suffix.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.clone",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(
                command.ProjectId,
                command.PageId,
                command.PanelId,
                [clonedNodeId.ToString()]),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "node-cloned", envelope.MessageId);
    }

    /// <summary>
    /// Swaps the model asset behind an existing node. AssetId is required here and goes through
    /// ParseAssetId.
    /// </summary>
    private async Task HandleSceneNodeReplaceModelAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeReplaceModelCommandDto>(envelope);

        await _editorSessionFacade.ReplaceNodeModelAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            ParseAssetId(command.AssetId),
            CancellationToken.None);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.replace-model",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "node-model-replaced", envelope.MessageId);
    }

    /// <summary>
    /// Creates a bare node from a type, name and transform, then selects it.
    /// </summary>
    private async Task HandleSceneNodeCreateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeCreateCommandDto>(envelope);
        // MapTransform turns the wire transform into the document form inside the
        // SceneNodeInsertDocument.
        var insertedNodeId = await _editorSessionFacade.InsertNodeAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            new SceneNodeInsertDocument(command.NodeType, command.Name, MapTransform(command.Transform)),
            CancellationToken.None);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.create",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        // Selecting the returned id lets the editor focus the node it just asked to create.
        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(
                command.ProjectId,
                command.PageId,
                command.PanelId,
                [insertedNodeId.ToString()]),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "node-created", envelope.MessageId);
    }

    /// <summary>
    /// Places an existing project asset into the panel as a new node and selects it.
    /// </summary>
    private async Task HandleAssetInsertAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetInsertCommandDto>(envelope);
        // The asset id is built with Guid.Parse directly, so a malformed string throws
        // FormatException before the facade is called.
        var insertedNodeId = await _editorSessionFacade.InsertAssetAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            new AssetId(Guid.Parse(command.AssetId)),
            MapTransform(command.Transform),
            CancellationToken.None);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "asset.insert",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(
                command.ProjectId,
                command.PageId,
                command.PanelId,
                [insertedNodeId.ToString()]),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "asset-inserted", envelope.MessageId);
    }

    /// <summary>
    /// Returns the raw contents of prefabs.json in the project root. When the file does not exist,
    /// the response carries null instead of an error.
    /// </summary>
    private async Task HandleProjectPrefabsLoadAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectPrefabsLoadCommandDto>(envelope);
        // EnsureActiveProject both checks the id and returns the project whose RootDirectory holds
        // the file.
        var project = EnsureActiveProject(ParseProjectId(command.ProjectId));
        var path = Path.Combine(project.RootDirectory, "prefabs.json");
        var json = File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.prefabs.load.response",
            new ProjectPrefabsLoadResponseDto(json),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Overwrites the project's prefabs.json with the supplied JSON after checking that it is
    /// non-blank and well formed.
    /// </summary>
    private async Task HandleProjectPrefabsSaveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectPrefabsSaveCommandDto>(envelope);
        var project = EnsureActiveProject(ParseProjectId(command.ProjectId));
        if (string.IsNullOrWhiteSpace(command.Json))
        {
            throw new InvalidOperationException("El JSON de prefabs es obligatorio.");
        }

        try
        {
            // The parsed document is used only for validation and is disposed straight away. The
            // file gets the original text, not a re-serialized form.
            using var document = JsonDocument.Parse(command.Json);
        }
        catch (JsonException ex)
        {
            // A JsonException is rethrown as InvalidOperationException carrying the parser
            // message, so the caller gets the same error type as for a blank payload.
            throw new InvalidOperationException("El JSON de prefabs no es valido: " + ex.Message);
        }

        var path = Path.Combine(project.RootDirectory, "prefabs.json");
        // UTF8Encoding(false) writes the file without a byte order mark and replaces any existing
        // content.
        await File.WriteAllTextAsync(path, command.Json, new UTF8Encoding(false));
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.prefabs.save.response",
            new ProjectPrefabsSaveResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Creates a new project without a dialog, makes it the active project and reports the outcome
    /// in a response instead of throwing.
    /// </summary>
    private async Task HandleProjectCreateDirectAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectCreateDirectCommandDto>(envelope);
        // A blank name becomes "Nivel " followed by the current local time in yyyy-MM-dd HHmm
        // form; otherwise the name is trimmed.
        var projectName = string.IsNullOrWhiteSpace(command.Name)
            ? $"Nivel {DateTime.Now:yyyy-MM-dd HHmm}"
            : command.Name.Trim();
        var destinationDirectory = command.DestinationDirectory?.Trim();
        // With no destination, the user's Documents folder is used if it exists. Otherwise a
        // projects folder under local application data is used.
        if (string.IsNullOrWhiteSpace(destinationDirectory))
        {
            var documentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            destinationDirectory = Directory.Exists(documentsDirectory)
                ? documentsDirectory
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Designer3D", "Projects");
        }

        ProjectDocument project;
        try
        {
            // Pending export sessions are cancelled before the new project replaces the active
            // one.
            CancelAllPendingExportSessions();
            project = await _editorSessionFacade.CreateProjectAsync(projectName, string.Empty, destinationDirectory, CancellationToken.None);
            // The project root is mapped to the web view's project content host before anything
            // else refers to it, and only then is it stored as active. The draft sidecars are
            // loaded from the same root.
            _bridge.MapLocalFolder(WebEditorAppLocator.ProjectContentHostName, project.RootDirectory);
            _activeProject = project;
            _activeSceneComicDraft = LoadSceneComicDraftSidecar(project.RootDirectory);
            _activeSceneComicDraftLibrary = LoadSceneComicDraftLibrarySidecar(project.RootDirectory);
        }
        catch (Exception ex)
        {
            // Any exception from the steps above is reported as Success false with the exception
            // message. If the failure comes after _activeProject was assigned, that assignment
            // stays in place.
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.create.direct.response",
                new ProjectCreateDialogResponseDto(
                    Success: false,
                    ProjectPath: null,
                    Message: ex.Message),
                correlationId: envelope.MessageId);
            return;
        }

        // PanelCount is summed over all pages. For example, pages with 3 and 4 panels report
        // PageCount 2 and PanelCount 7.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.create.direct.response",
            new ProjectCreateDialogResponseDto(
                Success: true,
                ProjectPath: project.RootDirectory,
                Message: null,
                ProjectId: project.ProjectId.ToString(),
                ProjectName: project.Name,
                PageCount: project.Pages.Count,
                PanelCount: project.Pages.Sum(page => page.Panels.Count),
                FormatVersion: project.FormatVersion),
            correlationId: envelope.MessageId);
        // Errors while publishing the opened event are swallowed, so the success response already
        // sent still holds.
        try { await PublishProjectOpenedEventAsync(project, envelope.MessageId); } catch { }
    }

    /// <summary>
    /// Expands a procedural template and inserts every node that resolves to an asset into the
    /// panel. It then adds two lights and returns all inserted node ids.
    /// </summary>
    private async Task HandleSceneProceduralGenerateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneProceduralGenerateCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);
        var pageId = ParsePageId(command.PageId);
        var panelId = ParsePanelId(command.PanelId);
        // A non-positive scale falls back to 1.0. For example, 0 or -2 both become 1.0, while 1.5
        // is kept.
        var scale = command.Scale > 0 ? command.Scale : 1.0;

        // The catalog cache, engine and resolver are built fresh for each request over the global
        // library root, so nothing is shared between calls.
        var cache = new global::MeldeTro.McpSceneArchitect.Catalog.AssetCatalogCache(
            new global::MeldeTro.McpSceneArchitect.Catalog.GlobalLibraryScanner(_globalModelLibrary.RootDirectory));
        var engine = new global::MeldeTro.McpSceneArchitect.Procedural.ProceduralEngine(cache);
        var assetResolver = new global::MeldeTro.McpSceneArchitect.Procedural.SmartAssetResolver(cache);
        var proceduralNodes = ExpandProceduralTemplate(engine, command.TemplateId, command.Style, scale);

        // Cargar catalogos una sola vez para resolver todos los AssetReferences.
        var globalCatalog = _globalModelLibrary.GetCatalog();
        // Passing null filters fetches the whole project asset catalog once, before the loop.
        var projectCatalog = await _editorSessionFacade.GetAssetsCatalogAsync(null, null, null, cancellationToken: CancellationToken.None);

        // Display names map to asset ids here, ignoring case. Several nodes that use the same
        // model therefore cause at most one import in a request.
        var assetIdByName = new Dictionary<string, AssetId>(StringComparer.OrdinalIgnoreCase);
        var nodeIds = new List<string>();

        foreach (var node in proceduralNodes)
        {
            // A node whose reference resolves to no catalog entry is skipped and adds nothing to
            // nodeIds.
            var resolved = assetResolver.Resolve(node.AssetReference);
            if (resolved.Entry is null)
            {
                continue;
            }

            var displayName = resolved.Entry.DisplayName;
            if (!assetIdByName.TryGetValue(displayName, out var assetId))
            {
                // Project assets are checked first by display name, ignoring case. An asset
                // already in the project is reused instead of being imported again.
                var projectAsset = projectCatalog.FirstOrDefault(item =>
                    string.Equals(item.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
                if (projectAsset is not null)
                {
                    assetId = projectAsset.AssetId;
                }
                else
                {
                    var globalAsset = globalCatalog.FirstOrDefault(item =>
                        string.Equals(item.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
                    // A name found in neither catalog skips the node. Because such names are not
                    // cached, the lookup runs again for each later node that uses them.
                    if (globalAsset is null)
                    {
                        continue;
                    }

                    // The global asset's file is imported into the project, and its metadata is
                    // copied onto the new asset so its display name matches later lookups.
                    var sourcePath = _globalModelLibrary.ResolveFilePath(globalAsset.PrimaryFilePath);
                    var importedAsset = await _editorSessionFacade.ImportAssetAsync(
                        projectId,
                        sourcePath,
                        globalAsset.Category,
                        CancellationToken.None);
                    await _editorSessionFacade.UpdateAssetMetadataAsync(
                        projectId,
                        importedAsset.AssetId,
                        new AssetMetadataUpdateDocument(
                            globalAsset.DisplayName,
                            globalAsset.LibraryType,
                            globalAsset.SourceName,
                            globalAsset.IsValidated,
                            globalAsset.SpriteSheet),
                        CancellationToken.None);
                    assetId = importedAsset.AssetId;
                }
                assetIdByName[displayName] = assetId;
            }

            // BuildProceduralTransform derives the node's transform from the procedural node.
            var transform = BuildProceduralTransform(node);
            var insertedNodeId = await _editorSessionFacade.InsertAssetAsync(
                projectId,
                pageId,
                panelId,
                assetId,
                transform,
                CancellationToken.None);
            nodeIds.Add(insertedNodeId.ToString());
        }

        // Luz direccional (sol)
        var sunNodeId = await InsertProceduralLightAsync(projectId, pageId, panelId,
            "Sun", 10, 15, 5, "#fff5e0", 1.0f, 100, true);
        nodeIds.Add(sunNodeId.ToString());

        // Luz ambiental suave
        var ambNodeId = await InsertProceduralLightAsync(projectId, pageId, panelId,
            "Ambient", -5, 3, 5, "#aaddff", 0.3f, 50, false);
        nodeIds.Add(ambNodeId.ToString());

        // The count sent is nodeIds.Count. Skipped nodes are not included, while both lights are.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.procedural.generate.response",
            new SceneProceduralGenerateResponseDto(nodeIds, nodeIds.Count),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId, command.PageId, command.PanelId, "procedural-generated", envelope.MessageId);
    }

    /// <summary>
    /// Computes a template's node layout without touching the project. Nothing is imported or
    /// inserted, and no active-project check is made.
    /// </summary>
    private async Task HandleSceneProceduralPreviewAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneProceduralPreviewQueryDto>(envelope);
        // The same scale fallback as in generation is applied, so a preview matches what
        // generation would lay out.
        var scale = command.Scale > 0 ? command.Scale : 1.0;

        var engine = new global::MeldeTro.McpSceneArchitect.Procedural.ProceduralEngine(
            new global::MeldeTro.McpSceneArchitect.Catalog.AssetCatalogCache(
                new global::MeldeTro.McpSceneArchitect.Catalog.GlobalLibraryScanner(_globalModelLibrary.RootDirectory)));
        var proceduralNodes = ExpandProceduralTemplate(engine, command.TemplateId, command.Style, scale);

        // Each node keeps its name, asset reference, position, Y rotation and per-axis scale. The
        // reference is sent unresolved.
        var nodes = proceduralNodes.Select(node => new ProceduralNodeDto(
            node.Name,
            node.AssetReference,
            node.PosX,
            node.PosY,
            node.PosZ,
            node.RotY,
            node.ScaleX,
            node.ScaleY,
            node.ScaleZ)).ToList();

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.procedural.preview.response",
            new SceneProceduralPreviewResponseDto(nodes.Count, nodes),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Lists the available procedural templates, passing the requested category straight to
    /// SceneTemplateEngine.ListTemplates.
    /// </summary>
    private async Task HandleSceneProceduralListAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneProceduralListQueryDto>(envelope);
        // Each template becomes an info DTO with its id, display name, description, category and
        // estimated node count for the editor to show.
        var templates = global::MeldeTro.McpSceneArchitect.Templates.SceneTemplateEngine.ListTemplates(command.Category)
            .Select(template => new ProceduralTemplateInfoDto(
                Id: template.Id,
                DisplayName: template.DisplayName,
                Description: template.Description,
                Category: template.Category,
                EstimatedNodes: template.EstimatedNodes))
            .ToList();

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.procedural.list.response",
            new SceneProceduralListResponseDto(templates),
            correlationId: envelope.MessageId);
    }
}
