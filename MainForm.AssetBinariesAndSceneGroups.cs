/*
 * Handles web-view bridge requests for confirming global asset imports, reading asset and
 * thumbnail files, loading project and inspector data, and editing scene selection, groups, form
 * slots and nodes. Each handler reads its typed payload with GetRequiredPayload, converts string
 * ids with the Parse helpers, and calls _editorSessionFacade or _globalModelLibrary. It then sends
 * one Response tagged with envelope.MessageId so the caller can match it to its request.
 * Scene-editing handlers send their response first and then call PublishSceneChangedAsync with a
 * short reason tag. The project structure handler also reloads the shared _activeSceneComicDraft
 * and _activeSceneComicDraftLibrary fields.
 */
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Completes an import that was previewed earlier and stored in _pendingGlobalAssetImports
    /// under PendingImportId. The import runs first. An optional web-view snapshot then becomes its
    /// thumbnail, and a thumbnail problem only adds a warning to an otherwise successful response.
    /// </summary>
    private async Task HandleGlobalAssetImportConfirmAsync(BridgeMessageEnvelope envelope)
    {
        var dto = GetRequiredPayload<GlobalAssetImportConfirmCommandDto>(envelope);
        // No pending entry is found when the id was never stored or was already confirmed and
        // removed. The client gets a failure with status 0 and is told to pick the file again.
        if (!_pendingGlobalAssetImports.TryGetValue(dto.PendingImportId, out var pendingImport))
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "global.asset.import.confirm.response", new AssetImportDialogResponseDto(
                false,
                null,
                null,
                null,
                null,
                "La previsualizacion ya no esta disponible. Vuelve a seleccionar el archivo.",
                0), envelope.MessageId);
            return;
        }

        // If ImportAsset throws, the exception leaves the handler before the Remove below, so the
        // pending entry stays in the dictionary.
        var importedAsset = _globalModelLibrary.ImportAsset(pendingImport.SourceFilePath, pendingImport.ImportCategory);
        string? thumbnailWarning = null;
        // An empty or whitespace snapshot skips the thumbnail step, and the success message then
        // carries no warning.
        if (!string.IsNullOrWhiteSpace(dto.SnapshotBase64Png))
        {
            thumbnailWarning = TryWriteGlobalAssetThumbnail(importedAsset.RelativePath, dto.SnapshotBase64Png);
        }

        // Removing the entry after a successful import makes a second confirm with the same id
        // take the not-available branch above.
        _pendingGlobalAssetImports.Remove(dto.PendingImportId);
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.asset.import.confirm.response", new AssetImportDialogResponseDto(
            true,
            importedAsset.AssetId.ToString(),
            importedAsset.DisplayName,
            importedAsset.Category,
            importedAsset.RelativePath,
            thumbnailWarning is null ? "Modelo agregado a la libreria global." : $"Modelo agregado a la libreria global. {thumbnailWarning}",
            1), envelope.MessageId);
    }

    /// <summary>
    /// Returns null on success or a Spanish warning string otherwise. The catch below turns every
    /// exception into a warning, so this method does not throw to its caller. For an asset at
    /// ".../chair.glb" it writes "chair.thumb.png" in the same folder. It then records that file
    /// name in the sidecar "chair.glb.asset.json".
    /// </summary>
    private string? TryWriteGlobalAssetThumbnail(string assetRelativePath, string snapshotBase64Png)
    {
        try
        {
            var assetFilePath = _globalModelLibrary.ResolveFilePath(assetRelativePath);
            var targetDirectory = Path.GetDirectoryName(assetFilePath);
            // GetDirectoryName gives null or empty for a root or a bare file name, and then there
            // is nowhere to put the thumbnail.
            if (string.IsNullOrWhiteSpace(targetDirectory))
            {
                return "No se pudo resolver la carpeta del asset para el thumbnail.";
            }

            var thumbnailFileName = $"{Path.GetFileNameWithoutExtension(assetFilePath)}.thumb.png";
            var thumbnailFilePath = Path.Combine(targetDirectory, thumbnailFileName);
            // Malformed base64 makes FromBase64String throw, and the catch reports it as a save
            // failure.
            var imageBytes = Convert.FromBase64String(snapshotBase64Png);
            // The PNG is written before the sidecar is checked. If the sidecar is missing or
            // invalid, the image stays on disk without being linked.
            File.WriteAllBytes(thumbnailFilePath, imageBytes);

            var metadataSidecarPath = assetFilePath + ".asset.json";
            if (!File.Exists(metadataSidecarPath))
            {
                return "El asset no tiene metadata para asociar el thumbnail.";
            }

            var metadataJson = File.ReadAllText(metadataSidecarPath);
            // Only a top-level JSON object is accepted. A valid array or scalar gives the
            // invalid-metadata warning, and unparsable text throws and is caught below.
            if (JsonNode.Parse(metadataJson) is not JsonObject metadataObject)
            {
                return "La metadata del asset es invalida; no se asocio el thumbnail.";
            }

            // Stores just the file name, relative to the asset's own folder. Any earlier
            // thumbnailPath is replaced and all other keys are kept.
            metadataObject["thumbnailPath"] = thumbnailFileName;
            File.WriteAllText(metadataSidecarPath, metadataObject.ToJsonString(PayloadJsonOptions));
            return null;
        }
        catch (Exception ex)
        {
            return $"No se pudo guardar el thumbnail: {ex.Message}";
        }
    }

    /// <summary>
    /// Sends the whole file of a project or global asset as base64, with a content type and file
    /// name. The active project's catalog is searched first. The global library is searched only
    /// when the asset is not in that catalog.
    /// </summary>
    private async Task HandleAssetBinaryReadAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<AssetBinaryReadQueryDto>(envelope);
        var projectId = ParseProjectId(query.ProjectId);
        var project = EnsureActiveProject(projectId);
        // Guid.Parse throws FormatException on a malformed id, and nothing here catches it.
        var assetId = new AssetId(Guid.Parse(query.AssetId));

        var asset = (await _editorSessionFacade.GetAssetsCatalogAsync(null, null, null)).FirstOrDefault(item => item.AssetId == assetId);
        var globalAsset = asset is null
            ? _globalModelLibrary.GetCatalog().FirstOrDefault(item => item.AssetId == assetId)
            : null;
        // The id matched neither catalog, so the client gets "Asset no encontrado." with every
        // data field null.
        if (asset is null && globalAsset is null)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "asset.binary.read.response", new AssetBinaryReadResponseDto(
                false,
                null,
                null,
                null,
                "Asset no encontrado."), envelope.MessageId);
            return;
        }

        string? resolvedAssetPath = null;
        if (asset is not null)
        {
            // Project assets resolve against the project root. ResolveAssetFilePath may return
            // null, which the check below treats as unavailable.
            resolvedAssetPath = ResolveAssetBinaryPath(
                project.RootDirectory,
                asset.PrimaryFilePath,
                asset.OptimizedFilePath,
                query.PreferredRelativePath);
        }
        else if (globalAsset is not null)
        {
            // Errors from the global library while resolving the path become null. The client then
            // gets the same "not available" reply as for a missing file, not an exception.
            try
            {
                resolvedAssetPath = ResolveGlobalAssetBinaryPath(globalAsset, query.PreferredRelativePath);
            }
            catch
            {
                resolvedAssetPath = null;
            }
        }

        // A null path and a path with no file on disk both give the same failure reply.
        if (resolvedAssetPath is null || !File.Exists(resolvedAssetPath))
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "asset.binary.read.response", new AssetBinaryReadResponseDto(
                false,
                null,
                null,
                null,
                "Archivo del asset no disponible."), envelope.MessageId);
            return;
        }

        // The full file is loaded into memory, and base64 makes the payload about a third larger
        // than the file.
        var bytes = await File.ReadAllBytesAsync(resolvedAssetPath);
        await _bridge.SendAsync(BridgeMessageKind.Response, "asset.binary.read.response", new AssetBinaryReadResponseDto(
            true,
            Convert.ToBase64String(bytes),
            GetAssetContentType(resolvedAssetPath),
            Path.GetFileName(resolvedAssetPath),
            null), envelope.MessageId);
    }

    /// <summary>
    /// Returns null when no usable relative path is left. Otherwise the global library turns the
    /// chosen relative path into a full file path.
    /// </summary>
    private string? ResolveGlobalAssetBinaryPath(AssetCatalogItem asset, string? preferredRelativePath)
    {
        var candidate = ResolvePreferredAssetRelativePath(asset.PrimaryFilePath, asset.OptimizedFilePath, preferredRelativePath);
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return null;
        }

        return _globalModelLibrary.ResolveFilePath(candidate);
    }

    /// <summary>
    /// Picks the relative path and resolves it under the given project root. ResolveAssetFilePath's
    /// null result is passed on to the caller unchanged.
    /// </summary>
    private static string? ResolveAssetBinaryPath(string projectRootDirectory, string primaryRelativePath, string? optimizedRelativePath, string? preferredRelativePath)
    {
        var candidate = ResolvePreferredAssetRelativePath(primaryRelativePath, optimizedRelativePath, preferredRelativePath);

        return ResolveAssetFilePath(projectRootDirectory, candidate);
    }

    /// <summary>
    /// Uses a requested path only when it matches one of the asset's own two paths, ignoring case.
    /// Otherwise the optimized file is preferred over the primary one. Example: primary "a.fbx",
    /// optimized "a.glb". Preferred "A.FBX" returns "A.FBX" with the requested casing, and
    /// preferred "b.png" or none returns "a.glb". With no optimized file, "a.fbx" is returned.
    /// </summary>
    private static string? ResolvePreferredAssetRelativePath(string primaryRelativePath, string? optimizedRelativePath, string? preferredRelativePath)
    {
        if (!string.IsNullOrWhiteSpace(preferredRelativePath))
        {
            if (string.Equals(preferredRelativePath, optimizedRelativePath, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(preferredRelativePath, primaryRelativePath, StringComparison.OrdinalIgnoreCase))
            {
                return preferredRelativePath;
            }
        }

        return optimizedRelativePath ?? primaryRelativePath;
    }

    /// <summary>
    /// Resolves the client-supplied relative path directly under the active project's root, without
    /// looking anything up in the catalog. The file is then sent as base64 in the same shape as
    /// asset binaries.
    /// </summary>
    private async Task HandleThumbnailBinaryReadAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<ThumbnailBinaryReadQueryDto>(envelope);
        var projectId = ParseProjectId(query.ProjectId);
        var project = EnsureActiveProject(projectId);
        var resolvedThumbnailPath = ResolveAssetFilePath(project.RootDirectory, query.RelativePath);
        if (resolvedThumbnailPath is null || !File.Exists(resolvedThumbnailPath))
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "thumbnail.binary.read.response", new ThumbnailBinaryReadResponseDto(
                false,
                null,
                null,
                null,
                "Miniatura no disponible."), envelope.MessageId);
            return;
        }

        var bytes = await File.ReadAllBytesAsync(resolvedThumbnailPath);
        await _bridge.SendAsync(BridgeMessageKind.Response, "thumbnail.binary.read.response", new ThumbnailBinaryReadResponseDto(
            true,
            Convert.ToBase64String(bytes),
            GetAssetContentType(resolvedThumbnailPath),
            Path.GetFileName(resolvedThumbnailPath),
            null), envelope.MessageId);
    }

    /// <summary>
    /// Reloads both comic-draft sidecars from this project's root on every structure request. Later
    /// code that reads the shared draft fields then sees this project's data. The response is built
    /// from these newly loaded values.
    /// </summary>
    private async Task HandleProjectStructureGetAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<ProjectStructureQueryDto>(envelope);
        var projectId = ParseProjectId(query.ProjectId);
        var project = await _editorSessionFacade.GetProjectStructureAsync(projectId);
        _activeSceneComicDraft = LoadSceneComicDraftSidecar(project.RootDirectory);
        _activeSceneComicDraftLibrary = LoadSceneComicDraftLibrarySidecar(project.RootDirectory);
        var response = MapProjectStructure(project, _activeSceneComicDraft, _activeSceneComicDraftLibrary);
        await _bridge.SendAsync(BridgeMessageKind.Response, "project.structure.get.response", response, envelope.MessageId);
    }

    /// <summary>
    /// Turns every incoming node id into a scene node id and returns the facade's inspector result,
    /// mapped to its DTO.
    /// </summary>
    private async Task HandleSceneInspectorGetAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<SceneInspectorQueryDto>(envelope);
        var result = await _editorSessionFacade.GetSceneInspectorAsync(
            ParseProjectId(query.ProjectId),
            ParsePageId(query.PageId),
            ParsePanelId(query.PanelId),
            query.NodeIds.Select(ParseSceneNodeId).ToList());

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.inspector.get.response",
            MapSceneInspector(result),
            envelope.MessageId);
    }

    /// <summary>
    /// The response only confirms success. The ids that the facade returns as selected, not the
    /// requested ones, go out afterwards in a scene.selection.changed event that reuses the
    /// request's message id.
    /// </summary>
    private async Task HandleSceneNodeSelectAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeSelectCommandDto>(envelope);
        var selectedIds = await _editorSessionFacade.SelectNodesAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.NodeIds.Select(ParseSceneNodeId).ToList());

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.select.response",
            new OperationResponseDto(true),
            envelope.MessageId);

        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(
                command.ProjectId,
                command.PageId,
                command.PanelId,
                selectedIds.Select(id => id.ToString()).ToList()),
            envelope.MessageId);
    }

    /// <summary>
    /// The response returns the group as the facade created it, including member ids, pivot and
    /// object path, so the client does not need to rebuild it from its request.
    /// </summary>
    private async Task HandleSceneGroupCreateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneGroupCreateCommandDto>(envelope);
        var group = await _editorSessionFacade.CreateSceneGroupAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.Name,
            command.NodeIds.Select(ParseSceneNodeId).ToList());

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.group.create.response",
            new SceneGroupCreateResponseDto(new SceneGroupDto(
                group.GroupId.ToString(),
                group.Name,
                group.MemberNodeIds.Select(id => id.ToString()).ToList(),
                new Vector3Dto(group.Pivot.X, group.Pivot.Y, group.Pivot.Z),
                MapObjectPathPayload(group.ObjectPath))),
            envelope.MessageId);

        // The change notification goes out only after the response, with "group-created" as its
        // reason.
        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "group-created", envelope.MessageId);
    }

    /// <summary>
    /// Dissolves the group named by GroupId, confirms, then announces "group-dissolved".
    /// </summary>
    private async Task HandleSceneGroupDissolveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneGroupDissolveCommandDto>(envelope);
        await _editorSessionFacade.DissolveSceneGroupAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeGroupId(command.GroupId));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.group.dissolve.response",
            new OperationResponseDto(true),
            envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "group-dissolved", envelope.MessageId);
    }

    /// <summary>
    /// Renames the group, confirms, then announces "group-renamed".
    /// </summary>
    private async Task HandleSceneGroupRenameAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneGroupRenameCommandDto>(envelope);
        await _editorSessionFacade.RenameSceneGroupAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeGroupId(command.GroupId),
            command.Name);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.group.rename.response",
            new OperationResponseDto(true),
            envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "group-renamed", envelope.MessageId);
    }

    /// <summary>
    /// Builds a bound only when its X value is present, and a missing Y or Z becomes 0. Example:
    /// BoundsMinX 1, BoundsMinY null and BoundsMinZ 2 give (1, 0, 2). If X is null, the whole bound
    /// is null even when Y or Z are given. The interaction mode is always parsed here, so an
    /// unknown value becomes Billboard.
    /// </summary>
    private async Task HandleSceneFormSlotCreateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneFormSlotCreateCommandDto>(envelope);
        var document = new FormSlotCreateDocument(
            command.MeshName,
            command.Name,
            command.Description,
            command.BoundsMinX.HasValue ? new Vector3Value(command.BoundsMinX.Value, command.BoundsMinY.GetValueOrDefault(), command.BoundsMinZ.GetValueOrDefault()) : null,
            command.BoundsMaxX.HasValue ? new Vector3Value(command.BoundsMaxX.Value, command.BoundsMaxY.GetValueOrDefault(), command.BoundsMaxZ.GetValueOrDefault()) : null,
            command.Width,
            command.Height,
            ParseFormSlotInteractionMode(command.InteractionMode),
            command.UpdateFrequencyHz,
            command.BezelMesh,
            command.Hints is null
                ? null
                : new MeldeTro.Domain.Scenes.FormSlotVsHints(command.Hints.SuggestedFormType, command.Hints.Category, command.Hints.Priority));

        // The response echoes the slot the facade returns, including bounds and mode as stored,
        // rather than the request values.
        var slot = await _editorSessionFacade.AddFormSlotAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            document);

        var response = new FormSlotDto(
            slot.Id,
            slot.Name,
            slot.Description,
            slot.MeshName,
            slot.BoundsMin.X, slot.BoundsMin.Y, slot.BoundsMin.Z,
            slot.BoundsMax.X, slot.BoundsMax.Y, slot.BoundsMax.Z,
            slot.Width,
            slot.Height,
            slot.InteractionMode.ToString(),
            slot.UpdateFrequencyHz,
            slot.BezelMesh,
            slot.Hints is null
                ? null
                : new FormSlotVsHintsDto(slot.Hints.SuggestedFormType, slot.Hints.Category, slot.Hints.Priority));

        await _bridge.SendAsync(BridgeMessageKind.Response, "scene.form-slot.create.response",
            new SceneFormSlotCreateResponseDto(response), envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "form-slot-created", envelope.MessageId);
    }

    /// <summary>
    /// Uses the same bound rules as create. A null InteractionMode stays null instead of falling
    /// back to Billboard, and the other nullable fields are passed on as sent.
    /// </summary>
    private async Task HandleSceneFormSlotUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneFormSlotUpdateCommandDto>(envelope);
        var document = new FormSlotUpdateDocument(
            command.Name,
            command.Description,
            command.BoundsMinX.HasValue ? new Vector3Value(command.BoundsMinX.Value, command.BoundsMinY.GetValueOrDefault(), command.BoundsMinZ.GetValueOrDefault()) : null,
            command.BoundsMaxX.HasValue ? new Vector3Value(command.BoundsMaxX.Value, command.BoundsMaxY.GetValueOrDefault(), command.BoundsMaxZ.GetValueOrDefault()) : null,
            command.Width,
            command.Height,
            command.InteractionMode is not null ? ParseFormSlotInteractionMode(command.InteractionMode) : null,
            command.UpdateFrequencyHz,
            command.BezelMesh,
            command.Hints is null
                ? null
                : new MeldeTro.Domain.Scenes.FormSlotVsHints(command.Hints.SuggestedFormType, command.Hints.Category, command.Hints.Priority));

        // Updates the slot given by SlotId. The reply carries only a success flag, so the client
        // learns the new state through the scene-changed event.
        await _editorSessionFacade.UpdateFormSlotAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.SlotId,
            document);

        await _bridge.SendAsync(BridgeMessageKind.Response, "scene.form-slot.update.response",
            new OperationResponseDto(true), envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "form-slot-updated", envelope.MessageId);
    }

    /// <summary>
    /// Removes the slot, confirms, then announces "form-slot-removed".
    /// </summary>
    private async Task HandleSceneFormSlotRemoveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneFormSlotRemoveCommandDto>(envelope);
        await _editorSessionFacade.RemoveFormSlotAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.SlotId);

        await _bridge.SendAsync(BridgeMessageKind.Response, "scene.form-slot.remove.response",
            new OperationResponseDto(true), envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "form-slot-removed", envelope.MessageId);
    }

    /// <summary>
    /// Parses case-insensitively, so "billboard" and "BILLBOARD" both match. A null or unrecognised
    /// text falls back to Billboard instead of failing.
    /// </summary>
    private static MeldeTro.Domain.Scenes.FormSlotInteractionMode ParseFormSlotInteractionMode(string value) =>
        Enum.TryParse<MeldeTro.Domain.Scenes.FormSlotInteractionMode>(value, ignoreCase: true, out var m)
            ? m
            : MeldeTro.Domain.Scenes.FormSlotInteractionMode.Billboard;

    /// <summary>
    /// Renames one node, confirms, then announces "node-renamed".
    /// </summary>
    private async Task HandleSceneNodeRenameAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeRenameCommandDto>(envelope);
        await _editorSessionFacade.RenameNodeAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            command.Name);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.rename.response",
            new OperationResponseDto(true),
            envelope.MessageId);

        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "node-renamed", envelope.MessageId);
    }

    /// <summary>
    /// Converts the DTO transform with MapTransform before applying it. This reply's message name
    /// has no ".response" suffix, unlike the other handlers in this class.
    /// </summary>
    private async Task HandleSceneNodeTransformUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeTransformUpdateCommandDto>(envelope);
        await _editorSessionFacade.UpdateNodeTransformAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            MapTransform(command.Transform));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.transform.update",
            new OperationResponseDto(true),
            envelope.MessageId);

        // Publishes "node-transform-updated" after the reply, matching the other scene edits.
        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "node-transform-updated", envelope.MessageId);
    }
}
