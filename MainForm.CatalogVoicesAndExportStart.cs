/*
 * Answers bridge requests from the embedded editor page: it filters the global asset catalog,
 * builds the editor resource image tree, lists and previews text-to-speech voices, relays
 * voice-validation calls to an Edge TTS HTTP service, and starts exports. Each handler reads a
 * typed payload from the envelope, does its work (slow disk work runs through Task.Run), and
 * replies with the request's MessageId so the page can pair answer and question. Edge TTS previews
 * share _ttsPreviewLock, _ttsPreviewRequest and _ttsPreviewProcess. A preview whose captured
 * request number no longer matches is dropped. Export start either writes an inline base64 payload
 * at once or opens a file stream kept in _pendingExportSessions under the job id.
 */
using System.Text.Json;
using System.Diagnostics;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Net.Http;
using Microsoft.Extensions.Options;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Application.Voice;
using MeldeTro.Infrastructure.Voice;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;
using MeldeTro.Infrastructure.Editor;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Filters are chained as lazy Where clauses, so an item must pass every filter that was given.
    /// Whitespace-only search text, or a null or empty type or tag list, leaves that filter out.
    /// Nothing is evaluated until the mapping at the end.
    /// </summary>
    private async Task HandleGlobalAssetsCatalogGetAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<AssetsCatalogQueryDto>(envelope);
        IEnumerable<AssetCatalogItem> catalog = _globalModelLibrary.GetCatalog();

        if (!string.IsNullOrWhiteSpace(query.SearchText))
        {
            // Text matches case-insensitively against the display name, the category, any tag or
            // the primary file path. A null path counts as no match, so "chair" finds an item
            // whose only match is the tag "Office Chair".
            catalog = catalog.Where(item =>
                item.DisplayName.Contains(query.SearchText, StringComparison.OrdinalIgnoreCase) ||
                item.Category.Contains(query.SearchText, StringComparison.OrdinalIgnoreCase) ||
                item.Tags.Any(tag => tag.Contains(query.SearchText, StringComparison.OrdinalIgnoreCase)) ||
                (item.PrimaryFilePath?.Contains(query.SearchText, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        if (query.AssetTypes is { Count: > 0 })
        {
            // Types are compared by the text of item.AssetType, ignoring case, so a requested
            // "model" matches a type whose ToString is "Model".
            var allowed = query.AssetTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);
            catalog = catalog.Where(item => allowed.Contains(item.AssetType.ToString()));
        }

        if (query.Tags is { Count: > 0 })
        {
            var requiredTags = query.Tags.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // An item passes when it carries at least one of the requested tags; it does not need
            // all of them.
            catalog = catalog.Where(item => item.Tags.Any(requiredTags.Contains));
        }

        // The whole filtered query runs here, once, and each remaining item is mapped to its DTO
        // before sending.
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.assets.catalog.get.response", new AssetsCatalogResponseDto(catalog.Select(MapAssetCatalogItem).ToList()), envelope.MessageId);
    }

    /// <summary>
    /// When the resources folder cannot be found, the reply is false with an empty list. Otherwise
    /// the scan runs on a thread-pool thread so the UI thread is not held during disk access. Only
    /// subfolders of the root become entries; files lying directly in the root are not listed.
    /// </summary>
    private async Task HandleEditorResourcesTreeGetAsync(BridgeMessageEnvelope envelope)
    {
        var rootPath = WebEditorAppLocator.TryGetEditorResourcesFolderPath();
        if (rootPath is null)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "editor.resources.tree.get.response",
                new EditorResourcesTreeResponseDto(false, Array.Empty<EditorResourceFolderDto>()),
                envelope.MessageId);
            return;
        }

        var response = await Task.Run(() =>
        {
            // Top-level folders are ordered by name, ignoring case, so the tree keeps a stable
            // order between calls.
            var folders = Directory.EnumerateDirectories(rootPath)
                .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
                .Select(path => BuildEditorResourceFolder(rootPath, path))
                .ToList();

            return new EditorResourcesTreeResponseDto(true, folders);
        });

        await _bridge.SendAsync(BridgeMessageKind.Response, "editor.resources.tree.get.response", response, envelope.MessageId);
    }

    private static EditorResourceFolderDto BuildEditorResourceFolder(string rootPath, string folderPath)
    {
        var relativeFolderPath = Path.GetRelativePath(rootPath, folderPath).Replace('\\', '/');
        // Path.GetExtension keeps the leading dot, so EditorResourceImageExtensions is checked
        // against values such as ".png".
        var files = Directory.EnumerateFiles(folderPath)
            .Where(filePath => EditorResourceImageExtensions.Contains(Path.GetExtension(filePath)))
            .OrderBy(filePath => Path.GetFileName(filePath), StringComparer.OrdinalIgnoreCase)
            .Select(filePath => new EditorResourceFileDto(
                Path.GetFileName(filePath),
                Path.GetRelativePath(rootPath, filePath).Replace('\\', '/')))
            .ToList();

        var children = Directory.EnumerateDirectories(folderPath)
            .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
            .Select(path => BuildEditorResourceFolder(rootPath, path))
            .ToList();

        return new EditorResourceFolderDto(Path.GetFileName(folderPath), relativeFolderPath, files, children);
    }

    /// <summary>
    /// The installed-voice query is awaited before the Edge query starts, so the two run one after
    /// another. Edge voices come first in the combined list, then installed voices.
    /// </summary>
    private async Task HandleTtsVoicesGetAsync(BridgeMessageEnvelope envelope)
    {
        // The payload is read only for the check GetRequiredPayload makes; its value is not used.
        _ = GetRequiredPayload<TtsVoicesQueryDto>(envelope);

        var windowsVoices = await Task.Run(QueryInstalledTtsVoicesAsync);
        var edgeVoices = await QueryEdgeTtsVoicesAsync();

        // Capacity is set to the combined count so the list is not resized while both ranges are
        // added.
        var voices = new List<TtsVoiceOptionDto>(edgeVoices.Count + windowsVoices.Count);
        voices.AddRange(edgeVoices);
        voices.AddRange(windowsVoices);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "tts.voices.get.response",
            new TtsVoicesResponseDto(voices),
            envelope.MessageId);
    }

    /// <summary>
    /// Maps Edge TTS voices to options, with "es-MX" when the language is null, an empty display
    /// name when that is null, the provider label "Edge TTS" and the flag true. Any exception
    /// yields an empty list, so an unreachable service only removes the Edge voices from the reply.
    /// </summary>
    private async Task<IReadOnlyList<TtsVoiceOptionDto>> QueryEdgeTtsVoicesAsync()
    {
        try
        {
            var voices = await Program.VoiceManager.GetVoicesAsync(VoiceProviderType.EdgeTts);
            return voices.Select(v => new TtsVoiceOptionDto(
                v.Id,
                v.Language ?? "es-MX",
                v.DisplayName ?? "",
                v.Description,
                v.Gender,
                "Edge TTS",
                true)).ToList();
        }
        catch
        {
            return Array.Empty<TtsVoiceOptionDto>();
        }
    }

    /// <summary>
    /// Any running preview is stopped first, then the provider resolved from the voice name decides
    /// the route. Edge TTS playback is started without awaiting it, and every other provider goes
    /// through StartTtsPreviewProcess. The reply is always success and goes out before any audio
    /// plays, so synthesis failures on the Edge route never reach the page.
    /// </summary>
    private async Task HandleTtsPreviewAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<TtsPreviewCommandDto>(envelope);
        StopTtsPreviewProcess();

        var provider = ResolveVoiceProvider(command.VoiceName);
        if (provider == VoiceProviderType.EdgeTts)
        {
            _ = PlayVoiceManagerPreviewAsync(command, provider);
        }
        else
        {
            StartTtsPreviewProcess(command);
        }

        await _bridge.SendAsync(BridgeMessageKind.Response, "tts.preview.response", new OperationResponseDto(true, null), envelope.MessageId);
    }

    /// <summary>
    /// Captures the current request number under the lock, generates a WAV file and plays it with a
    /// PowerShell script that drives a WPF MediaPlayer. The script waits 1.5 s after Open before
    /// Play, then sleeps for the rounded-up duration plus 2 s before Close; a 3.2 s clip gives
    /// Ceiling(3.2) + 2 = 6 seconds. Every exception is swallowed because nothing awaits this task.
    /// </summary>
    private async Task PlayVoiceManagerPreviewAsync(TtsPreviewCommandDto command, VoiceProviderType provider)
    {
        int previewRequest;
        lock (_ttsPreviewLock)
        {
            previewRequest = _ttsPreviewRequest;
        }

        try
        {
            var manager = Program.VoiceManager;
            // Rate is clamped to 0.5–2.0 and pitch to 0.0–2.0, so a rate of 3 becomes 2.0; null
            // text becomes empty.
            var request = new VoiceRequest
            {
                Text = command.Text?.Trim() ?? string.Empty,
                Language = command.Language,
                Speaker = command.VoiceName,
                Speed = Math.Clamp(command.Rate, 0.5f, 2.0f),
                Pitch = Math.Clamp(command.Pitch, 0.0f, 2.0f)
            };

            var result = await manager.GenerateWithAsync(provider, request);
            // Nothing plays when generation failed, returned no path, or the file is not on disk.
            if (!result.Success || string.IsNullOrWhiteSpace(result.WavPath) || !File.Exists(result.WavPath))
            {
                return;
            }

            // Single quotes are doubled because the path sits inside a single-quoted PowerShell
            // string: C:\it's.wav becomes 'C:\it''s.wav'.
            var escapedPath = result.WavPath.Replace("'", "''");
            var script = $"Add-Type -AssemblyName PresentationCore\r\n" +
                         $"$player = New-Object System.Windows.Media.MediaPlayer\r\n" +
                         $"$player.Open([Uri]'{escapedPath}')\r\n" +
                         $"Start-Sleep -Milliseconds 1500\r\n" +
                         $"$player.Play()\r\n" +
                         $"Start-Sleep -Seconds {Math.Ceiling(result.DurationSeconds) + 2}\r\n" +
                         $"$player.Close()";

            lock (_ttsPreviewLock)
            {
                // Se pidio parar (o otra vista previa) mientras se generaba el audio: no se reproduce.
                if (previewRequest != _ttsPreviewRequest)
                {
                    // The stale audio file is removed here since no player will open it.
                    TryDeleteFile(result.WavPath);
                    return;
                }
            }

            var process = Process.Start(CreatePowerShellStartInfo(script, false));
            if (process is not null)
            {
                lock (_ttsPreviewLock)
                {
                    // The process is stored under the lock so other code that takes
                    // _ttsPreviewLock sees the preview currently playing.
                    _ttsPreviewProcess = process;
                }

                // Waits for the player to exit and then clears the field only if it still holds
                // this process, since a newer preview may already have replaced it. After that it
                // deletes the WAV and disposes the process.
                _ = Task.Run(async () =>
                {
                    await process.WaitForExitAsync();
                    lock (_ttsPreviewLock)
                    {
                        if (ReferenceEquals(_ttsPreviewProcess, process))
                        {
                            _ttsPreviewProcess = null;
                        }
                    }
                    TryDeleteFile(result.WavPath);
                    process.Dispose();
                });
            }
            else
            {
                // Process.Start returned null, so no player owns the file and it is deleted at
                // once.
                TryDeleteFile(result.WavPath);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Stops the preview and always answers success, whether or not anything was playing.
    /// </summary>
    private async Task HandleTtsStopAsync(BridgeMessageEnvelope envelope)
    {
        _ = GetRequiredPayload<TtsStopCommandDto>(envelope);
        StopTtsPreviewProcess();

        await _bridge.SendAsync(BridgeMessageKind.Response, "tts.stop.response", new OperationResponseDto(true, null), envelope.MessageId);
    }

    /// <summary>
    /// The render result from RenderTtsAudioAsync is forwarded unchanged as the response payload.
    /// </summary>
    private async Task HandleTtsAudioRenderAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<TtsAudioRenderCommandDto>(envelope);
        var response = await RenderTtsAudioAsync(command);

        await _bridge.SendAsync(BridgeMessageKind.Response, "tts.audio.render.response", response, envelope.MessageId);
    }

    /// <summary>
    /// Reads EdgeTtsOptions.BaseUrl from the service container with trailing slashes trimmed. A
    /// missing service, a null URL or any exception from the lookup falls back to a fixed local
    /// default.
    /// </summary>
    private static string GetEdgeTtsBaseUrl()
    {
        try
        {
            var optionsService = Program.Services.GetService(typeof(IOptions<EdgeTtsOptions>)) as IOptions<EdgeTtsOptions>;
            return optionsService?.Value.BaseUrl?.TrimEnd('/') ?? "http://localhost:5010";
        }
        catch
        {
            return "http://localhost:5010";
        }
    }

    /// <summary>
    /// Asks the service to start a validation run with a 10 second timeout, passing on the HTTP
    /// success flag and the raw body text. Network errors, timeouts and a malformed base URL become
    /// a failure carrying the exception message. Each call creates and disposes its own HttpClient.
    /// </summary>
    private async Task HandleEdgeTtsValidateStartAsync(BridgeMessageEnvelope envelope)
    {
        try
        {
            using var http = new HttpClient();
            http.BaseAddress = new Uri(GetEdgeTtsBaseUrl());
            http.Timeout = TimeSpan.FromSeconds(10);

            var response = await http.PostAsync("/validate/start", null);
            var json = await response.Content.ReadAsStringAsync();

            await _bridge.SendAsync(BridgeMessageKind.Response, "edge.tts.validate.start.response",
                new OperationResponseDto(response.IsSuccessStatusCode, json), envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "edge.tts.validate.start.response",
                new OperationResponseDto(false, ex.Message), envelope.MessageId);
        }
    }

    /// <summary>
    /// The body is parsed and forwarded as-is even when the status code is not success. On a
    /// network error, a timeout or a body that is not valid JSON, the reply is an object with
    /// status "error", running false and every counter zero.
    /// </summary>
    private async Task HandleEdgeTtsValidateProgressAsync(BridgeMessageEnvelope envelope)
    {
        try
        {
            using var http = new HttpClient();
            http.BaseAddress = new Uri(GetEdgeTtsBaseUrl());
            http.Timeout = TimeSpan.FromSeconds(5);

            var response = await http.GetAsync("/validate/progress");
            var json = await response.Content.ReadAsStringAsync();

            await _bridge.SendAsync(BridgeMessageKind.Response, "edge.tts.validate.progress.response",
                JsonSerializer.Deserialize<JsonElement>(json), envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "edge.tts.validate.progress.response",
                new { status = "error", message = ex.Message, running = false, total = 0, processed = 0, valid = 0, current = "", failed = 0 }, envelope.MessageId);
        }
    }

    /// <summary>
    /// Same pattern as the start call, with a 5 second timeout; the service's answer text or the
    /// exception message goes back in the response.
    /// </summary>
    private async Task HandleEdgeTtsValidateCancelAsync(BridgeMessageEnvelope envelope)
    {
        try
        {
            using var http = new HttpClient();
            http.BaseAddress = new Uri(GetEdgeTtsBaseUrl());
            http.Timeout = TimeSpan.FromSeconds(5);

            var response = await http.PostAsync("/validate/cancel", null);
            var json = await response.Content.ReadAsStringAsync();

            await _bridge.SendAsync(BridgeMessageKind.Response, "edge.tts.validate.cancel.response",
                new OperationResponseDto(response.IsSuccessStatusCode, json), envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(BridgeMessageKind.Response, "edge.tts.validate.cancel.response",
                new OperationResponseDto(false, ex.Message), envelope.MessageId);
        }
    }

    /// <summary>
    /// Creates a job id, leaves native fullscreen, and picks the output path from a temp file, the
    /// given path or a save dialog; a blank path is answered as cancelled. An inline base64 payload
    /// is decoded, written, checked and finalized here. Otherwise a write stream is opened and
    /// registered under the job id. Any exception disposes and unregisters that stream, deletes its
    /// file and sends ExportFailed.
    /// </summary>
    private async Task HandleExportStartAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ExportStartCommandDto>(envelope);
        var jobId = Guid.NewGuid();
        PendingExportSession? session = null;
        try
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    using var http = new System.Net.Http.HttpClient();
                    await http.PostAsync("http://127.0.0.1:7780/event", new System.Net.Http.StringContent(JsonSerializer.Serialize(new { sessionId = "vrm-expression-video", runId = "pre-fix", hypothesisId = "D", location = "MainForm.cs:HandleExportStartAsync:entry", message = "[DEBUG] host received export.start", data = new { exportFormat = command.ExportFormat, outputPath = command.OutputPath, width = command.Width, height = command.Height, dpi = command.Dpi, transparentBackground = command.TransparentBackground, suggestedFileName = command.SuggestedFileName, hasBase64Content = !string.IsNullOrWhiteSpace(command.Base64Content), base64Length = command.Base64Content?.Length }, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }), System.Text.Encoding.UTF8, "application/json"));
                }
                catch
                {
                }
            });
            // First progress report: 5 percent, stage "prepare".
            await PublishExportProgressAsync(jobId, command.ExportFormat, 5, "prepare", "Preparando exportacion de video...", envelope.MessageId);
            // Native fullscreen is switched off before any save dialog can appear.
            if (_isNativePresentationFullscreen)
            {
                ApplyNativePresentationFullscreen(false);
            }
            string? outputPath;
            // A temp target looks like <temp>\Designer3D\screensaver-video\screensaver-<32 hex
            // digits>.webm. Every format other than "webm", ignoring case, gets the .mp4
            // extension.
            if (command.SaveToTempDirectory)
            {
                var tempRoot = Path.GetTempPath();
                var appTemp = "Designer3D";
                var subDir = "screensaver-video";
                var extension = string.Equals(command.ExportFormat, "webm", StringComparison.OrdinalIgnoreCase) ? "webm" : "mp4";
                outputPath = Path.Combine(tempRoot, appTemp, subDir, $"screensaver-{Guid.NewGuid():N}.{extension}");
            }
            else
            {
                // A given OutputPath wins; the dialog is shown only when it is blank, and a blank
                // dialog result falls into the cancel branch below.
                outputPath = string.IsNullOrWhiteSpace(command.OutputPath)
                    ? ShowExportSaveDialog(command.ExportFormat, command.SuggestedFileName)
                    : command.OutputPath;
            }
            // No session exists yet, so the reply is simply success false with a null job id and a
            // cancelled message.
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        using var http = new System.Net.Http.HttpClient();
                        await http.PostAsync("http://127.0.0.1:7777/event", new System.Net.Http.StringContent(JsonSerializer.Serialize(new { sessionId = "export-video-not-triggering", runId = "pre", hypothesisId = "B", location = "MainForm.cs:HandleExportStartAsync:cancel", message = "[DEBUG] host export cancelled (no outputPath)", data = new { exportFormat = command.ExportFormat, suggestedFileName = command.SuggestedFileName }, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }), System.Text.Encoding.UTF8, "application/json"));
                    }
                    catch
                    {
                    }
                });
                await _bridge.SendAsync(BridgeMessageKind.Response, "export.start.response", new ExportStartResponseDto(false, null, null, "Operacion cancelada."), envelope.MessageId);
                return;
            }
            var directory = Path.GetDirectoryName(outputPath);
            // GetDirectoryName gives null or empty for a bare file name, in which case nothing is
            // created; CreateDirectory does nothing when the folder already exists.
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (!string.IsNullOrWhiteSpace(command.Base64Content))
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        using var http = new System.Net.Http.HttpClient();
                        await http.PostAsync("http://127.0.0.1:7777/event", new System.Net.Http.StringContent(JsonSerializer.Serialize(new { sessionId = "export-png-missing", runId = "pre-fix", hypothesisId = "B", location = "MainForm.cs:HandleExportStartAsync:base64-entry", message = "[DEBUG] Host received inline PNG export payload", data = new { outputPath, exportFormat = command.ExportFormat, width = command.Width, height = command.Height, base64Length = command.Base64Content.Length }, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }), System.Text.Encoding.UTF8, "application/json"));
                    }
                    catch
                    {
                    }
                });
                // Invalid base64 throws here and is reported through the catch block as
                // ExportFailed.
                var bytes = Convert.FromBase64String(NormalizeBase64Content(command.Base64Content));
                await File.WriteAllBytesAsync(outputPath, bytes);
                var fileInfo = new FileInfo(outputPath);
                _ = Task.Run(async () =>
                {
                    try
                    {
                        using var http = new System.Net.Http.HttpClient();
                        await http.PostAsync("http://127.0.0.1:7777/event", new System.Net.Http.StringContent(JsonSerializer.Serialize(new { sessionId = "export-png-missing", runId = "pre-fix", hypothesisId = "C", location = "MainForm.cs:HandleExportStartAsync:base64-written", message = "[DEBUG] Host wrote inline PNG export payload", data = new { outputPath, fileExists = fileInfo.Exists, fileSize = fileInfo.Exists ? fileInfo.Length : 0L }, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }), System.Text.Encoding.UTF8, "application/json"));
                    }
                    catch
                    {
                    }
                });
                // A missing or zero-length file is turned into an IOException so it takes the
                // failure path. No session exists on this branch, so the catch block deletes
                // nothing.
                if (!fileInfo.Exists || fileInfo.Length <= 0)
                {
                    throw new IOException($"No se pudo escribir el archivo exportado en '{outputPath}'.");
                }
                // On the inline path the job is finished before export.start.response is sent.
                await FinalizeCompletedExportAsync(jobId, command.ExportFormat, outputPath, envelope.MessageId);
            }
            else
            {
                var actualOutputPath = outputPath;
                // An mp4 export fed with webm content writes its chunks to a side file: output
                // C:\out\clip.mp4 with content type "video/webm" streams into
                // C:\out\clip.source.webm, while FinalOutputPath keeps the .mp4 path.
                if (string.Equals(command.ExportFormat, "mp4", StringComparison.OrdinalIgnoreCase) &&
                    !string.IsNullOrWhiteSpace(command.ContentType) &&
                    command.ContentType.Contains("webm", StringComparison.OrdinalIgnoreCase))
                {
                    // AppContext.BaseDirectory is used only when the output path has no directory
                    // part. Any leftover side file of the same name is deleted first.
                    var tempDirectory = Path.GetDirectoryName(outputPath) ?? AppContext.BaseDirectory;
                    var tempFileName = Path.GetFileNameWithoutExtension(outputPath) + ".source.webm";
                    actualOutputPath = Path.Combine(tempDirectory, tempFileName);
                    TryDeleteFile(actualOutputPath);
                }
                // FileMode.Create truncates an existing file, and FileShare.Read still lets others
                // read it while it grows. WriteThrough pushes writes to disk and Asynchronous
                // enables overlapped writes. The stream stays open after this method returns and
                // is owned by the session entry.
                session = new PendingExportSession
                {
                    JobId = jobId.ToString("D"),
                    ExportFormat = command.ExportFormat,
                    OutputPath = actualOutputPath,
                    FinalOutputPath = outputPath,
                    InputContentType = command.ContentType,
                    Stream = new FileStream(actualOutputPath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough | FileOptions.Asynchronous)
                };
                // The indexer replaces an entry with the same key instead of throwing; a new GUID
                // makes such a clash unlikely.
                _pendingExportSessions[session.JobId] = session;
                // Second progress report: 10 percent, stage "write", while the target waits for
                // chunks.
                await PublishExportProgressAsync(jobId, command.ExportFormat, 10, "write", "Destino listo. Recibiendo fragmentos de video...", envelope.MessageId);
            }
            _ = Task.Run(async () =>
            {
                try
                {
                    using var http = new System.Net.Http.HttpClient();
                    await http.PostAsync("http://127.0.0.1:7780/event", new System.Net.Http.StringContent(JsonSerializer.Serialize(new { sessionId = "vrm-expression-video", runId = "pre-fix", hypothesisId = "D", location = "MainForm.cs:HandleExportStartAsync:response", message = "[DEBUG] host sending export.start.response", data = new { jobId = session?.JobId ?? jobId.ToString("D"), outputPath }, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }), System.Text.Encoding.UTF8, "application/json"));
                }
                catch
                {
                }
            });
            // Success carries the job id and the output path, with the path repeated in the last
            // field; the job id matches the session key when a session was made.
            await _bridge.SendAsync(BridgeMessageKind.Response, "export.start.response", new ExportStartResponseDto(true, session?.JobId ?? jobId.ToString("D"), outputPath, outputPath), envelope.MessageId);
        }
        catch (Exception exception)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    using var http = new System.Net.Http.HttpClient();
                    await http.PostAsync("http://127.0.0.1:7777/event", new System.Net.Http.StringContent(JsonSerializer.Serialize(new { sessionId = "export-png-missing", runId = "pre-fix", hypothesisId = "D", location = "MainForm.cs:HandleExportStartAsync:catch", message = "[DEBUG] Host export.start exception", data = new { message = exception.Message, type = exception.GetType().FullName }, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }), System.Text.Encoding.UTF8, "application/json"));
                }
                catch
                {
                }
            });
            // Cleanup runs only when a stream session had been created; on the inline path a
            // partly written file is left in place.
            if (session is not null)
            {
                session.Stream.Dispose();
                _pendingExportSessions.Remove(session.JobId);
                TryDeleteFile(session.OutputPath);
            }
            // Every failure is reported with the ValidationError code, whatever the exception
            // type.
            await _bridge.SendErrorAsync(BridgeMessageNames.ExportFailed, BridgeErrorCodes.ValidationError, exception.Message, envelope.MessageId);
        }
    }
}
