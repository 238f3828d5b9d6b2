/*
 * Handles web-view bridge commands that save or rename a project, edit its pages and panels,
 * generate panel thumbnails and query the asset catalog. Each handler takes the typed payload from
 * the envelope, turns the string ids into domain ids, calls the editor session facade, and sends a
 * response whose correlation id is the incoming envelope's MessageId so the caller can match it to
 * its request. Handlers that rename, add, clone or remove pages, and the one that renames panels,
 * reload the cached _activeProject structure from the facade afterwards. Saving applies per-node
 * path and sensor overrides one at a time and gathers their failures, then saves the project,
 * writes the comic draft sidecars, replies and publishes a saved notification.
 */
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using Vector3Value = MeldeTro.Domain.Common.Mathematics.Vector3Value;
using MeldeTro.Domain.Scenes;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Applies every path override, then every sensor override, then saves. A failing override is
    /// logged and recorded but never stops the loop or the save, so the reply can report a partial
    /// success.
    /// </summary>
    private async Task HandleProjectSaveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectSaveCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);

        // The log file sits next to the executable. Log swallows any write error, so a locked or
        // read-only file cannot break the save.
        var logPath = Path.Combine(AppContext.BaseDirectory, "save-overrides.log");
        void Log(string msg) { try { File.AppendAllText(logPath, GetUtcTimestampText() + " | " + msg + "\n"); } catch {} }

        // Holds one Spanish message per failed override; the reply joins these for the user.
        var overrideErrors = new List<string>();

        // Persist node object path overrides from the command DTO.
        var pathOverrideCount = command.ObjectPathOverrides?.Count ?? 0;
        Log($"SAVE: objectPathOverrides count={pathOverrideCount}");
        // The property pattern is false for both a null list and an empty one, so neither case
        // enters the loop.
        if (command.ObjectPathOverrides is { Count: > 0 })
        {
            foreach (var ovr in command.ObjectPathOverrides)
            {
                try
                {
                    ObjectPath? objPath = null;
                    // Only a path with at least two waypoints becomes an ObjectPath. With zero or
                    // one waypoint, or no path at all, objPath stays null and null is passed to
                    // the facade for that node.
                    if (ovr.ObjectPath is { Waypoints: { Count: >= 2 } wp })
                    {
                        // The TryParse results are ignored. An unknown or null text leaves the out
                        // value at the enum's default (zero) value, so a bad interpolation, align
                        // or follow mode never throws here.
                        Enum.TryParse<ObjectPathInterpolation>(ovr.ObjectPath.Interpolation, ignoreCase: true, out var interp);
                        Enum.TryParse<ObjectPathAlignMode>(ovr.ObjectPath.AlignMode, ignoreCase: true, out var align);
                        Enum.TryParse<ObjectPathSurfaceFollowMode>(ovr.ObjectPath.SurfaceFollowMode, ignoreCase: true, out var surfaceFollow);
                        // A blank path id falls back to one built from the node id, e.g. NodeId
                        // "n7" gives "path-n7"; a blank name becomes "Path".
                        objPath = new ObjectPath(
                            pathId: string.IsNullOrWhiteSpace(ovr.ObjectPath.PathId) ? $"path-{ovr.NodeId}" : ovr.ObjectPath.PathId!,
                            name: string.IsNullOrWhiteSpace(ovr.ObjectPath.Name) ? "Path" : ovr.ObjectPath.Name!,
                            waypoints: wp.Select(w => new Vector3Value(w.X, w.Y, w.Z)).ToList(),
                            isClosed: ovr.ObjectPath.IsClosed,
                            interpolation: interp,
                            alignMode: align,
                            alignTargetNodeId: ovr.ObjectPath.AlignTargetNodeId,
                            heightOffset: ovr.ObjectPath.HeightOffset,
                            surfaceFollowMode: surfaceFollow);
                    }
                    // The waypoint count is read from the DTO, so a one-waypoint override logs
                    // waypoints=1 together with isNull=True.
                    Log($"  PATH OVERRIDE: nodeId={ovr.NodeId}, isNull={objPath == null}, waypoints={ovr.ObjectPath?.Waypoints?.Count ?? 0}");
                    // The page, panel and node ids are parsed inside the try, so a malformed id
                    // fails only this override and lands in the catch below.
                    await _editorSessionFacade.UpdateNodeObjectPathAsync(
                        projectId,
                        ParsePageId(ovr.PageId),
                        ParsePanelId(ovr.PanelId),
                        ParseSceneNodeId(ovr.NodeId),
                        objPath);
                }
                catch (Exception pathEx)
                {
                    Log($"  PATH OVERRIDE ERROR: nodeId={ovr.NodeId}, error={pathEx.Message}");
                    // The message names the node and the exception text; the loop then moves on to
                    // the next override.
                    overrideErrors.Add($"ruta del nodo {ovr.NodeId} ({pathEx.Message})");
                }
            }
        }

        // Persist node proximity sensor overrides from the command DTO.
        var sensorOverrideCount = command.SensorOverrides?.Count ?? 0;
        Log($"SAVE: sensorOverrides count={sensorOverrideCount}");
        if (command.SensorOverrides is { Count: > 0 })
        {
            foreach (var ovr in command.SensorOverrides)
            {
                try
                {
                    // Stays null when the DTO has a null or empty sensor list, and that null is
                    // what reaches the facade.
                    List<ProximitySensor>? sensors = null;
                    if (ovr.Sensors is { Count: > 0 })
                    {
                        sensors = new List<ProximitySensor>();
                        foreach (var sensorDto in ovr.Sensors)
                        {
                            // As with paths, unparseable enum texts silently become each enum's
                            // default value.
                            Enum.TryParse<ProximityTargetType>(sensorDto.TargetType, ignoreCase: true, out var targetType);
                            Enum.TryParse<ProximityZoneShape>(sensorDto.ZoneShape, ignoreCase: true, out var zoneShape);
                            Enum.TryParse<ProximityTriggerMode>(sensorDto.TriggerMode, ignoreCase: true, out var triggerMode);
                            // Actions of type "RevealAnnotation", matched case-insensitively, are
                            // dropped before conversion. A null action list yields an empty list,
                            // and an unknown action type becomes the default ProximityActionType.
                            var legacyActions = sensorDto.Actions?
                                .Where(a => !string.Equals(a.Type, "RevealAnnotation", StringComparison.OrdinalIgnoreCase))
                                .Select(a =>
                            {
                                Enum.TryParse<ProximityActionType>(a.Type, ignoreCase: true, out var actionType);
                                return new ProximitySensorAction(actionType, a.ScriptId);
                            }).ToList() ?? new List<ProximitySensorAction>();
                            // HalfExtents is copied only when the DTO carries one; otherwise the
                            // sensor gets null half extents.
                            sensors.Add(new ProximitySensor(
                                sensorId: sensorDto.SensorId,
                                name: sensorDto.Name,
                                enabled: sensorDto.Enabled,
                                targetType: targetType,
                                targetNodeId: sensorDto.TargetNodeId,
                                zoneShape: zoneShape,
                                radius: sensorDto.Radius,
                                halfExtents: sensorDto.HalfExtents is { } he ? new Vector3Value(he.X, he.Y, he.Z) : null,
                                triggerMode: triggerMode,
                                hysteresisFactor: sensorDto.HysteresisFactor,
                                actions: legacyActions));
                        }
                    }
                    // Ids are parsed here inside the try, so one bad id only records an error for
                    // this node.
                    await _editorSessionFacade.UpdateNodeProximitySensorsAsync(
                        projectId,
                        ParsePageId(ovr.PageId),
                        ParsePanelId(ovr.PanelId),
                        ParseSceneNodeId(ovr.NodeId),
                        sensors);
                }
                catch (Exception sensorEx)
                {
                    Log($"  SENSOR OVERRIDE ERROR: nodeId={ovr.NodeId}, error={sensorEx.Message}");
                    overrideErrors.Add($"sensores del nodo {ovr.NodeId} ({sensorEx.Message})");
                }
            }
        }

        // Runs after all overrides whether or not any failed. An exception from the save itself is
        // not caught in this method.
        var result = await _editorSessionFacade.SaveProjectAsync(projectId);
        _activeProject = result.Project;
        // The drafts from the command replace the cached ones before each is written as a sidecar
        // in the saved project's root directory.
        _activeSceneComicDraft = command.SceneComicDraft;
        SaveSceneComicDraftSidecar(result.RootDirectory, _activeSceneComicDraft);
        _activeSceneComicDraftLibrary = command.SceneComicDraftLibrary;
        SaveSceneComicDraftLibrarySidecar(result.RootDirectory, _activeSceneComicDraftLibrary);

        Log($"SAVE completed at {result.SavedAtUtc}");

        // Success is true only when no override failed. Otherwise it is false with a message
        // listing the failures joined by "; ", although the project itself was still saved; e.g.
        // two failed nodes give two clauses after the prefix.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.save.response",
            overrideErrors.Count == 0
                ? new OperationResponseDto(true)
                : new OperationResponseDto(false, "Proyecto guardado, pero no se aplicaron: " + string.Join("; ", overrideErrors)),
            correlationId: envelope.MessageId);

        // The saved notification goes out only after the response has been sent, using the same
        // message id.
        await PublishProjectSavedAsync(result, envelope.MessageId);
    }

    /// <summary>
    /// Renames through the facade and replies with the name the facade returns, which is what the
    /// client sees even if it differs from the requested text.
    /// </summary>
    private async Task HandleProjectRenameAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectRenameCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        var newName = await _editorSessionFacade.RenameProjectAsync(projectId, command.NewName);

        // The cached structure is reloaded only when the renamed project is the one currently
        // open; renaming another project leaves the cache untouched.
        if (_activeProject is not null && _activeProject.ProjectId == projectId)
        {
            _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);
        }

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.rename.response",
            new ProjectRenameResponseDto(command.ProjectId, newName),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// A null title is sent to the facade as an empty string, and the new page id goes back to the
    /// client as text.
    /// </summary>
    private async Task HandleProjectPageAddAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectPageAddCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        var pageId = await _editorSessionFacade.AddPageAsync(projectId, command.Title ?? string.Empty);
        // Reloading after the add keeps _activeProject in step with the page list the facade now
        // holds.
        _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.page.add.response",
            new ProjectPageAddResponseDto(Success: true, PageId: pageId.ToString()),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Removes the page, reloads the cached structure, and replies with a plain success flag.
    /// </summary>
    private async Task HandleProjectPageRemoveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectPageRemoveCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        var pageId = ParsePageId(command.PageId);
        await _editorSessionFacade.RemovePageAsync(projectId, pageId);
        _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.page.remove.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// The facade creates the copy and returns its id; the reply carries that new id, not the
    /// source id.
    /// </summary>
    private async Task HandleProjectPageCloneAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectPageCloneCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        var sourcePageId = ParsePageId(command.SourcePageId);
        var clonedPageId = await _editorSessionFacade.ClonePageAsync(projectId, sourcePageId);
        _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.page.clone.response",
            new ProjectPageCloneResponseDto(Success: true, PageId: clonedPageId.ToString()),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// The title goes to the facade as received, with no null substitution, unlike page and panel
    /// add.
    /// </summary>
    private async Task HandleProjectPageRenameAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectPageRenameCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        var pageId = ParsePageId(command.PageId);
        await _editorSessionFacade.RenamePageAsync(projectId, pageId, command.Title);
        _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.page.rename.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Applies a named layout key to one page; this handler does not reload _activeProject
    /// afterwards.
    /// </summary>
    private async Task HandlePageLayoutApplyAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PageLayoutApplyCommandDto>(envelope);
        await _editorSessionFacade.ApplyPageLayoutAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            command.LayoutKey);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.layout.apply.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// A null title becomes an empty string; the reply returns the new panel id as text, and the
    /// cached structure is not reloaded here.
    /// </summary>
    private async Task HandlePagePanelAddAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelAddCommandDto>(envelope);
        var panelId = await _editorSessionFacade.AddPanelAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            command.Title ?? string.Empty);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.add.response",
            new PagePanelAddResponseDto(Success: true, PanelId: panelId.ToString()),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Among the panel handlers, only renaming reloads _activeProject after the change.
    /// </summary>
    private async Task HandlePagePanelRenameAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelRenameCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        await _editorSessionFacade.RenamePanelAsync(
            projectId,
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.Title);
        _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.rename.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Removes the panel identified by project, page and panel id, then replies with a plain
    /// success flag.
    /// </summary>
    private async Task HandlePagePanelRemoveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelRemoveCommandDto>(envelope);
        await _editorSessionFacade.RemovePanelAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.remove.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// The reply carries the id of the new panel created from the source panel.
    /// </summary>
    private async Task HandlePagePanelCloneAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelCloneCommandDto>(envelope);
        var clonedPanelId = await _editorSessionFacade.ClonePanelAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.SourcePanelId));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.clone.response",
            new PagePanelCloneResponseDto(Success: true, PanelId: clonedPanelId.ToString()),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Both page ids go through ParsePageId, so a malformed source or target id throws before the
    /// move reaches the facade.
    /// </summary>
    private async Task HandlePagePanelMoveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelMoveCommandDto>(envelope);
        await _editorSessionFacade.MovePanelAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.SourcePageId),
            ParsePageId(command.TargetPageId),
            ParsePanelId(command.PanelId));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.move.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Position and size are passed to the facade exactly as received, with no range checks in this
    /// method.
    /// </summary>
    private async Task HandlePagePanelBoundsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelBoundsUpdateCommandDto>(envelope);
        await _editorSessionFacade.UpdatePanelBoundsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.X,
            command.Y,
            command.Width,
            command.Height);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.bounds.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Zoom and focus point are forwarded unchanged to the facade.
    /// </summary>
    private async Task HandlePagePanelFramingUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelFramingUpdateCommandDto>(envelope);
        await _editorSessionFacade.UpdatePanelFramingAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            command.Zoom,
            command.FocusX,
            command.FocusY);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.framing.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Decodes an optional base64 PNG snapshot and lets the facade build the thumbnail, then
    /// replies and publishes a notification.
    /// </summary>
    private async Task HandlePagePanelThumbnailGenerateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<PagePanelThumbnailGenerateCommandDto>(envelope);

        byte[]? snapshotPng = null;
        // A null, empty or whitespace string skips decoding and leaves the snapshot null.
        if (!string.IsNullOrWhiteSpace(command.SnapshotBase64Png))
        {
            try
            {
                snapshotPng = Convert.FromBase64String(command.SnapshotBase64Png);
            }
            catch (FormatException)
            {
                // Text that is not valid base64 is treated like a missing snapshot rather than
                // failing the request.
                snapshotPng = null;
            }
        }

        // The snapshot, possibly null, is passed on with the width and height the client reported.
        var descriptor = await _editorSessionFacade.GeneratePanelThumbnailAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            snapshotPng,
            command.SnapshotWidth,
            command.SnapshotHeight);

        // The reply reports the thumbnail's relative path and its size from the returned
        // descriptor.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "page.panel.thumbnail.generate.response",
            new PagePanelThumbnailGenerateResponseDto(
                Success: true,
                ThumbnailPath: descriptor.RelativePath,
                Width: descriptor.Width,
                Height: descriptor.Height),
            correlationId: envelope.MessageId);

        // The notification is built from the command's original string ids together with the
        // descriptor.
        await PublishThumbnailGeneratedAsync(command.ProjectId, command.PageId, command.PanelId, descriptor, envelope.MessageId);
    }

    /// <summary>
    /// Forwards the search text, asset type filter and tag filter to the facade and maps each
    /// returned item with MapAssetCatalogItem into the response list.
    /// </summary>
    private async Task HandleAssetsCatalogGetAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<AssetsCatalogQueryDto>(envelope);
        var items = await _editorSessionFacade.GetAssetsCatalogAsync(query.SearchText, query.AssetTypes, query.Tags);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "assets.catalog.get.response",
            new AssetsCatalogResponseDto(items.Select(MapAssetCatalogItem).ToList()),
            correlationId: envelope.MessageId);
    }
}
