/*
 * Handles bridge requests from the web editor for video and webplayer exports, asset import
 * picking, launching VRoid and running an external AI service process. Video bytes reach a pending
 * session from _pendingExportSessions in one of two ways: base64 chunks in export.chunk messages,
 * or one PUT body through the custom request handler. In both cases the session is removed once
 * writing ends or fails, and a valid result goes to FinalizeCompletedExportSessionAsync. Webplayer
 * exports resolve assets from the project catalog first and the global library second, ask for a
 * destination, then package in one of four modes. A single previewable model import waits in a
 * pending dictionary until a confirm message arrives.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Infrastructure.Exporting;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// A blank or whitespace JobId cancels every pending export; any other value cancels only that
    /// job. The reply always reports success, and only its text says whether anything was pending.
    /// </summary>
    private async Task HandleExportCancelAsync(BridgeMessageEnvelope envelope)
    {
        var payload = GetRequiredPayload<ExportCancelCommandDto>(envelope);

        var cancelled = string.IsNullOrWhiteSpace(payload.JobId)
            ? CancelAllPendingExportSessions()
            : CancelPendingExportSession(payload.JobId);

        await _bridge.SendAsync(BridgeMessageKind.Response,
            "export.cancel.response",
            new OperationResponseDto(true, cancelled ? "Exportacion cancelada." : "No habia ninguna exportacion pendiente."),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Appends one base64 chunk to the session file. Chunks must arrive in order, because each is
    /// written at the current stream position. ChunkIndex only drives the progress figure and
    /// last-chunk detection.
    /// </summary>
    private async Task HandleExportChunkAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ExportChunkCommandDto>(envelope);
        // Fire-and-forget task that posts a JSON event about this chunk to a local endpoint. It is
        // not awaited, and any failure is swallowed, so it cannot affect the export.
        _ = Task.Run(async () =>
        {
            try
            {
                using var client = new HttpClient();
                await client.PostAsync(
                    "http://127.0.0.1:7780/event",
                    new StringContent(
                        JsonSerializer.Serialize(new
                        {
                            sessionId = "vrm-expression-video",
                            runId = "pre-fix",
                            hypothesisId = "D",
                            location = "MainForm.cs:HandleExportChunkAsync:entry",
                            msg = "[DEBUG] host received export.chunk",
                            data = new { command.JobId, command.ChunkIndex, command.TotalChunks, ChunkLength = command.Base64Chunk?.Length },
                            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        }),
                        System.Text.Encoding.UTF8,
                        "application/json"));
            }
            catch
            {
            }
        });
        // An unknown or already closed job is reported as ExportFailed without touching any
        // stream.
        if (!_pendingExportSessions.TryGetValue(command.JobId, out var session))
        {
            await _bridge.SendErrorAsync(BridgeMessageNames.ExportFailed, BridgeErrorCodes.ValidationError, "La sesion de exportacion no existe o ya fue cerrada.", envelope.MessageId);
            return;
        }

        try
        {
            // Malformed base64 throws here and lands in the catch below, which discards the whole
            // session and its partial file.
            var chunkBytes = Convert.FromBase64String(NormalizeBase64Content(command.Base64Chunk));
            await session.Stream.WriteAsync(chunkBytes);
            // Running byte total, checked on the last chunk to reject an empty export.
            session.BytesWritten += chunkBytes.Length;
            await session.Stream.FlushAsync();

            // Maps chunk progress into 10..95. For ChunkIndex 4 of TotalChunks 10: (5/10)*85 =
            // 42.5, Math.Round rounds half to even to give 42, so 10 + 42 = 52. A TotalChunks of
            // zero or less gives 95.
            var percent = command.TotalChunks <= 0
                ? 95
                : 10 + (int)Math.Round(((command.ChunkIndex + 1d) / command.TotalChunks) * 85d);
            // Guid.Parse throws for a non-GUID JobId, which aborts the session through the catch.
            // The clamp caps an index past the total: index 12 of 10 gives 120, shown as 95.
            // Max(TotalChunks, 1) keeps the label from showing "/0".
            await PublishExportProgressAsync(
                Guid.Parse(session.JobId),
                session.ExportFormat,
                Math.Min(Math.Max(percent, 10), 95),
                "write",
                $"Recibiendo video... bloque {command.ChunkIndex + 1}/{Math.Max(command.TotalChunks, 1)}",
                envelope.MessageId);

            // When TotalChunks is zero or less, any single chunk counts as the whole export.
            // Otherwise the chunk at index TotalChunks-1 or beyond closes the session.
            if (command.TotalChunks <= 0 || command.ChunkIndex >= command.TotalChunks - 1)
            {
                // Same fire-and-forget event post as above, this time carrying the byte total and
                // output path for the final chunk.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        using var client = new HttpClient();
                        await client.PostAsync(
                            "http://127.0.0.1:7780/event",
                            new StringContent(
                                JsonSerializer.Serialize(new
                                {
                                    sessionId = "vrm-expression-video",
                                    runId = "pre-fix",
                                    hypothesisId = "D",
                                    location = "MainForm.cs:HandleExportChunkAsync:last",
                                    msg = "[DEBUG] host received last export.chunk",
                                    data = new { command.JobId, command.ChunkIndex, command.TotalChunks, session.BytesWritten, session.OutputPath },
                                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                                }),
                                System.Text.Encoding.UTF8,
                                "application/json"));
                    }
                    catch
                    {
                    }
                });
                // Flushes and disposes before FileInfo reads the file, so the length check sees
                // the final size. The session leaves the dictionary before validation, so any
                // later chunk for this job gets the "no existe" error.
                await session.Stream.FlushAsync();
                session.Stream.Dispose();
                _pendingExportSessions.Remove(session.JobId);

                var outputFile = new FileInfo(session.OutputPath);
                // Rejects an export when no bytes were counted, the file is missing, or it is
                // empty. The throw goes to the catch, which removes the session and deletes the
                // file.
                if (session.BytesWritten <= 0 || !outputFile.Exists || outputFile.Length <= 0)
                {
                    throw new InvalidOperationException("El host no recibio bytes validos del video exportado.");
                }

                // Runs only after validation passes. An exception from finalization also reaches
                // the catch and deletes the output file.
                await FinalizeCompletedExportSessionAsync(session, envelope.MessageId);
            }

            // Every successfully handled chunk is acknowledged, the last one only after
            // finalization completes.
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "export.chunk.response",
                new OperationResponseDto(true),
                correlationId: envelope.MessageId);
        }
        catch (Exception ex)
        {
            // Failure cleanup: close the stream, drop the session so no more chunks are accepted,
            // delete the partial file, then report the error with the original message.
            session.Stream.Dispose();
            _pendingExportSessions.Remove(session.JobId);
            TryDeleteFile(session.OutputPath);
            await _bridge.SendErrorAsync(BridgeMessageNames.ExportFailed, BridgeErrorCodes.ValidationError, ex.Message, envelope.MessageId);
        }
    }

    /// <summary>
    /// Builds a webplayer package under a fresh job id used only for progress and completion
    /// events. A cancelled dialog or a missing screensaver video gets a success=false response. Any
    /// other exception is sent as an ExportFailed error.
    /// </summary>
    private async Task HandleWebPlayerExportStartAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<WebPlayerExportStartCommandDto>(envelope);
        var jobId = Guid.NewGuid();
        try
        {
            await PublishExportProgressAsync(jobId, "webplayer", 5, "prepare", "Preparando webplayer...", envelope.MessageId);
            // The project must be the active one; otherwise the exception ends the export through
            // the outer catch.
            var projectId = ParseProjectId(command.ProjectId);
            var project = EnsureActiveProject(projectId);
            // Both catalogs are read once here and searched for each requested asset.
            var assetsCatalog = await _editorSessionFacade.GetAssetsCatalogAsync(null, null, null);
            var globalCatalog = _globalModelLibrary.GetCatalog();

            var assetFiles = new List<WebPlayerAssetFile>(command.Assets.Count);
            var unresolvedAssets = new List<string>();
            // Assets that cannot be used are collected by name and skipped rather than failing the
            // export. That covers a non-GUID id, an id in neither catalog, or an entry whose file
            // does not exist.
            foreach (var assetDto in command.Assets)
            {
                if (!Guid.TryParse(assetDto.AssetId, out var rawAssetId))
                {
                    unresolvedAssets.Add(assetDto.FileName);
                    continue;
                }

                var assetId = new AssetId(rawAssetId);
                var localEntry = assetsCatalog.FirstOrDefault(entry => entry.AssetId == assetId);
                // The global library is searched only when the project catalog has no match. So
                // whenever localEntry is null and resolvedEntry is not, globalEntry is non-null,
                // which is why the null-forgiving operator below is valid.
                var globalEntry = localEntry is null
                    ? globalCatalog.FirstOrDefault(entry => entry.AssetId == assetId)
                    : null;
                var resolvedEntry = localEntry ?? globalEntry;
                if (resolvedEntry is null)
                {
                    unresolvedAssets.Add(assetDto.FileName);
                    continue;
                }

                var filePath = localEntry is not null
                    ? ResolveAssetBinaryPath(project.RootDirectory, localEntry.PrimaryFilePath, localEntry.OptimizedFilePath, null)
                    : ResolveGlobalAssetBinaryPath(globalEntry!, null);
                if (filePath is null || !File.Exists(filePath))
                {
                    // Prefers the catalog display name in the warning once the entry is known.
                    unresolvedAssets.Add(resolvedEntry.DisplayName ?? assetDto.FileName);
                    continue;
                }

                assetFiles.Add(new WebPlayerAssetFile(
                    assetDto.AssetId,
                    assetDto.FileName,
                    filePath,
                    GetAssetContentType(filePath)));
            }

            var playerDistFolder = WebEditorAppLocator.GetPlayerDistFolderPath();
            var packager = new WebPlayerPackager();
            // Packager progress is clamped to 5..99 so it never reports completion early. The
            // publish call is not awaited. Progress<T> invokes the callback through the
            // synchronization context captured at construction, if there is one.
            var progress = new Progress<int>(percent =>
            {
                _ = PublishExportProgressAsync(jobId, "webplayer", Math.Clamp(percent, 5, 99), "write", "Empaquetando webplayer...", envelope.MessageId);
            });

            var suggestedName = string.IsNullOrWhiteSpace(command.SuggestedName)
                ? "webplayer"
                : command.SuggestedName;

            string outputPath;
            // The first flag set wins, in this order: Wallpaper, ScreenSaver, SingleFile, then a
            // plain folder.
            if (command.Wallpaper)
            {
                // The folder picker runs on an STA thread. An empty result means the user
                // cancelled, so no completion event is published.
                var destinationParent = ShowFolderBrowserDialogOnStaThread("Selecciona la carpeta de destino del fondo de escritorio");
                if (string.IsNullOrWhiteSpace(destinationParent))
                {
                    await SendWebPlayerCancelledAsync(envelope.MessageId);
                    return;
                }

                // Destination is the sanitized name plus a suffix, e.g. "My Scene.html" becomes
                // folder "My Scene-Wallpaper".
                var wallpaperHostName = SanitizeFolderName(suggestedName) + "-Wallpaper";
                var destination = Path.Combine(destinationParent, wallpaperHostName);
                var title = command.Title ?? suggestedName;
                outputPath = await packager.PackageWallpaperAsync(destination, playerDistFolder, command.SceneJson, assetFiles, title, progress);
            }
            else if (command.ScreenSaver)
            {
                // The screensaver host is checked before any dialog, so a missing host fails
                // without prompting the user.
                var hostDirectory = WebEditorAppLocator.TryGetScreenSaverHostFolderPath()
                    ?? throw new InvalidOperationException(
                        "No se encontro el host del salvapantallas. Compila el proyecto MeldeTro.ScreenSaver.");

                var parentFolder = ShowFolderBrowserDialogOnStaThread("Selecciona la carpeta de destino del salvapantallas");
                if (string.IsNullOrWhiteSpace(parentFolder))
                {
                    await SendWebPlayerCancelledAsync(envelope.MessageId);
                    return;
                }

                var baseName = SanitizeFolderName(suggestedName);
                var destination = Path.Combine(parentFolder, baseName);
                // The video path comes from the command as a host path. If it is blank or the file
                // is absent, the result is an error response, not an ExportFailed error.
                var videoPath = command.ScreenSaverVideoPath;
                if (string.IsNullOrWhiteSpace(videoPath) || !File.Exists(videoPath))
                {
                    await SendWebPlayerErrorAsync(envelope.MessageId, "No se recibio el video del salvapantallas. Exporta el screensaver nuevamente.");
                    return;
                }

                try
                {
                    // Normalization may return a different file path, and that file is the one
                    // packaged. A failure here is reported as a response with the exception
                    // message.
                    videoPath = await NormalizeScreensaverVideoAsync(videoPath, progress);
                }
                catch (Exception ex)
                {
                    await SendWebPlayerErrorAsync(envelope.MessageId, $"No se pudo normalizar el video del salvapantallas: {ex.Message}");
                    return;
                }

                outputPath = await packager.PackageScreenSaverAsync(destination, hostDirectory, baseName, videoPath, progress);
            }
            else if (command.SingleFile)
            {
                // The suggested file name drops any directories and takes an .html extension, e.g.
                // "scenes/demo" becomes "demo.html".
                var outputFile = ShowSaveFileDialogOnStaThread(
                    "Guardar webplayer (HTML unico)",
                    "Pagina web (*.html)|*.html",
                    Path.ChangeExtension(Path.GetFileName(suggestedName), ".html"));
                if (string.IsNullOrWhiteSpace(outputFile))
                {
                    await SendWebPlayerCancelledAsync(envelope.MessageId);
                    return;
                }

                outputPath = await packager.PackageSingleFileAsync(outputFile, playerDistFolder, command.SceneJson, assetFiles, progress);
            }
            else
            {
                var outputParent = ShowFolderBrowserDialogOnStaThread("Selecciona la carpeta de destino del webplayer");
                if (string.IsNullOrWhiteSpace(outputParent))
                {
                    await SendWebPlayerCancelledAsync(envelope.MessageId);
                    return;
                }

                var destinationFolder = Path.Combine(outputParent, SanitizeFolderName(suggestedName));
                outputPath = await packager.PackageFolderAsync(destinationFolder, playerDistFolder, command.SceneJson, assetFiles, progress);
            }

            // Lists at most six unresolved names and adds ", ..." beyond that. With 8 unresolved
            // assets the count 8 appears, followed by six names and ", ...".
            var warningSuffix = unresolvedAssets.Count > 0
                ? $" Advertencia: {unresolvedAssets.Count} asset(s) no se pudieron incluir: {string.Join(", ", unresolvedAssets.Take(6))}{(unresolvedAssets.Count > 6 ? ", ..." : string.Empty)}."
                : string.Empty;
            // Completion order: 100% progress, the completed event with the output path, Explorer
            // reveal, then the response. The response message is the trimmed warning if there is
            // one, else the output path.
            await PublishExportProgressAsync(jobId, "webplayer", 100, "completed", $"Webplayer exportado: {Path.GetFileName(outputPath)}", envelope.MessageId);
            await PublishExportCompletedAsync(jobId, "webplayer", $"Webplayer guardado en {outputPath}.{warningSuffix}", [outputPath], envelope.MessageId);
            TryRevealInExplorer(outputPath);

            await _bridge.SendAsync(BridgeMessageKind.Response,
                "webplayer.export.start.response",
                new WebPlayerExportStartResponseDto(true, outputPath, warningSuffix.Length > 0 ? warningSuffix.Trim() : outputPath),
                correlationId: envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendErrorAsync(BridgeMessageNames.ExportFailed, BridgeErrorCodes.ValidationError, ex.Message, envelope.MessageId);
        }
    }

    /// <summary>
    /// Shared shape for a cancelled webplayer export: failure flag, no path.
    /// </summary>
    private Task SendWebPlayerCancelledAsync(string correlationId)
        => _bridge.SendAsync(BridgeMessageKind.Response,
            "webplayer.export.start.response",
            new WebPlayerExportStartResponseDto(false, null, "Operacion cancelada."),
            correlationId: correlationId);

    /// <summary>
    /// Same response shape, carrying a caller-supplied failure message.
    /// </summary>
    private Task SendWebPlayerErrorAsync(string correlationId, string message)
        => _bridge.SendAsync(BridgeMessageKind.Response,
            "webplayer.export.start.response",
            new WebPlayerExportStartResponseDto(false, null, message),
            correlationId: correlationId);

    /// <summary>
    /// Prefers an existing file under the project root, then an existing file in the global
    /// library, ignoring lookup exceptions from the latter. If neither exists, it returns the local
    /// candidate, which may be null or point to a missing file.
    /// </summary>
    private string? ResolveWebPlayerAssetPath(string? projectRootDirectory, string primaryFilePath)
    {
        var localPath = ResolveAssetFilePath(projectRootDirectory, primaryFilePath);
        if (localPath is not null && File.Exists(localPath))
        {
            return localPath;
        }

        try
        {
            var globalPath = _globalModelLibrary.ResolveFilePath(primaryFilePath);
            if (File.Exists(globalPath))
            {
                return globalPath;
            }
        }
        catch
        {
        }

        return localPath;
    }

    /// <summary>
    /// Reduces a user name to a file-system-safe folder name. It trims, drops any directory and
    /// extension, falls back to "webplayer" when nothing is left, and replaces invalid file name
    /// characters with '-'. So " .html " becomes "webplayer", and "Demo?.html" becomes "Demo-".
    /// </summary>
    private static string SanitizeFolderName(string value)
    {
        var stripped = Path.GetFileNameWithoutExtension(value.Trim());
        if (string.IsNullOrWhiteSpace(stripped))
        {
            stripped = "webplayer";
        }

        foreach (var invalidCharacter in Path.GetInvalidFileNameChars())
        {
            stripped = stripped.Replace(invalidCharacter, '-');
        }

        return stripped;
    }
    /// <summary>
    /// A file is selected in Explorer and a directory is opened; any other path does nothing.
    /// Failures are swallowed, since the export has already succeeded.
    /// </summary>
    private static void TryRevealInExplorer(string outputPath)
    {
        try
        {
            if (File.Exists(outputPath))
            {
                Process.Start("explorer.exe", $"/select,\"{outputPath}\"");
            }
            else if (Directory.Exists(outputPath))
            {
                Process.Start("explorer.exe", $"\"{outputPath}\"");
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Accepts a whole video as the body of a PUT to /bridge-upload/export/{jobId} and writes it
    /// into the matching pending session. Wrong method gives 405, wrong path or unknown job 404,
    /// and a missing body 400. Once copying starts, the session is always removed, on success or
    /// failure.
    /// </summary>
    private async Task<WebViewMessageBridge.WebViewCustomResponse> HandleBridgeCustomRequestAsync(WebViewMessageBridge.WebViewCustomRequest request)
    {
        if (!string.Equals(request.Method, "PUT", StringComparison.OrdinalIgnoreCase))
        {
            return new WebViewMessageBridge.WebViewCustomResponse(405, "Method Not Allowed", "text/plain", "Metodo no permitido.");
        }

        if (!request.RequestUri.AbsolutePath.StartsWith("/bridge-upload/export/", StringComparison.OrdinalIgnoreCase))
        {
            return new WebViewMessageBridge.WebViewCustomResponse(404, "Not Found", "text/plain", "Ruta no encontrada.");
        }

        // The job id is the URL-decoded remainder of the path, e.g.
        // "/bridge-upload/export/abc%2D1" gives "abc-1".
        var jobId = Uri.UnescapeDataString(request.RequestUri.AbsolutePath[("/bridge-upload/export/".Length)..]);
        if (!_pendingExportSessions.TryGetValue(jobId, out var session))
        {
            return new WebViewMessageBridge.WebViewCustomResponse(404, "Not Found", "text/plain", "La sesion de exportacion no existe.");
        }

        if (request.Content is null)
        {
            return new WebViewMessageBridge.WebViewCustomResponse(400, "Bad Request", "text/plain", "No se recibio contenido para el video.");
        }

        try
        {
            // Rewinds seekable content so the full body is copied even if something already read
            // from it.
            if (request.Content.CanSeek)
            {
                request.Content.Seek(0, SeekOrigin.Begin);
            }

            await request.Content.CopyToAsync(session.Stream);
            await session.Stream.FlushAsync();
            // Takes the byte count from the stream length, before disposal, rather than from the
            // copy. Any chunk data already in this session is counted too.
            session.BytesWritten = session.Stream.Length;
            session.Stream.Dispose();
            _pendingExportSessions.Remove(session.JobId);

            // Validates that the job id is a GUID; a bad id throws into the catch, which deletes
            // the file and returns 500.
            _ = Guid.Parse(session.JobId);
            var outputFile = new FileInfo(session.OutputPath);
            // An empty or missing output file is deleted and reported as 500 rather than
            // finalized.
            if (session.BytesWritten <= 0 || !outputFile.Exists || outputFile.Length <= 0)
            {
                TryDeleteFile(session.OutputPath);
                return new WebViewMessageBridge.WebViewCustomResponse(500, "Internal Server Error", "text/plain", "El host no recibio bytes validos del video exportado.");
            }

            // Uses the finalization overload without a correlation id, since this request has no
            // bridge message.
            await FinalizeCompletedExportSessionAsync(session);
            return new WebViewMessageBridge.WebViewCustomResponse(200, "OK", "application/json", "{\"success\":true}");
        }
        catch (Exception ex)
        {
            // Same cleanup as the chunk path: close, forget the session, delete the partial file,
            // then return the exception message as a 500 body.
            session.Stream.Dispose();
            _pendingExportSessions.Remove(session.JobId);
            TryDeleteFile(session.OutputPath);
            return new WebViewMessageBridge.WebViewCustomResponse(500, "Internal Server Error", "text/plain", ex.Message);
        }
    }

    /// <summary>
    /// The payload is parsed only to validate the message; its contents are not used. Success is
    /// reported once LaunchVroid returns without throwing.
    /// </summary>
    private async Task HandleVroidLaunchAsync(BridgeMessageEnvelope envelope)
    {
        GetRequiredPayload<VroidLaunchCommandDto>(envelope);
        LaunchVroid();
        await _bridge.SendAsync(BridgeMessageKind.Response,
            "vroid.launch.response",
            new OperationResponseDto(true, "VRoid Studio lanzado."),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Starting is idempotent: a live process is reported as already running. A missing executable
    /// is a failure response, and exceptions become failure responses rather than errors.
    /// </summary>
    private async Task HandleAiServiceStartAsync(BridgeMessageEnvelope envelope)
    {
        try
        {
            if (_aiServiceProcess is not null && !_aiServiceProcess.HasExited)
            {
                await _bridge.SendAsync(BridgeMessageKind.Response,
                    "ai.service.start.response",
                    new { success = true, message = "El servicio de IA ya esta en ejecucion.", isRunning = true },
                    correlationId: envelope.MessageId);
                return;
            }

            var executablePath = ResolveAiServiceExecutablePath();
            if (executablePath is null)
            {
                await _bridge.SendAsync(BridgeMessageKind.Response,
                    "ai.service.start.response",
                    new { success = false, message = "No se encontro AnimationLab.AiService.exe.", isRunning = false },
                    correlationId: envelope.MessageId);
                return;
            }

            // Reached only when there is no process or it has exited, so the old handle is
            // released before it is replaced.
            _aiServiceProcess?.Dispose();
            _aiServiceProcess = Process.Start(new ProcessStartInfo
            {
                FileName = executablePath,
                WorkingDirectory = Path.GetDirectoryName(executablePath)!,
                UseShellExecute = false,
                CreateNoWindow = true
            });

            // Process.Start can return null, in which case isRunning is reported as false.
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "ai.service.start.response",
                new { success = true, message = "Servicio de IA iniciado.", isRunning = _aiServiceProcess is not null && !_aiServiceProcess.HasExited },
                correlationId: envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "ai.service.start.response",
                new { success = false, message = ex.Message, isRunning = false },
                correlationId: envelope.MessageId);
        }
    }

    /// <summary>
    /// Stops the AI service and its whole process tree. If it already exited or was never started,
    /// the reference is cleared and success is reported. On an exception the reply carries the
    /// process's current running state.
    /// </summary>
    private async Task HandleAiServiceStopAsync(BridgeMessageEnvelope envelope)
    {
        try
        {
            if (_aiServiceProcess is null || _aiServiceProcess.HasExited)
            {
                _aiServiceProcess = null;
                await _bridge.SendAsync(BridgeMessageKind.Response,
                    "ai.service.stop.response",
                    new { success = true, message = "El servicio de IA no estaba en ejecucion.", isRunning = false },
                    correlationId: envelope.MessageId);
                return;
            }

            _aiServiceProcess.Kill(entireProcessTree: true);
            // Waits up to 5000 ms. The result is not checked, so the handle is released even if
            // the process has not exited by then.
            _aiServiceProcess.WaitForExit(5000);
            _aiServiceProcess.Dispose();
            _aiServiceProcess = null;

            await _bridge.SendAsync(BridgeMessageKind.Response,
                "ai.service.stop.response",
                new { success = true, message = "Servicio de IA detenido.", isRunning = false },
                correlationId: envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "ai.service.stop.response",
                new { success = false, message = ex.Message, isRunning = _aiServiceProcess is not null && !_aiServiceProcess.HasExited },
                correlationId: envelope.MessageId);
        }
    }

    /// <summary>
    /// Running state comes only from the held process handle; a service started outside this form
    /// is not detected.
    /// </summary>
    private async Task HandleAiServiceStatusAsync(BridgeMessageEnvelope envelope)
    {
        var isRunning = _aiServiceProcess is not null && !_aiServiceProcess.HasExited;
        await _bridge.SendAsync(BridgeMessageKind.Response,
            "ai.service.status.response",
            new { isRunning },
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Looks first next to the application, then four directories up in a sibling project's build
    /// output. For example, from &lt;root&gt;/App/bin/Debug/net8.0/ it checks
    /// &lt;root&gt;/AnimationLab.AiService/bin/Debug/net8.0/AnimationLab.AiService.exe. Returns
    /// null if neither file exists.
    /// </summary>
    private static string? ResolveAiServiceExecutablePath()
    {
        var candidate = Path.Combine(AppContext.BaseDirectory, "AnimationLab.AiService.exe");
        if (File.Exists(candidate))
        {
            return candidate;
        }

        var repoCandidate = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory,
            "..",
            "..",
            "..",
            "..",
            "AnimationLab.AiService",
            "bin",
            "Debug",
            "net8.0",
            "AnimationLab.AiService.exe"));

        return File.Exists(repoCandidate) ? repoCandidate : null;
    }

    /// <summary>
    /// Requires the active project. No selection is reported as cancelled. A single previewable
    /// model is held as a pending import for a later confirm message. Any other selection is
    /// imported at once, and success means at least one file was imported.
    /// </summary>
    private async Task HandleAssetImportPickAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetImportPickCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);

        var selectedPaths = ShowAssetImportDialog(command.ImportCategory);
        if (selectedPaths.Count == 0)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "asset.import.pick.response",
                new AssetImportPickResponseDto(
                    Success: false,
                    PendingImportId: null,
                    DisplayName: null,
                    FileName: null,
                    Format: null,
                    PreviewContentUrl: null,
                    Message: "Operacion cancelada.",
                    ImportedCount: 0),
                correlationId: envelope.MessageId);
            return;
        }

        if (selectedPaths.Count == 1 && IsPreviewableModelFile(selectedPaths[0]))
        {
            var pending = CreatePendingAssetImportSession(command.ImportCategory, selectedPaths[0]);
            // The indexer stores the session under its id, replacing any entry with the same id.
            _pendingAssetImports[pending.PendingImportId] = pending;

            await _bridge.SendAsync(BridgeMessageKind.Response,
                "asset.import.pick.response",
                new AssetImportPickResponseDto(
                    Success: true,
                    PendingImportId: pending.PendingImportId,
                    DisplayName: pending.DisplayName,
                    FileName: pending.FileName,
                    Format: pending.Format,
                    PreviewContentUrl: pending.PreviewContentUrl,
                    Message: null,
                    ImportedCount: 0),
                correlationId: envelope.MessageId);
            return;
        }

        var imported = await ImportProjectAssetsAsync(projectId, selectedPaths, command.ImportCategory);
        await _bridge.SendAsync(BridgeMessageKind.Response,
            "asset.import.pick.response",
            new AssetImportPickResponseDto(
                Success: imported.Count > 0,
                PendingImportId: null,
                DisplayName: null,
                FileName: null,
                Format: null,
                PreviewContentUrl: null,
                Message: BuildBatchImportMessage(imported.Count, command.ImportCategory, false),
                ImportedCount: imported.Count),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Completes a pending project import created by the pick handler. If the pending entry is
    /// gone, the client is told to pick the file again.
    /// </summary>
    private async Task HandleAssetImportConfirmAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetImportConfirmCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);

        // Global pending imports sit in a separate dictionary, so their ids are not found here.
        if (!_pendingAssetImports.TryGetValue(command.PendingImportId, out var pending))
        {
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "asset.import.confirm.response",
                new AssetImportDialogResponseDto(
                    Success: false,
                    AssetId: null,
                    DisplayName: null,
                    Category: null,
                    RelativePath: null,
                    Message: "La previsualizacion ya no esta disponible. Vuelve a seleccionar el archivo.",
                    ImportedCount: 0),
                correlationId: envelope.MessageId);
            return;
        }

        // The project comes from this command, not from the pending entry. The entry is removed
        // only after the import returns. If the import throws, the entry stays and the exception
        // leaves this method.
        var response = await _editorSessionFacade.ImportAssetAsync(projectId, pending.SourceFilePath, pending.ImportCategory);
        _pendingAssetImports.Remove(command.PendingImportId);

        await _bridge.SendAsync(BridgeMessageKind.Response,
            "asset.import.confirm.response",
            new AssetImportDialogResponseDto(
                Success: true,
                AssetId: response.AssetId.ToString(),
                DisplayName: response.DisplayName,
                Category: response.Category,
                RelativePath: response.RelativePath,
                Message: null,
                ImportedCount: 1),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Same flow as the project pick, without a project check. A pending model goes to the global
    /// pending dictionary, and batch imports run synchronously into the global library.
    /// </summary>
    private async Task HandleGlobalAssetImportPickAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<GlobalAssetImportPickCommandDto>(envelope);

        var selectedPaths = ShowAssetImportDialog(command.ImportCategory);
        if (selectedPaths.Count == 0)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response,
                "global.asset.import.pick.response",
                new AssetImportPickResponseDto(
                    Success: false,
                    PendingImportId: null,
                    DisplayName: null,
                    FileName: null,
                    Format: null,
                    PreviewContentUrl: null,
                    Message: "Operacion cancelada.",
                    ImportedCount: 0),
                correlationId: envelope.MessageId);
            return;
        }

        if (selectedPaths.Count == 1 && IsPreviewableModelFile(selectedPaths[0]))
        {
            var pending = CreatePendingAssetImportSession(command.ImportCategory, selectedPaths[0]);
            _pendingGlobalAssetImports[pending.PendingImportId] = pending;

            await _bridge.SendAsync(BridgeMessageKind.Response,
                "global.asset.import.pick.response",
                new AssetImportPickResponseDto(
                    Success: true,
                    PendingImportId: pending.PendingImportId,
                    DisplayName: pending.DisplayName,
                    FileName: pending.FileName,
                    Format: pending.Format,
                    PreviewContentUrl: pending.PreviewContentUrl,
                    Message: null,
                    ImportedCount: 0),
                correlationId: envelope.MessageId);
            return;
        }

        var imported = ImportGlobalAssets(selectedPaths, command.ImportCategory);
        await _bridge.SendAsync(BridgeMessageKind.Response,
            "global.asset.import.pick.response",
            new AssetImportPickResponseDto(
                Success: imported.Count > 0,
                PendingImportId: null,
                DisplayName: null,
                FileName: null,
                Format: null,
                PreviewContentUrl: null,
                Message: BuildBatchImportMessage(imported.Count, command.ImportCategory, isGlobalLibrary: true),
                ImportedCount: imported.Count),
            correlationId: envelope.MessageId);
    }
}
