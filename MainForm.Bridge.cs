/*
 * Connects commands from the embedded web editor to desktop work. It renders speech to a WAV file
 * and returns it base64-encoded, together with mouth cues from an external lip-sync tool. It also
 * plays quick speech previews in a PowerShell process, which is tracked under a lock so it can be
 * stopped. When a project is opened or created, it cancels pending exports first, then remaps the
 * web content folder and loads two JSON sidecar files. It sends project and export events back
 * through the bridge, optionally tagged with a correlation id, and maps asset and sprite-sheet
 * data between domain and DTO shapes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Application.Voice;
using MeldeTro.Forms;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;

namespace MeldeTro;

public partial class MainForm
{
    /// <summary>
    /// Turns a render command into a response DTO and reports failures inside that DTO rather than
    /// throwing. The chosen provider writes a temporary WAV. Its bytes are sent back as base64
    /// along with its duration and any mouth cues. Every response uses the "audio/wav" MIME type;
    /// only the empty-text case uses the file name "tts-empty.wav".
    /// </summary>
    private async Task<TtsAudioRenderResponseDto> RenderTtsAudioAsync(TtsAudioRenderCommandDto command)
    {
        // Null text becomes null here, and whitespace-only text trims to an empty string, so both
        // take the early return below.
        var normalizedText = command.Text?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedText))
        {
            return new TtsAudioRenderResponseDto(
                false,
                null,
                "audio/wav",
                "tts-empty.wav",
                0,
                null,
                "No hay texto para renderizar.");
        }

        // Any exception from the provider, from reading the file or from parsing the cues is
        // caught and returned as a failed DTO that carries the exception message.
        try
        {
            var voiceManager = Program.VoiceManager;
            var providerType = ResolveVoiceProvider(command.VoiceName);

            // Speed is clamped to 0.25–4 and pitch to 0–2. For example, a rate of 6 becomes 4 and
            // a pitch of -1 becomes 0. This rate range is wider than the 0.5–2 range the live
            // preview uses.
            var voiceRequest = new VoiceRequest
            {
                Text = normalizedText,
                Language = command.Language,
                Speaker = command.VoiceName,
                Speed = Math.Clamp(command.Rate, 0.25f, 4f),
                Pitch = Math.Clamp(command.Pitch, 0f, 2f)
            };

            var result = await voiceManager.GenerateWithAsync(providerType, voiceRequest);
            // The result counts as a failure when the provider reports failure, returns no path,
            // or returns a path that is not on disk. The provider's own error message is used in
            // preference to the generic text.
            if (!result.Success || string.IsNullOrWhiteSpace(result.WavPath) || !File.Exists(result.WavPath))
            {
                return new TtsAudioRenderResponseDto(
                    false,
                    null,
                    "audio/wav",
                    "tts-preview.wav",
                    0,
                    null,
                    result.ErrorMessage ?? "No se pudo generar el audio TTS.");
            }

            // The whole WAV is read into memory before encoding, and base64 makes it about four
            // thirds larger. For example, a 300 KB file becomes roughly 400 KB of text.
            var bytes = await File.ReadAllBytesAsync(result.WavPath);
            var base64Content = Convert.ToBase64String(bytes);
            var durationSeconds = (float)result.DurationSeconds;

            // Lip sync must run before the WAV is deleted below, because the tool reads the audio
            // from that path.
            var mouthCues = await RunRhubarbLipSyncAsync(result.WavPath, normalizedText);

            // Missing cues do not fail the render: the audio is still returned as a success, with
            // this warning attached.
            var warning = mouthCues == null || mouthCues.Count == 0
                ? "Rhubarb lip sync no pudo generar mouth cues. El audio se reproducirá pero el personaje no moverá la boca."
                : null;

            // The temporary WAV is deleted once its bytes and cues are held in memory.
            TryDeleteFile(result.WavPath);

            return new TtsAudioRenderResponseDto(
                true,
                base64Content,
                "audio/wav",
                "tts-preview.wav",
                durationSeconds,
                mouthCues,
                warning);
        }
        catch (Exception ex)
        {
            return new TtsAudioRenderResponseDto(
                false,
                null,
                "audio/wav",
                "tts-preview.wav",
                0,
                null,
                $"Error en render TTS: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs rhubarb.exe from the tools folder under the application base directory and returns its
    /// mouth cues. It returns null when the tool is absent, the text is blank, the process does not
    /// start, the exit code is non-zero, no JSON is written, or anything throws. The dialog text
    /// and the JSON output use temporary files that the finally block deletes in every case.
    /// </summary>
    private async Task<IReadOnlyList<TtsMouthCueDto>?> RunRhubarbLipSyncAsync(string wavPath, string dialogText)
    {
        var rhubarbPath = Path.Combine(AppContext.BaseDirectory, "tools", "rhubarb", "rhubarb.exe");
        if (!File.Exists(rhubarbPath) || string.IsNullOrWhiteSpace(dialogText))
        {
            return null;
        }

        // A fresh GUID in each file name keeps concurrent renders from sharing temporary files.
        var dialogPath = Path.Combine(Path.GetTempPath(), $"meldetro-rhubarb-dialog-{Guid.NewGuid():N}.txt");
        var jsonPath = Path.Combine(Path.GetTempPath(), $"meldetro-rhubarb-{Guid.NewGuid():N}.json");

        try
        {
            // UTF8Encoding(false) writes no byte-order mark, so the file begins directly with the
            // dialog text.
            await File.WriteAllTextAsync(dialogPath, dialogText, new UTF8Encoding(false));

            // Selects the phonetic recognizer and JSON export. The output, dialog and WAV paths
            // are each wrapped in double quotes so paths containing spaces stay single arguments.
            var startInfo = new ProcessStartInfo
            {
                FileName = rhubarbPath,
                Arguments = $"--quiet --recognizer phonetic --exportFormat json --output \"{jsonPath}\" --dialogFile \"{dialogPath}\" \"{wavPath}\"",
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using var process = Process.Start(startInfo);
            if (process == null)
            {
                return null;
            }

            // Standard error is drained while the code waits for exit. If it were read only after
            // exit, a full pipe buffer could stall the child process and the wait would never end.
            var errorTask = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            await errorTask;

            if (process.ExitCode != 0 || !File.Exists(jsonPath))
            {
                return null;
            }

            // The JSON must have a root "mouthCues" array whose items carry numeric "start" and
            // "end" and a string "value". A missing property throws, and the catch turns that into
            // null.
            using var doc = JsonDocument.Parse(await File.ReadAllTextAsync(jsonPath));
            var mouthCuesElement = doc.RootElement.GetProperty("mouthCues");
            var cues = new List<TtsMouthCueDto>();

            foreach (var element in mouthCuesElement.EnumerateArray())
            {
                // Times are read as double and narrowed to float, and a null "value" becomes "X".
                cues.Add(new TtsMouthCueDto(
                    (float)element.GetProperty("start").GetDouble(),
                    (float)element.GetProperty("end").GetDouble(),
                    element.GetProperty("value").GetString() ?? "X"
                ));
            }

            return cues;
        }
        catch
        {
            return null;
        }
        finally
        {
            TryDeleteFile(dialogPath);
            TryDeleteFile(jsonPath);
        }
    }

    /// <summary>
    /// Voice names that the provider's static check accepts map to EdgeTts. All other names,
    /// including null, fall back to the voice manager's active provider.
    /// </summary>
    private static VoiceProviderType ResolveVoiceProvider(string? voiceName)
    {
        if (Infrastructure.Voice.EdgeTtsProvider.IsEdgeTtsVoice(voiceName))
        {
            return VoiceProviderType.EdgeTts;
        }

        return Program.VoiceManager.ActiveProvider;
    }

    /// <summary>
    /// Starts spoken playback in a separate PowerShell process and returns without waiting; blank
    /// text does nothing. The new process becomes the one tracked under _ttsPreviewLock, and a
    /// background task clears and disposes it after it exits.
    /// </summary>
    private void StartTtsPreviewProcess(TtsPreviewCommandDto command)
    {
        var text = command.Text?.Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // Rate is clamped to 0.5–2 and pitch to 0–2 before both are written into the script.
        var rateValue = Math.Clamp(command.Rate, 0.5f, 2.0f);
        var pitchValue = Math.Clamp(command.Pitch, 0f, 2f);
        // Text, voice name and language are passed as base64 of their UTF-8 bytes, and the script
        // decodes them. This way quotes, newlines or non-ASCII characters cannot break out of the
        // single-quoted PowerShell literals.
        var textBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        var voiceNameBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(command.VoiceName ?? string.Empty));
        var explicitLanguageBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(command.Language ?? string.Empty));
        // The script tries SelectVoice and reads the voice's culture. The language comes from the
        // explicit value, then the voice's culture, then the current UI culture. Text and voice
        // are XML-escaped into SSML with prosody percentages: rate 0.75 gives (0.75−1)×100 = −25%,
        // and pitch 1.5 gives (1.5−1)×50 = 25%. If SpeakSsml throws, the script falls back to
        // plain Speak with Rate set to (rate−1)×10, clamped to −10..10, so 2.0 gives 10. Numbers
        // use the invariant culture so a comma decimal separator never reaches the [double] casts.
        var script = $@"$ErrorActionPreference = 'Stop'
Add-Type -AssemblyName System.Speech
$text = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{textBase64}'))
$voiceName = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{voiceNameBase64}'))
$explicitLang = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{explicitLanguageBase64}'))
$rateValue = [double]{rateValue.ToString(System.Globalization.CultureInfo.InvariantCulture)}
$pitchValue = [double]{pitchValue.ToString(System.Globalization.CultureInfo.InvariantCulture)}
$synth = New-Object System.Speech.Synthesis.SpeechSynthesizer
$selectedVoice = $null
if (-not [string]::IsNullOrWhiteSpace($voiceName)) {{
  try {{
    $synth.SelectVoice($voiceName)
    $selectedVoice = ($synth.GetInstalledVoices() | Where-Object {{ $_.VoiceInfo.Name -eq $voiceName }} | Select-Object -First 1)
  }} catch {{
    $selectedVoice = $null
  }}
}}
$voiceLang = if (-not [string]::IsNullOrWhiteSpace($explicitLang)) {{ $explicitLang }} elseif ($selectedVoice) {{ $selectedVoice.VoiceInfo.Culture.Name }} else {{ [System.Globalization.CultureInfo]::CurrentUICulture.Name }}
$escapedText = [System.Security.SecurityElement]::Escape($text)
$escapedVoice = [System.Security.SecurityElement]::Escape($voiceName)
$ratePercent = [int][Math]::Round(([Math]::Max(0.5, [Math]::Min(2.0, $rateValue)) - 1.0) * 100)
$pitchPercent = [int][Math]::Round(([Math]::Max(0.0, [Math]::Min(2.0, $pitchValue)) - 1.0) * 50)
$prosodyAttributes = ""rate='$($ratePercent)%' pitch='$($pitchPercent)%'""
if ([string]::IsNullOrWhiteSpace($voiceName)) {{
  $ssml = ""<speak version='1.0' xml:lang='$voiceLang'><prosody $prosodyAttributes>$escapedText</prosody></speak>""
}} else {{
  $ssml = ""<speak version='1.0' xml:lang='$voiceLang'><voice name='$escapedVoice'><prosody $prosodyAttributes>$escapedText</prosody></voice></speak>""
}}
try {{
  $synth.SpeakSsml($ssml)
}} catch {{
  $synth.Rate = [Math]::Max(-10, [Math]::Min(10, [int][Math]::Round(($rateValue - 1.0) * 10)))
  $synth.Speak($text)
}}";

        // A failed start throws, unlike the render path, which reports errors in its DTO.
        var process = Process.Start(CreatePowerShellStartInfo(script, redirectOutput: false))
            ?? throw new InvalidOperationException("No se pudo iniciar PowerShell para reproducir el TTS.");

        // Only the most recently started process is tracked, and StopTtsPreviewProcess acts on
        // that one.
        lock (_ttsPreviewLock)
        {
            _ttsPreviewProcess = process;
        }

        // This watcher runs without being awaited. Errors from waiting, such as after
        // StopTtsPreviewProcess has already disposed the process, are swallowed so the cleanup
        // below still runs.
        _ = Task.Run(async () =>
        {
            try
            {
                await process.WaitForExitAsync();
            }
            catch
            {
            }
            finally
            {
                lock (_ttsPreviewLock)
                {
                    // The field is cleared only if it still points to this process, so a newer
                    // preview started in the meantime stays tracked.
                    if (ReferenceEquals(_ttsPreviewProcess, process))
                    {
                        _ttsPreviewProcess = null;
                    }
                }

                process.Dispose();
            }
        });
    }

    /// <summary>
    /// Takes the tracked process out and increments _ttsPreviewRequest in the same locked step,
    /// then kills the process outside the lock. Passing entireProcessTree ends PowerShell and any
    /// children it started. Errors, such as the process exiting between the check and the kill, are
    /// ignored, and the process is disposed either way. If nothing is tracked, the method simply
    /// returns.
    /// </summary>
    private void StopTtsPreviewProcess()
    {
        Process? process;
        lock (_ttsPreviewLock)
        {
            process = _ttsPreviewProcess;
            _ttsPreviewProcess = null;
            _ttsPreviewRequest++;
        }

        if (process is null)
        {
            return;
        }

        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
        catch
        {
        }
        finally
        {
            process.Dispose();
        }
    }

    /// <summary>
    /// -EncodedCommand expects base64 of UTF-16LE text, which is why the script is encoded with
    /// Encoding.Unicode. -NoProfile and -NonInteractive keep user profiles and prompts out of the
    /// run. The single flag controls redirection of both standard output and standard error.
    /// </summary>
    private static ProcessStartInfo CreatePowerShellStartInfo(string script, bool redirectOutput)
    {
        var encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
        return new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand {encodedCommand}",
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = redirectOutput,
            RedirectStandardError = redirectOutput
        };
    }

    /// <summary>
    /// Starts the executable chosen by ResolveVroidExecutablePath, using its own folder as the
    /// working directory so relative files beside it resolve. The resolver's exceptions pass
    /// straight through, and a null result from Process.Start throws.
    /// </summary>
    private void LaunchVroid()
    {
        var executablePath = ResolveVroidExecutablePath();

        var startInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            WorkingDirectory = Path.GetDirectoryName(executablePath),
            UseShellExecute = false
        };

        if (Process.Start(startInfo) is null)
        {
            throw new InvalidOperationException("No se pudo iniciar VRoid Studio.");
        }
    }

    /// <summary>
    /// Scans the direct subfolders of the "vroid" folder beside the application and orders them by
    /// folder name parsed as a Version. It returns the first candidate executable that exists.
    /// Names that do not parse count as 0.0 and sort last, so folders "1.2", "1.10" and "beta" are
    /// tried in the order 1.10, 1.2, beta. Throws when the root folder is absent or no subfolder
    /// contains the executable.
    /// </summary>
    private static string ResolveVroidExecutablePath()
    {
        var runtimeRoot = Path.Combine(AppContext.BaseDirectory, "vroid");
        if (!Directory.Exists(runtimeRoot))
        {
            throw new InvalidOperationException("No se encontro el runtime de VRoid Studio en la salida del binario.");
        }

        var executablePath = Directory.EnumerateDirectories(runtimeRoot, "*", SearchOption.TopDirectoryOnly)
            .Select(directory => new
            {
                Directory = directory,
                Version = Version.TryParse(Path.GetFileName(directory), out var parsedVersion) ? parsedVersion : new Version(0, 0)
            })
            .OrderByDescending(item => item.Version)
            .Select(item => Path.Combine(item.Directory, "VRoidStudio.exe"))
            .FirstOrDefault(File.Exists);

        if (executablePath is null)
        {
            throw new InvalidOperationException("La distribucion local de VRoid Studio esta incompleta.");
        }

        return executablePath;
    }

    /// <summary>
    /// Cancelling the dialog returns null and changes nothing. On OK, pending exports are cancelled
    /// before the facade creates the project. Then the web content host is remapped to the new
    /// root, and the active project and both draft sidecars are replaced, in the same order as
    /// OpenProjectCoreAsync.
    /// </summary>
    private async Task<ProjectDocument?> ShowNewProjectDialogAndCreateAsync()
    {
        using var dialog = new NewProjectDialog();
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return null;
        }

        CancelAllPendingExportSessions();
        var project = await _editorSessionFacade.CreateProjectAsync(dialog.ProjectName, dialog.Author, dialog.DestinationDirectory);
        _bridge.MapLocalFolder(WebEditorAppLocator.ProjectContentHostName, project.RootDirectory);
        _activeProject = project;
        _activeSceneComicDraft = LoadSceneComicDraftSidecar(project.RootDirectory);
        _activeSceneComicDraftLibrary = LoadSceneComicDraftLibrarySidecar(project.RootDirectory);
        return project;
    }

    private async Task<ProjectDocument?> ShowOpenProjectDialogAndOpenAsync(string? initialPath = null)
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Selecciona la carpeta del proyecto Designer 3D",
            ShowNewFolderButton = false
        };

        // The folder is preselected only when it exists; otherwise the dialog opens at its default
        // location.
        if (!string.IsNullOrWhiteSpace(initialPath) && Directory.Exists(initialPath))
        {
            dialog.SelectedPath = initialPath;
        }

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.SelectedPath))
        {
            return null;
        }

        return await OpenProjectCoreAsync(dialog.SelectedPath);
    }

    /// <summary>
    /// Pending exports are cancelled first, so their streams and partial files are released before
    /// the project changes. If the facade throws, the mapping and active state stay as they were,
    /// because those assignments come after the await.
    /// </summary>
    private async Task<ProjectDocument> OpenProjectCoreAsync(string projectPath)
    {
        CancelAllPendingExportSessions();
        var project = await _editorSessionFacade.OpenProjectAsync(projectPath);
        _bridge.MapLocalFolder(WebEditorAppLocator.ProjectContentHostName, project.RootDirectory);
        _activeProject = project;
        _activeSceneComicDraft = LoadSceneComicDraftSidecar(project.RootDirectory);
        _activeSceneComicDraftLibrary = LoadSceneComicDraftLibrarySidecar(project.RootDirectory);
        return project;
    }

    /// <summary>
    /// Reports the page count and the panel total summed across pages. For example, pages with 3
    /// and 2 panels report 2 pages and 5 panels.
    /// </summary>
    private async Task PublishProjectOpenedEventAsync(ProjectDocument project, string? correlationId = null)
    {
        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "project.opened",
            new ProjectOpenedEventDto(
                project.ProjectId.ToString(),
                project.Name,
                project.Pages.Count,
                project.Pages.Sum(page => page.Panels.Count),
                project.FormatVersion),
            correlationId);
    }

    private Task PublishProjectSavedAsync(SaveProjectResult result, string? correlationId = null)
    {
        return _bridge.SendAsync(
            BridgeMessageKind.Event,
            "project.saved",
            new ProjectSavedEventDto(
                result.Project.ProjectId.ToString(),
                result.RootDirectory,
                result.SavedAtUtc),
            correlationId);
    }

    private Task PublishThumbnailGeneratedAsync(string projectId, string pageId, string panelId, ThumbnailDescriptor descriptor, string? correlationId = null)
    {
        return _bridge.SendAsync(
            BridgeMessageKind.Event,
            "thumbnail.generated",
            new ThumbnailGeneratedEventDto(projectId, pageId, panelId, descriptor.RelativePath, descriptor.Width, descriptor.Height),
            correlationId);
    }

    private Task PublishExportProgressAsync(Guid jobId, string exportFormat, int percent, string stage, string status, string? correlationId = null)
    {
        return _bridge.SendAsync(
            BridgeMessageKind.Event,
            "export.progress",
            new ExportProgressEventDto(jobId.ToString("D"), exportFormat, percent, stage, status),
            correlationId);
    }

    private Task PublishExportCompletedAsync(Guid jobId, string exportFormat, string status, IReadOnlyList<string> artifactPaths, string? correlationId = null)
    {
        return _bridge.SendAsync(
            BridgeMessageKind.Event,
            "export.completed",
            new ExportCompletedEventDto(jobId.ToString("D"), exportFormat, status, artifactPaths),
            correlationId);
    }

    /// <summary>
    /// The final path is chosen in one of two ways. The MP4 may be normalized, with progress
    /// reported at 97 and stage "normalize". Otherwise the working output is moved onto the final
    /// path. Then progress 100 and the completion event are sent with the final path as the only
    /// artifact, and the file is revealed. Guid.Parse throws if the session's JobId is not a GUID.
    /// </summary>
    private async Task FinalizeCompletedExportSessionAsync(PendingExportSession session, string? correlationId = null)
    {
        var jobId = Guid.Parse(session.JobId);
        var finalOutputPath = session.FinalOutputPath;

        if (ShouldNormalizeExportedMp4(session))
        {
            await PublishExportProgressAsync(
                jobId,
                session.ExportFormat,
                97,
                "normalize",
                "Normalizando MP4 para compatibilidad...",
                correlationId);

            finalOutputPath = await NormalizeMp4ForCompatibilityAsync(session.OutputPath, session.FinalOutputPath);
        }
        else
        {
            // When the two paths match ignoring case, the file is already in place and nothing is
            // moved.
            if (!string.Equals(session.OutputPath, session.FinalOutputPath, StringComparison.OrdinalIgnoreCase))
            {
                // Any existing file at the target is removed before the move, which also
                // overwrites.
                TryDeleteFile(session.FinalOutputPath);
                File.Move(session.OutputPath, session.FinalOutputPath, overwrite: true);
                finalOutputPath = session.FinalOutputPath;
            }
        }

        await PublishExportProgressAsync(
            jobId,
            session.ExportFormat,
            100,
            "completed",
            $"Exportacion completada: {Path.GetFileName(finalOutputPath)}",
            correlationId);
        await PublishExportCompletedAsync(
            jobId,
            session.ExportFormat,
            $"Archivo guardado en {finalOutputPath}.",
            [finalOutputPath],
            correlationId);
        TryRevealInExplorer(finalOutputPath);
    }

    /// <summary>
    /// Sends the same two closing events for exports that wrote straight to outputPath, with no
    /// move, normalization or reveal.
    /// </summary>
    private async Task FinalizeCompletedExportAsync(Guid jobId, string exportFormat, string outputPath, string? correlationId = null)
    {
        await PublishExportProgressAsync(
            jobId,
            exportFormat,
            100,
            "completed",
            $"Exportacion completada: {Path.GetFileName(outputPath)}",
            correlationId);
        await PublishExportCompletedAsync(
            jobId,
            exportFormat,
            $"Archivo guardado en {outputPath}.",
            [outputPath],
            correlationId);
    }

    private static string GetSceneComicDraftFilePath(string projectRootDirectory) =>
        Path.Combine(projectRootDirectory, SceneComicDraftFileName);

    /// <summary>
    /// A blank root, a missing file, or unreadable or malformed JSON all yield null. A damaged
    /// sidecar is therefore treated as no draft rather than failing the project open.
    /// </summary>
    private static SceneComicDraftPersistenceDto? LoadSceneComicDraftSidecar(string? projectRootDirectory)
    {
        if (string.IsNullOrWhiteSpace(projectRootDirectory))
        {
            return null;
        }

        var draftPath = GetSceneComicDraftFilePath(projectRootDirectory);
        if (!File.Exists(draftPath))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(draftPath);
            return JsonSerializer.Deserialize<SceneComicDraftPersistenceDto>(json, PayloadJsonOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A null draft deletes any existing file, so null means "no draft" for both save and load. A
    /// blank root does nothing. Unlike loading, I/O and serialization errors here propagate to the
    /// caller.
    /// </summary>
    private static void SaveSceneComicDraftSidecar(string? projectRootDirectory, SceneComicDraftPersistenceDto? draft)
    {
        if (string.IsNullOrWhiteSpace(projectRootDirectory))
        {
            return;
        }

        var draftPath = GetSceneComicDraftFilePath(projectRootDirectory);
        if (draft is null)
        {
            if (File.Exists(draftPath))
            {
                File.Delete(draftPath);
            }

            return;
        }

        Directory.CreateDirectory(projectRootDirectory);
        var json = JsonSerializer.Serialize(draft, PayloadJsonOptions);
        File.WriteAllText(draftPath, json);
    }

    private static string GetSceneComicDraftLibraryFilePath(string projectRootDirectory) =>
        Path.Combine(projectRootDirectory, SceneComicDraftLibraryFileName);

    /// <summary>
    /// Reads the draft library list from the project root. Like the draft loader, it returns null
    /// for a blank root, a missing file or JSON that cannot be parsed.
    /// </summary>
    private static IReadOnlyList<SceneComicDraftLibraryEntryDto>? LoadSceneComicDraftLibrarySidecar(string? projectRootDirectory)
    {
        if (string.IsNullOrWhiteSpace(projectRootDirectory))
        {
            return null;
        }

        var libraryPath = GetSceneComicDraftLibraryFilePath(projectRootDirectory);
        if (!File.Exists(libraryPath))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(libraryPath);
            return JsonSerializer.Deserialize<List<SceneComicDraftLibraryEntryDto>>(json, PayloadJsonOptions);
        }
        catch
        {
            return null;
        }
    }

    private static void SaveSceneComicDraftLibrarySidecar(
        string? projectRootDirectory,
        IReadOnlyList<SceneComicDraftLibraryEntryDto>? library)
    {
        if (string.IsNullOrWhiteSpace(projectRootDirectory))
        {
            return;
        }

        var libraryPath = GetSceneComicDraftLibraryFilePath(projectRootDirectory);
        // An empty list is treated like null and removes the file. This method therefore never
        // writes an empty list, and a missing file loads back as null.
        if (library is null || library.Count == 0)
        {
            if (File.Exists(libraryPath))
            {
                File.Delete(libraryPath);
            }

            return;
        }

        Directory.CreateDirectory(projectRootDirectory);
        var json = JsonSerializer.Serialize(library, PayloadJsonOptions);
        File.WriteAllText(libraryPath, json);
    }

    /// <summary>
    /// Returns true if at least one session was removed. The keys are copied with ToList because
    /// each cancel removes an entry during the loop. The |= keeps the result true while every key
    /// is still visited.
    /// </summary>
    private bool CancelAllPendingExportSessions()
    {
        if (_pendingExportSessions.Count == 0)
        {
            return false;
        }

        var removed = false;
        foreach (var jobId in _pendingExportSessions.Keys.ToList())
        {
            removed |= CancelPendingExportSession(jobId);
        }

        return removed;
    }

    private bool CancelPendingExportSession(string jobId)
    {
        // Remove with an out parameter checks for the session and takes it in one step. An unknown
        // id, such as one already finalized or cancelled, returns false.
        if (!_pendingExportSessions.Remove(jobId, out var session))
        {
            return false;
        }

        try
        {
            // Errors from disposing the stream are ignored so the partial output file is still
            // deleted.
            session.Stream.Dispose();
        }
        catch
        {
        }

        TryDeleteFile(session.OutputPath);
        return true;
    }

    /// <summary>
    /// Deserializes the envelope payload with the shared options. A missing payload, or JSON that
    /// reads as null, throws InvalidOperationException naming the message. Malformed JSON surfaces
    /// as the serializer's own exception.
    /// </summary>
    private static TPayload GetRequiredPayload<TPayload>(BridgeMessageEnvelope envelope)
        where TPayload : class
    {
        var payloadJson = envelope.Payload ?? throw new InvalidOperationException($"Message '{envelope.Name}' does not contain a payload.");
        return JsonSerializer.Deserialize<TPayload>(payloadJson, PayloadJsonOptions)
            ?? throw new InvalidOperationException($"Message '{envelope.Name}' does not contain a valid payload.");
    }

    /// <summary>
    /// Copies the catalog item field by field. AssetId and AssetType become strings, and the sprite
    /// sheet is mapped or left null.
    /// </summary>
    private static AssetCatalogItemDto MapAssetCatalogItem(AssetCatalogItem item)
    {
        return new AssetCatalogItemDto(
            item.AssetId.ToString(),
            item.AssetType.ToString(),
            item.DisplayName,
            item.Category,
            item.Tags,
            item.ThumbnailPath,
            item.SourcePackageId,
            item.Version,
            item.Format,
            item.PrimaryFilePath,
            item.ContentUrl,
            item.OptimizedFilePath,
            item.OptimizedContentUrl,
            item.LibraryType,
            item.SourceName,
            item.IsValidated,
            MapSpriteSheetMetadata(item.SpriteSheet));
    }

    /// <summary>
    /// Copies every animation, each with its optional grid override, and maps the state machine
    /// with MapSpriteStateMachineMetadata. A null sheet gives null.
    /// </summary>
    private static SpriteSheetMetadataDto? MapSpriteSheetMetadata(SpriteSheetDocument? spriteSheet)
    {
        if (spriteSheet is null)
        {
            return null;
        }

        return new SpriteSheetMetadataDto(
            spriteSheet.CellWidth,
            spriteSheet.CellHeight,
            spriteSheet.Columns,
            spriteSheet.Rows,
            spriteSheet.MarginX,
            spriteSheet.MarginY,
            spriteSheet.PaddingX,
            spriteSheet.PaddingY,
            spriteSheet.BorderCropX,
            spriteSheet.BorderCropY,
            spriteSheet.PixelArt,
            spriteSheet.DefaultAnimation,
            spriteSheet.Animations.Select(animation => new SpriteSheetAnimationMetadataDto(
                animation.Name,
                animation.Frames,
                animation.Fps,
                animation.Loop,
                animation.ImageAssetId,
                animation.GridOverride is null
                    ? null
                    : new SpriteSheetGridOverrideMetadataDto(
                        animation.GridOverride.CellWidth,
                        animation.GridOverride.CellHeight,
                        animation.GridOverride.Columns,
                        animation.GridOverride.Rows,
                        animation.GridOverride.MarginX,
                        animation.GridOverride.MarginY,
                        animation.GridOverride.PaddingX,
                        animation.GridOverride.PaddingY,
                        animation.GridOverride.BorderCropX,
                        animation.GridOverride.BorderCropY)))
                .ToList(),
            MapSpriteStateMachineMetadata(spriteSheet.StateMachine));
    }

    /// <summary>
    /// Converts a DTO back to the domain shape, copying fields in the same order as
    /// MapSpriteSheetMetadata and using MapSpriteStateMachineDocument for the state machine. A null
    /// sheet gives null.
    /// </summary>
    private static SpriteSheetDocument? MapSpriteSheetDocument(SpriteSheetMetadataDto? spriteSheet)
    {
        if (spriteSheet is null)
        {
            return null;
        }

        return new SpriteSheetDocument(
            spriteSheet.CellWidth,
            spriteSheet.CellHeight,
            spriteSheet.Columns,
            spriteSheet.Rows,
            spriteSheet.MarginX,
            spriteSheet.MarginY,
            spriteSheet.PaddingX,
            spriteSheet.PaddingY,
            spriteSheet.BorderCropX,
            spriteSheet.BorderCropY,
            spriteSheet.PixelArt,
            spriteSheet.DefaultAnimation,
            spriteSheet.Animations.Select(animation => new SpriteSheetAnimationDocument(
                animation.Name,
                animation.Frames,
                animation.Fps,
                animation.Loop,
                animation.ImageAssetId,
                animation.GridOverride is null
                    ? null
                    : new SpriteSheetGridOverrideDocument(
                        animation.GridOverride.CellWidth,
                        animation.GridOverride.CellHeight,
                        animation.GridOverride.Columns,
                        animation.GridOverride.Rows,
                        animation.GridOverride.MarginX,
                        animation.GridOverride.MarginY,
                        animation.GridOverride.PaddingX,
                        animation.GridOverride.PaddingY,
                        animation.GridOverride.BorderCropX,
                        animation.GridOverride.BorderCropY)))
                .ToList(),
            MapSpriteStateMachineDocument(spriteSheet.StateMachine));
    }
}
