/*
 * Connects the embedded web editor to the desktop host for project opening, recent projects,
 * example projects, export file dialogs and writes, zoom, exit, and WebView title and fullscreen
 * changes. Most handlers read a typed payload from a bridge envelope, do their work, and answer
 * over `_bridge` with a response whose correlation id is the request's MessageId. Handlers that
 * open or create a project send their response first and then a separate project-opened event with
 * the same id. The recent-projects menu and the bridge handlers share `_editorSessionFacade`, so
 * both show the same list. WebView event callbacks are moved onto the UI thread before they touch
 * the form.
 */
using System.IO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Rebuilds the recent-projects submenu from scratch each time it opens, so it always reflects
    /// the facade's current list. Because the method is async void, every failure is caught here
    /// and shown as a disabled menu item rather than left to escape the event handler.
    /// </summary>
    private async void OnRecientesMenuDropDownOpening(object? sender, EventArgs eventArgs)
    {
        // Without a menu item there is nowhere to put entries, so the lookup is skipped entirely.
        if (_recientesMenuItem is null)
        {
            return;
        }

        // Cleared before the await so items from the previous opening never pile up alongside the
        // new ones.
        _recientesMenuItem.DropDownItems.Clear();

        try
        {
            var entries = await _editorSessionFacade.GetRecentProjectsAsync();
            // An empty list still gets one item, disabled, so the submenu never opens blank.
            if (entries.Count == 0)
            {
                _recientesMenuItem.DropDownItems.Add(new ToolStripMenuItem("Sin proyectos recientes")
                {
                    Enabled = false
                });
                return;
            }

            foreach (var entry in entries)
            {
                // The tooltip carries the full root path, which tells apart entries that share a
                // display name.
                var item = new ToolStripMenuItem(entry.Name)
                {
                    ToolTipText = entry.ProjectRootPath
                };

                // The foreach variable is a fresh capture on each pass, so each item opens its own
                // entry's path. This lambda is async void too, so open failures are caught and
                // shown in a message box owned by the form.
                item.Click += async (_, _) =>
                {
                    try
                    {
                        var project = await OpenProjectCoreAsync(entry.ProjectRootPath);
                        // A null correlation id is passed because this open came from the native
                        // menu, not from a bridge request the web side is waiting to match.
                        await PublishProjectOpenedEventAsync(project, correlationId: null);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(
                            this,
                            exception.Message,
                            "Recientes",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                };

                _recientesMenuItem.DropDownItems.Add(item);
            }
        }
        catch (Exception exception)
        {
            // The exception text becomes the label of a disabled item, so a failed lookup stays
            // visible in the menu itself.
            _recientesMenuItem.DropDownItems.Add(new ToolStripMenuItem(exception.Message)
            {
                Enabled = false
            });
        }
    }

    /// <summary>
    /// Announces the host to the web editor as an Event, not a Response. The payload carries a
    /// display name, a version string, the bridge protocol version and a fixed list of message type
    /// names. The list is built fresh on every call.
    /// </summary>
    private Task PublishHostReadyAsync(string? correlationId = null)
    {
        var payload = new HostReadyEventDto(
            "Designer 3D",
            "0.1.0-dev",
            BridgeProtocolVersions.V1,
            new[]
            {
                "web.ready",
                "host.ready",
                "project.recent.list",
                "project.recent.list.response",
                "project.recent.remove",
                "project.recent.remove.response",
                "project.open.dialog",
                "project.open.dialog.response",
                "project.create.dialog",
                "project.create.dialog.response",
                "project.examples.list",
                "project.examples.list.response",
                "project.example.open",
                "project.example.open.response",
                "export.directory.pick",
                "export.directory.pick.response",
                "export.file.save",
                "export.file.save.response",
                "export.file.write",
                "export.file.write.response",
                "screensaver.video.save",
                "screensaver.video.save.response",
                "project.open",
                "project.open.response",
                "project.opened",
                "project.save",
                "project.save.response",
                "project.saved",
                "project.rename",
                "project.rename.response",
                "project.prefabs.load",
                "project.prefabs.load.response",
                "project.prefabs.save",
                "project.prefabs.save.response",
                "scene.procedural.generate",
                "scene.procedural.generate.response",
                "scene.procedural.preview",
                "scene.procedural.preview.response",
                "scene.procedural.list",
                "scene.procedural.list.response",
                "project.create.direct",
                "project.create.direct.response",
                "page.layout.apply",
                "page.layout.apply.response",
                "page.panel.add",
                "page.panel.add.response",
                "page.panel.rename",
                "page.panel.rename.response",
                "page.panel.remove",
                "page.panel.remove.response",
                "project.page.clone",
                "project.page.clone.response",
                "project.page.rename",
                "project.page.rename.response",
                "page.panel.clone",
                "page.panel.clone.response",
                "page.panel.move",
                "page.panel.move.response",
                "page.panel.bounds.update",
                "page.panel.bounds.update.response",
                "page.panel.framing.update",
                "page.panel.framing.update.response",
                "page.panel.thumbnail.generate",
                "page.panel.thumbnail.generate.response",
                "thumbnail.generated",
                "scene.node.select",
                "scene.node.select.response",
                "scene.selection.changed",
                "scene.node.remove",
                "scene.node.remove.response",
                "scene.node.clone",
                "scene.node.replace-model",
                "scene.subscene.insert",
                "scene.node.transform.update",
                "scene.node.visibility.update",
                "scene.node.visibility.update.response",
                "scene.light-settings.update",
                "scene.light-settings.update.response",
                "scene.composition.update",
                "scene.composition.update.response",
                "scene.character.pose.apply",
                "scene.character.pose.apply.response",
                "scene.character.pose-adjustments.update",
                "scene.character.pose-adjustments.update.response",
                "scene.character.pose-asset.save",
                "scene.character.pose-asset.save.response",
                "scene.character.expression.apply",
                "scene.character.expression.apply.response",
                "scene.character.animation.apply",
                "scene.character.animation.apply.response",
                "project.global-custom-expressions.get",
                "project.global-custom-expressions.get.response",
                "project.global-custom-expressions.update",
                "project.global-custom-expressions.update.response",
                "project.avatar-config.get",
                "project.avatar-config.get.response",
                "project.avatar-config.update",
                "project.avatar-config.update.response",
                "project.avatar-export.start",
                "project.avatar-export.start.response",
                "asset.insert",
                "asset.metadata.update",
                "asset.metadata.update.response",
                "asset.thumbnail.generate",
                "asset.thumbnail.generate.response",
                "asset.optimize",
                "asset.optimize.response",
                "assets.optimize",
                "assets.optimize.response",
                "project.optimization.stop",
                "project.optimization.stop.response",
                "project.optimization.status",
                "project.optimization.status.response",
                "global.assets.catalog.get",
                "global.assets.catalog.get.response",
                "global.asset.import.pick",
                "global.asset.import.pick.response",
                "global.asset.import.confirm",
                "global.asset.import.confirm.response",
                "global.asset.metadata.update",
                "global.asset.metadata.update.response",
                "global.asset.delete",
                "global.asset.delete.response",
                "global.asset.optimize",
                "global.asset.optimize.response",
                "global.assets.optimize",
                "global.assets.optimize.response",
                "global.optimization.stop",
                "global.optimization.stop.response",
                "global.optimization.status",
                "global.optimization.status.response",
                "global.asset.addToProject",
                "global.asset.addToProject.response",
                "generated.image.asset.create",
                "generated.image.asset.create.response",
                "asset.binary.read",
                "asset.binary.read.response",
                "thumbnail.binary.read",
                "thumbnail.binary.read.response",
                "asset.import.pick",
                "asset.import.pick.response",
                "asset.import.confirm",
                "asset.import.confirm.response",
                "asset.import.dialog",
                "asset.import.dialog.response",
                "assets.catalog.get",
                "assets.catalog.get.response",
                "tts.voices.get",
                "tts.voices.get.response",
                "tts.preview",
                "tts.preview.response",
                "tts.stop",
                "tts.stop.response",
                "tts.audio.render",
                "tts.audio.render.response",
                "edge.tts.validate.start",
                "edge.tts.validate.start.response",
                "edge.tts.validate.progress",
                "edge.tts.validate.progress.response",
                "edge.tts.validate.cancel",
                "edge.tts.validate.cancel.response",
                "export.start",
                "export.start.response",
                "export.cancel",
                "export.cancel.response",
                "export.chunk",
                "export.chunk.response",
                "export.progress",
                "export.completed",
                "export.failed",
                "vroid.launch",
                "vroid.launch.response",
                "scene.inspector.get",
                "scene.inspector.get.response",
                "project.structure.get",
                "project.structure.get.response"
            });

        // The correlation id defaults to null, so the event is unsolicited unless a caller ties it
        // to a request id.
        return _bridge.SendAsync(BridgeMessageKind.Event, "host.ready", payload, correlationId);
    }

    /// <summary>
    /// Opens the project at the requested path. It replies with a bare success and then publishes
    /// the opened event. If opening throws, the exception leaves this method before any response is
    /// sent.
    /// </summary>
    private async Task HandleProjectOpenAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectOpenCommandDto>(envelope);
        var project = await OpenProjectCoreAsync(command.ProjectPath);

        // The success response carries no project data. The details travel in the opened event
        // that follows.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.open.response",
            new OperationResponseDto(true),
            envelope.MessageId);

        // Sent after the response and under the same MessageId, so the web side sees the request
        // complete before the project details arrive.
        await PublishProjectOpenedEventAsync(project, envelope.MessageId);
    }

    private async Task HandleProjectRecentListAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<RecentProjectsQueryDto>(envelope);
        // Caps the list at 1 to 20 entries. For example, a null MaxCount gives 10, 0 gives 1 and
        // 50 gives 20.
        var maxCount = Math.Clamp(query.MaxCount ?? 10, 1, 20);
        var entries = await _editorSessionFacade.GetRecentProjectsAsync();
        // Take keeps the facade's order and simply truncates it. Each entry becomes a DTO whose id
        // string is what the remove handler later parses with Guid.TryParse.
        var items = entries
            .Take(maxCount)
            .Select(entry => new RecentProjectEntryDto(
                entry.ProjectId.Value.ToString(),
                entry.Name,
                entry.ProjectRootPath,
                entry.LastOpenedAtUtc))
            .ToArray();

        var response = new RecentProjectsResponseDto(items);
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.recent.list.response",
            response,
            envelope.MessageId);
    }

    /// <summary>
    /// Removes one project from the recent list by its id string. A malformed id gets a failure
    /// response and the facade is never called.
    /// </summary>
    private async Task HandleProjectRecentRemoveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectRecentRemoveCommandDto>(envelope);
        // For example, "abc" fails to parse and is answered at once, while a well-formed GUID goes
        // on to the facade even if no recent entry has that id.
        if (!Guid.TryParse(command.ProjectId, out var projectGuid))
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.recent.remove.response",
                new OperationResponseDto(false, "Identificador de proyecto invalido."),
                envelope.MessageId);
            return;
        }

        // Success is reported as soon as this await returns. An exception here propagates with no
        // response sent.
        await _editorSessionFacade.RemoveRecentProjectAsync(
            new MeldeTro.Domain.Common.Identifiers.ProjectId(projectGuid));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.recent.remove.response",
            new OperationResponseDto(true, "Proyecto eliminado de la lista de recientes."),
            envelope.MessageId);
    }

    /// <summary>
    /// Shows the open-project dialog and opens the chosen project. A null result is treated as a
    /// cancel, not an error.
    /// </summary>
    private async Task HandleProjectOpenDialogAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectOpenDialogCommandDto>(envelope);
        var project = await ShowOpenProjectDialogAndOpenAsync(command.InitialPath);
        if (project is null)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.open.dialog.response",
                new ProjectOpenDialogResponseDto(false, null, Message: "Operacion cancelada."),
                envelope.MessageId);
            return;
        }

        // SelectedPath reports the opened project's RootDirectory rather than the raw path
        // returned by the dialog.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.open.dialog.response",
            new ProjectOpenDialogResponseDto(true, SelectedPath: project.RootDirectory),
            envelope.MessageId);

        await PublishProjectOpenedEventAsync(project, envelope.MessageId);
    }

    /// <summary>
    /// Shows the new-project dialog and creates the project. Dialog and creation errors become a
    /// failure response carrying the exception message. A null project means the user cancelled.
    /// </summary>
    private async Task HandleProjectCreateDialogAsync(BridgeMessageEnvelope envelope)
    {
        // The payload is fetched only so a request without it is rejected, since none of its
        // values are used.
        _ = GetRequiredPayload<ProjectCreateDialogCommandDto>(envelope);
        ProjectDocument? createdProject;
        try
        {
            createdProject = await ShowNewProjectDialogAndCreateAsync();
        }
        catch (Exception exception)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.create.dialog.response",
                new ProjectCreateDialogResponseDto(false, null, Message: exception.Message),
                envelope.MessageId);
            return;
        }

        if (createdProject is null)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.create.dialog.response",
                new ProjectCreateDialogResponseDto(false, null, Message: "Operacion cancelada."),
                envelope.MessageId);
            return;
        }

        // PanelCount totals panels across all pages. For example, two pages with 3 and 1 panels
        // give PageCount 2 and PanelCount 4.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.create.dialog.response",
            new ProjectCreateDialogResponseDto(
                Success: true,
                ProjectPath: createdProject.RootDirectory,
                ProjectId: createdProject.ProjectId.ToString(),
                ProjectName: createdProject.Name,
                PageCount: createdProject.Pages.Count,
                PanelCount: createdProject.Pages.Sum(page => page.Panels.Count),
                FormatVersion: createdProject.FormatVersion),
            envelope.MessageId);

        // The success response is already out by this point, so errors while publishing the opened
        // event are swallowed rather than sent as a second response for the same request.
        try
        {
            await PublishProjectOpenedEventAsync(createdProject, envelope.MessageId);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Lists example projects found in subfolders of the examples folder. A missing examples folder
    /// is reported as success with an empty list and no folder path.
    /// </summary>
    private async Task HandleProjectExamplesListAsync(BridgeMessageEnvelope envelope)
    {
        var examplesRoot = WebEditorAppLocator.TryGetExamplesFolderPath();
        if (examplesRoot is null)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.examples.list.response",
                new ProjectExamplesListResponseDto(true, Array.Empty<ExampleProjectEntryDto>()),
                envelope.MessageId);
            return;
        }

        var entries = new List<ExampleProjectEntryDto>();
        try
        {
            // Directory scanning and manifest parsing run on a thread pool thread. The entries
            // list is read only after the await, once the scan has finished.
            await Task.Run(() =>
            {
                // Only direct subfolders are scanned, in the order the file system returns them. A
                // subfolder without meldetro.json is skipped.
                foreach (var dir in Directory.EnumerateDirectories(examplesRoot))
                {
                    var manifestPath = Path.Combine(dir, "meldetro.json");
                    if (!File.Exists(manifestPath))
                    {
                        continue;
                    }

                    try
                    {
                        using var stream = File.OpenRead(manifestPath);
                        using var doc = System.Text.Json.JsonDocument.Parse(stream);
                        var root = doc.RootElement;
                        // A missing or null projectId gets a fresh GUID on every listing, so such
                        // an example's id changes between calls. A non-string value makes
                        // GetString throw, and the catch below then drops that folder.
                        var projectId = root.TryGetProperty("projectId", out var idEl)
                            ? idEl.GetString() ?? Guid.NewGuid().ToString()
                            : Guid.NewGuid().ToString();
                        // The name falls back to the subfolder's own name. For example, a folder
                        // "Demo" whose manifest has no name is listed as "Demo".
                        var name = root.TryGetProperty("name", out var nameEl)
                            ? nameEl.GetString() ?? Path.GetFileName(dir)
                            : Path.GetFileName(dir);
                        // The entry records the subfolder path, which the example-open handler
                        // later receives as ProjectPath.
                        entries.Add(new ExampleProjectEntryDto(projectId, name, dir));
                    }
                    catch
                    {
                        // Ignorar carpetas con manifiesto inválido
                    }
                }
            });
        }
        catch
        {
            // This outer catch covers failures of the enumeration itself, not single bad
            // manifests. It reports failure but still returns the folder path it tried.
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.examples.list.response",
                new ProjectExamplesListResponseDto(false, Array.Empty<ExampleProjectEntryDto>(), ExamplesFolderPath: examplesRoot),
                envelope.MessageId);
            return;
        }

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.examples.list.response",
            new ProjectExamplesListResponseDto(true, entries, examplesRoot),
            envelope.MessageId);
    }

    /// <summary>
    /// Opens an example project straight from the folder path the web side sends. A blank or
    /// missing directory is rejected before any open is attempted.
    /// </summary>
    private async Task HandleProjectExampleOpenAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectExampleOpenCommandDto>(envelope);
        if (string.IsNullOrWhiteSpace(command.ProjectPath) || !Directory.Exists(command.ProjectPath))
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.example.open.response",
                new ProjectExampleOpenResponseDto(false, "La carpeta del proyecto de ejemplo no existe."),
                envelope.MessageId);
            return;
        }

        try
        {
            var project = await OpenProjectCoreAsync(command.ProjectPath);
            // A null result from the core open is reported as a failure with its own message,
            // apart from the thrown-exception case below.
            if (project is null)
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "project.example.open.response",
                    new ProjectExampleOpenResponseDto(false, "No se pudo abrir el proyecto de ejemplo."),
                    envelope.MessageId);
                return;
            }

            // As with the other open handlers, the response goes first and the opened event
            // follows under the same MessageId.
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.example.open.response",
                new ProjectExampleOpenResponseDto(true),
                envelope.MessageId);

            await PublishProjectOpenedEventAsync(project, envelope.MessageId);
        }
        catch (Exception exception)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.example.open.response",
                new ProjectExampleOpenResponseDto(false, exception.Message),
                envelope.MessageId);
        }
    }

    private async Task HandleAppUiZoomSetAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AppUiZoomSetCommandDto>(envelope);
        // Converts a percentage to a WebView2 zoom factor, clamped to 0.5 to 2.0. For example, 150
        // gives 1.5, 30 gives 0.5 and 250 gives 2.0.
        var factor = Math.Clamp(command.ZoomPercent / 100.0, 0.5, 2.0);
        _webView.ZoomFactor = factor;
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "app.ui.zoom.set.response",
            new OperationResponseDto(true),
            envelope.MessageId);
    }

    /// <summary>
    /// Sends the exit response and awaits it before the exit call starts, so the reply goes out
    /// before shutdown begins.
    /// </summary>
    private async Task HandleAppExitAsync(BridgeMessageEnvelope envelope)
    {
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "app.exit.response",
            new OperationResponseDto(true),
            envelope.MessageId);

        // ExitApplication runs via Task.Run on a thread pool thread, not directly on the calling
        // thread.
        await Task.Run(new Action(ExitApplication));
    }

    /// <summary>
    /// Asks the user for a destination folder through a dialog run on an STA thread. A null, empty
    /// or whitespace path is reported as a cancel.
    /// </summary>
    private async Task HandleExportDirectoryPickAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ExportDirectoryPickCommandDto>(envelope);
        var pickedPath = ShowFolderBrowserDialogOnStaThread(
            command.Description ?? "Selecciona la carpeta de destino para la exportacion",
            command.InitialPath);
        if (string.IsNullOrWhiteSpace(pickedPath))
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "export.directory.pick.response",
                new ExportDirectoryPickResponseDto(false, null, Message: "Operacion cancelada."),
                envelope.MessageId);
            return;
        }

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "export.directory.pick.response",
            new ExportDirectoryPickResponseDto(true, pickedPath),
            envelope.MessageId);
    }

    /// <summary>
    /// Asks the user for a save path only and writes nothing; the file is written by the
    /// export.file.write handler. It defaults to a .glb filter, a title and a suggested file name
    /// when the request leaves them out.
    /// </summary>
    private async Task HandleExportFileSaveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ExportFileSaveCommandDto>(envelope);
        var filter = command.Filter ?? "modelo glb (*.glb)|*.glb";
        var pickedPath = ShowSaveFileDialogOnStaThread(
            command.Description ?? "Guardar escena exportada",
            filter,
            command.SuggestedFileName ?? "MiEscena.glb");
        if (string.IsNullOrWhiteSpace(pickedPath))
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "export.file.save.response",
                new ExportFileSaveResponseDto(false, null, Message: "Operacion cancelada."),
                envelope.MessageId);
            return;
        }

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "export.file.save.response",
            new ExportFileSaveResponseDto(true, pickedPath),
            envelope.MessageId);
    }

    /// <summary>
    /// Decodes base64 content and writes it to the requested path, then tries to reveal the file in
    /// Explorer. Invalid base64 or an I/O error becomes a failure response carrying the exception
    /// message.
    /// </summary>
    private async Task HandleExportFileWriteAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ExportFileWriteCommandDto>(envelope);
        try
        {
            var bytes = Convert.FromBase64String(command.Base64Content);
            // WriteAllBytesAsync creates the file or overwrites it, and the path is used exactly
            // as the web side sent it.
            await File.WriteAllBytesAsync(command.FilePath, bytes);
            TryRevealInExplorer(command.FilePath);

            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "export.file.write.response",
                new ExportFileWriteResponseDto(true),
                envelope.MessageId);
        }
        catch (Exception exception)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "export.file.write.response",
                new ExportFileWriteResponseDto(false, Message: exception.Message),
                envelope.MessageId);
        }
    }

    /// <summary>
    /// Saves a base64-encoded video to a uniquely named file under the temp folder and returns its
    /// full path. The file is not removed here.
    /// </summary>
    private async Task HandleScreensaverVideoSaveAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ScreensaverVideoSaveCommandDto>(envelope);
        try
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "Designer3D", "screensaver-video");
            Directory.CreateDirectory(tempDir);
            // Normalizes the extension. For example, null or blank gives ".mp4", "webm" becomes
            // ".webm" and ".mov" is kept as is.
            var ext = string.IsNullOrWhiteSpace(command.FileExtension) ? ".mp4" : command.FileExtension;
            if (!ext.StartsWith('.'))
            {
                ext = "." + ext;
            }
            // The "N" format gives 32 hex digits with no hyphens, so each save gets a new name and
            // never overwrites an earlier video.
            var fileName = $"screensaver-{Guid.NewGuid():N}{ext}";
            var filePath = Path.Combine(tempDir, fileName);
            var bytes = Convert.FromBase64String(command.Base64Content);
            await File.WriteAllBytesAsync(filePath, bytes);

            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "screensaver.video.save.response",
                new ScreensaverVideoSaveResponseDto(true, FilePath: filePath),
                envelope.MessageId);
        }
        catch (Exception exception)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "screensaver.video.save.response",
                new ScreensaverVideoSaveResponseDto(false, Message: exception.Message),
                envelope.MessageId);
        }
    }

    /// <summary>
    /// Stores pose JSON as a global library asset in the "Poses" category by way of a temporary
    /// file. It then sets the display name and may attach a PNG snapshot as the thumbnail. Blank
    /// names or blank pose content throw before anything touches the disk.
    /// </summary>
    private ImportedAssetDocument SaveGlobalPoseAsset(
        string displayName,
        string poseJson,
        string? snapshotBase64Png,
        int? snapshotWidth,
        int? snapshotHeight)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new InvalidOperationException("La pose necesita un nombre.");
        }

        if (string.IsNullOrWhiteSpace(poseJson))
        {
            throw new InvalidOperationException("No hay contenido de pose para guardar.");
        }

        // A fresh GUID file name keeps concurrent captures from sharing a temp file.
        var tempRoot = Path.Combine(Path.GetTempPath(), "Designer3D", "global-pose-capture");
        Directory.CreateDirectory(tempRoot);
        var tempPath = Path.Combine(tempRoot, $"{Guid.NewGuid():N}.json");
        try
        {
            File.WriteAllText(tempPath, poseJson, System.Text.Encoding.UTF8);
            // Import reads the temp file, so the write above must finish first. The finally block
            // then deletes that file whatever happens.
            var imported = _globalModelLibrary.ImportAsset(tempPath, "Poses");
            // The display name is trimmed before saving. For example, "  Salute " is stored as
            // "Salute".
            _globalModelLibrary.UpdateMetadata(
                imported.AssetId,
                new AssetMetadataUpdateDocument(
                    displayName.Trim(),
                    null,
                    null,
                    true,
                    null));
            // The snapshot is optional. Width and height are accepted but not passed on here.
            if (!string.IsNullOrWhiteSpace(snapshotBase64Png))
            {
                TryWriteGlobalAssetThumbnail(imported.RelativePath, snapshotBase64Png);
            }

            // Re-reads the asset after the metadata and thumbnail updates, so the result shows
            // those changes. Format and path fall back to the import result when the re-read
            // values are null.
            var finalAsset = _globalModelLibrary.GetRequiredAsset(imported.AssetId);
            return new ImportedAssetDocument(
                finalAsset.AssetId,
                finalAsset.DisplayName,
                finalAsset.Category,
                finalAsset.Format ?? imported.Format,
                finalAsset.PrimaryFilePath ?? imported.RelativePath,
                finalAsset.ThumbnailPath);
        }
        finally
        {
            // Cleanup runs on success and on failure alike, removing the temp file and any sidecar
            // at the temp path with ".asset.json" appended.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            var metadataPath = tempPath + ".asset.json";
            if (File.Exists(metadataPath))
            {
                File.Delete(metadataPath);
            }
        }
    }

    /// <summary>
    /// Mirrors the web page's title into the form caption. A call from another thread is re-posted
    /// to the UI thread with BeginInvoke and then returns.
    /// </summary>
    private void OnWebViewDocumentTitleChanged(object? sender, object eventArgs)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnWebViewDocumentTitleChanged(sender, eventArgs)));
            return;
        }

        // When CoreWebView2 is null, the form keeps its current caption.
        if (_webView.CoreWebView2 is not null)
        {
            Text = _webView.CoreWebView2.DocumentTitle;
        }
    }

    /// <summary>
    /// Switches the native window's fullscreen presentation to follow the page's fullscreen element
    /// state, after moving to the UI thread. The "== true" test turns a null CoreWebView2 into
    /// false, which leaves fullscreen.
    /// </summary>
    private void OnWebViewContainsFullScreenElementChanged(object? sender, object eventArgs)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnWebViewContainsFullScreenElementChanged(sender, eventArgs)));
            return;
        }

        ApplyNativePresentationFullscreen(_webView.CoreWebView2?.ContainsFullScreenElement == true);
    }
}
