/*
 * Handles the web bridge's asset, optimization, sub-scene and generated-image commands, and builds
 * procedural scene content and the list of installed text-to-speech voices. Most handlers follow
 * one path: GetRequiredPayload reads a typed command from the envelope, the string ids are parsed,
 * EnsureActiveProject guards project-scoped work, and the editor session facade or the global
 * model library does the work. A Response carrying the envelope's MessageId then goes back over
 * _bridge. The procedural helpers turn template output into ProceduralNode lists and then into
 * TransformSnapshot values. Generated images pass through a temporary file that is removed
 * afterwards, and voices come from a PowerShell script whose JSON output is parsed here.
 */
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using MeldeTro;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using WinFormsApp = System.Windows.Forms.Application;
using WinFormsClipboard = System.Windows.Forms.Clipboard;
using WinFormsOpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace MeldeTro;

public partial class MainForm
{
    /// <summary>
    /// Expands a template into the procedural node list. The "terreno" template
    /// lays a grass ground and scatters trees, rocks and bushes over it while
    /// keeping a circular zone at the center clear.
    /// </summary>
    private static List<McpSceneArchitect.Procedural.ProceduralNode> ExpandProceduralTemplate(
        McpSceneArchitect.Procedural.ProceduralEngine engine,
        string templateId,
        string style,
        double scale)
    {
        // The "terreno" id is matched case-insensitively and returns before the template engine is
        // reached, so style and scale have no effect on it. The ground node is placed first in the
        // list, ahead of the scattered items.
        if (string.Equals(templateId, "terreno", StringComparison.OrdinalIgnoreCase))
        {
            // The whole map is one scatter area with no walls; its center is excluded.
            var nodes = new List<McpSceneArchitect.Procedural.ProceduralNode>
            {
                new("Ground", "BuilderFloorGrass", 0, -0.1, 0, 0, 40, 0.2, 40)
            };

            // The constructor arguments are positional. The -18..18 pair bounds the scatter square
            // on X and Z, the string list is the pool of asset names to scatter, and the single
            // exclusion zone at (0, 0) with 4.5 is the cleared circle. Changing the argument order
            // changes what each number means.
            var forestArea = new McpSceneArchitect.Procedural.StructureDefinition(
                "scatter",
                "TerrenoNature",
                -18, -18, 18, 18,
                1,
                null,
                null,
                null,
                true,
                null,
                14,
                3,
                new List<string>
                {
                    "Nature Common Tree 1",
                    "Nature Common Tree 2",
                    "Nature Common Tree 3",
                    "Nature Pine 1",
                    "Nature Pine 2",
                    "Nature Rock Medium 1",
                    "Nature Rock Medium 2",
                    "Nature Bush Common"
                },
                0.8,
                1.2,
                new List<McpSceneArchitect.Procedural.ExclusionZone>
                {
                    new(0, 0, 4.5)
                });

            // The collection expression wraps the single definition for ExpandStructures, and its
            // nodes are appended after the ground node.
            nodes.AddRange(engine.ExpandStructures([forestArea]));
            return nodes;
        }

        // Every other template id goes to SceneTemplateEngine, which is the only path that uses
        // style and scale.
        var structures = MeldeTro.McpSceneArchitect.Templates.SceneTemplateEngine.Generate(templateId, style, scale);
        var expanded = engine.ExpandStructures(structures);
        // The brick ground is inserted at index 0 so it precedes the generated structures,
        // matching the terreno case where the ground is also the first node.
        expanded.Insert(0, new McpSceneArchitect.Procedural.ProceduralNode("Ground", "Medieval Floor Brick", 0, -0.5, 0, 0, 30, 1, 30));
        return expanded;
    }

    /// <summary>
    /// Only yaw is carried over. The rotation is built as a quaternion about the Y axis, and
    /// position and scale are narrowed from double to float.
    /// </summary>
    private static TransformSnapshot BuildProceduralTransform(McpSceneArchitect.Procedural.ProceduralNode node)
    {
        // RotY is in degrees. A Y-axis rotation by θ is (0, sin θ/2, 0, cos θ/2), with w last as
        // in the identity (0, 0, 0, 1) used below. For example, RotY 90 gives radians π/2, which
        // yields (0, 0.7071, 0, 0.7071).
        var radians = node.RotY * Math.PI / 180d;
        return new TransformSnapshot(
            new Vector3Value((float)node.PosX, (float)node.PosY, (float)node.PosZ),
            new QuaternionValue(0f, (float)Math.Sin(radians / 2d), 0f, (float)Math.Cos(radians / 2d)),
            new Vector3Value((float)node.ScaleX, (float)node.ScaleY, (float)node.ScaleZ));
    }

    /// <summary>
    /// Creates a light in two facade calls. The node is first inserted with identity rotation and
    /// unit scale, then its light settings are applied to the id that insert returned, so the order
    /// cannot be swapped.
    /// </summary>
    private async Task<SceneNodeId> InsertProceduralLightAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string name,
        float posX,
        float posY,
        float posZ,
        string colorHex,
        float intensity,
        float range,
        bool castShadows)
    {
        var transform = new TransformSnapshot(
            new Vector3Value(posX, posY, posZ),
            new QuaternionValue(0f, 0f, 0f, 1f),
            new Vector3Value(1f, 1f, 1f));
        var nodeId = await _editorSessionFacade.InsertNodeAsync(
            projectId,
            pageId,
            panelId,
            new SceneNodeInsertDocument("Light", name, transform));
        // The remaining settings are fixed: effect preset None and the positional null, 1f, false
        // and 0.25f values. Only color, intensity, range and shadows come from the caller.
        await _editorSessionFacade.UpdateLightSettingsAsync(
            projectId,
            pageId,
            panelId,
            nodeId,
            new SceneLightSettingsDocument(colorHex, intensity, range, castShadows, SceneLightEffectPreset.None, null, 1f, false, 0.25f));
        return nodeId;
    }

    /// <summary>
    /// Inserts an instance of another scene's panel. It then sends three messages in order, all
    /// tagged with the incoming MessageId: the success response, a selection change naming only the
    /// new node, and a scene-changed notice with reason "subscene-inserted".
    /// </summary>
    private async Task HandleSceneSubSceneInsertAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneSubSceneInsertCommandDto>(envelope);
        var insertedNodeId = await _editorSessionFacade.InsertSubSceneInstanceAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            new SubSceneInsertDocument(command.SourceSceneId, command.SourcePanelId, command.SourceName, MapTransform(command.Transform)));
        await _bridge.SendAsync(BridgeMessageKind.Response, "scene.subscene.insert", new OperationResponseDto(true, null), envelope.MessageId);
        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(command.ProjectId, command.PageId, command.PanelId, [insertedNodeId.ToString()]),
            envelope.MessageId);
        // Sent last so the scene refresh follows the selection update for the new node.
        await PublishSceneChangedAsync(command.ProjectId, command.PageId, command.PanelId, "subscene-inserted", envelope.MessageId);
    }

    /// <summary>
    /// After deleting, the project structure is reloaded into _activeProject, so the cached
    /// structure no longer lists the removed asset. The response is sent only after that refresh.
    /// </summary>
    private async Task HandleAssetDeleteAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetDeleteCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);
        await _editorSessionFacade.DeleteAssetAsync(projectId, ParseAssetId(command.AssetId));
        _activeProject = await _editorSessionFacade.GetProjectStructureAsync(projectId);
        await _bridge.SendAsync(BridgeMessageKind.Response, "asset.delete.response", new OperationResponseDto(true, null), envelope.MessageId);
    }

    private async Task HandleAssetMetadataUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetMetadataUpdateCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);
        // Unlike delete, this update leaves _activeProject as it is.
        await _editorSessionFacade.UpdateAssetMetadataAsync(
            projectId,
            ParseAssetId(command.AssetId),
            new AssetMetadataUpdateDocument(command.DisplayName, command.LibraryType, command.SourceName, command.IsValidated, MapSpriteSheetDocument(command.SpriteSheet)));
        await _bridge.SendAsync(BridgeMessageKind.Response, "asset.metadata.update.response", new OperationResponseDto(true, null), envelope.MessageId);
    }

    private async Task HandleAssetThumbnailGenerateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetThumbnailGenerateCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);
        // A blank snapshot is answered with a failure response (no path, 0 by 0) and the method
        // returns, instead of throwing.
        if (string.IsNullOrWhiteSpace(command.SnapshotBase64Png))
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "asset.thumbnail.generate.response",
                new AssetThumbnailGenerateResponseDto(false, null, 0, 0, "La miniatura no contiene una imagen PNG."),
                envelope.MessageId);
            return;
        }

        // Convert.FromBase64String throws FormatException on malformed input. That exception is
        // not caught here, so no response is sent from this method in that case.
        var pngBytes = Convert.FromBase64String(command.SnapshotBase64Png);
        var thumbnail = await _editorSessionFacade.GenerateAssetThumbnailAsync(
            projectId,
            ParseAssetId(command.AssetId),
            pngBytes,
            command.SnapshotWidth,
            command.SnapshotHeight);
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "asset.thumbnail.generate.response",
            new AssetThumbnailGenerateResponseDto(true, thumbnail.ThumbnailPath, thumbnail.Width, thumbnail.Height, null),
            envelope.MessageId);
    }

    /// <summary>
    /// Global-library handlers need no project id and skip EnsureActiveProject. The library calls
    /// here are synchronous.
    /// </summary>
    private async Task HandleGlobalAssetMetadataUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<GlobalAssetMetadataUpdateCommandDto>(envelope);
        _globalModelLibrary.UpdateMetadata(
            ParseAssetId(command.AssetId),
            new AssetMetadataUpdateDocument(command.DisplayName, command.LibraryType, command.SourceName, command.IsValidated, MapSpriteSheetDocument(command.SpriteSheet)));
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.asset.metadata.update.response", new OperationResponseDto(true, null), envelope.MessageId);
    }

    private async Task HandleGlobalAssetDeleteAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<GlobalAssetDeleteCommandDto>(envelope);
        _globalModelLibrary.DeleteAsset(ParseAssetId(command.AssetId));
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.asset.delete.response", new OperationResponseDto(true, null), envelope.MessageId);
    }

    private async Task HandleGlobalAssetOptimizeAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<GlobalAssetOptimizeCommandDto>(envelope);
        // The Success and Message of the start result are forwarded unchanged, so a refusal
        // reaches the web side as a false response.
        var result = _globalModelLibrary.StartOptimizeAsset(ParseAssetId(command.AssetId));
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.asset.optimize.response", new OperationResponseDto(result.Success, result.Message), envelope.MessageId);
    }

    private async Task HandleGlobalAssetsOptimizeAsync(BridgeMessageEnvelope envelope)
    {
        // The payload is read only for the check GetRequiredPayload performs; its value is not
        // used.
        GetRequiredPayload<GlobalAssetsOptimizeCommandDto>(envelope);
        var result = _globalModelLibrary.StartOptimizeLibraryAssets();
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.assets.optimize.response", new OperationResponseDto(result.Success, result.Message), envelope.MessageId);
    }

    private async Task HandleGlobalOptimizationStopAsync(BridgeMessageEnvelope envelope)
    {
        GetRequiredPayload<GlobalOptimizationStopCommandDto>(envelope);
        // Cancellation reports its outcome the same way as starting, through Success and Message.
        var result = _globalModelLibrary.CancelActiveOptimization();
        await _bridge.SendAsync(BridgeMessageKind.Response, "global.optimization.stop.response", new OperationResponseDto(result.Success, result.Message), envelope.MessageId);
    }

    private async Task HandleGlobalOptimizationStatusAsync(BridgeMessageEnvelope envelope)
    {
        GetRequiredPayload<GlobalOptimizationStatusQueryDto>(envelope);
        var status = _globalModelLibrary.GetOptimizationStatus();
        // The status snapshot is copied field by field into the response. The project status
        // handler below uses the same field order.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "global.optimization.status.response",
            new GlobalOptimizationStatusResponseDto(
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
                status.IsFailed),
            envelope.MessageId);
    }

    private async Task HandleAssetOptimizeAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetOptimizeCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);
        var result = _editorSessionFacade.StartOptimizeAsset(projectId, ParseAssetId(command.AssetId));
        await _bridge.SendAsync(BridgeMessageKind.Response, "asset.optimize.response", new OperationResponseDto(result.Success, result.Message), envelope.MessageId);
    }

    private async Task HandleAssetsOptimizeAsync(BridgeMessageEnvelope envelope)
    {
        // Only the project id is taken from the payload; the whole project's assets are handed to
        // the facade in one call.
        var projectId = ParseProjectId(GetRequiredPayload<AssetsOptimizeCommandDto>(envelope).ProjectId);
        EnsureActiveProject(projectId);
        var result = _editorSessionFacade.StartOptimizeProjectAssets(projectId);
        await _bridge.SendAsync(BridgeMessageKind.Response, "assets.optimize.response", new OperationResponseDto(result.Success, result.Message), envelope.MessageId);
    }

    private async Task HandleProjectOptimizationStopAsync(BridgeMessageEnvelope envelope)
    {
        GetRequiredPayload<ProjectOptimizationStopCommandDto>(envelope);
        var result = _editorSessionFacade.CancelActiveOptimization();
        await _bridge.SendAsync(BridgeMessageKind.Response, "project.optimization.stop.response", new OperationResponseDto(result.Success, result.Message), envelope.MessageId);
    }

    private async Task HandleProjectOptimizationStatusAsync(BridgeMessageEnvelope envelope)
    {
        GetRequiredPayload<ProjectOptimizationStatusQueryDto>(envelope);
        var status = _editorSessionFacade.GetOptimizationStatus();
        // Mirrors the global status response, with the status read from the editor session facade
        // instead of the global library.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.optimization.status.response",
            new ProjectOptimizationStatusResponseDto(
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
                status.IsFailed),
            envelope.MessageId);
    }

    /// <summary>
    /// Copies a global-library asset into the active project. The stored path is resolved to a file
    /// path, that file is imported under the source category, and then the source's display name,
    /// type, source name, validation flag and sprite sheet are written onto the new asset. The
    /// import call alone does not take those from the global entry.
    /// </summary>
    private async Task HandleGlobalAssetAddToProjectAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<GlobalAssetAddToProjectCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        EnsureActiveProject(projectId);
        var sourceAsset = _globalModelLibrary.GetRequiredAsset(ParseAssetId(command.AssetId));
        var sourceFilePath = _globalModelLibrary.ResolveFilePath(sourceAsset.PrimaryFilePath);
        var importedAsset = await _editorSessionFacade.ImportAssetAsync(projectId, sourceFilePath, sourceAsset.Category);
        await _editorSessionFacade.UpdateAssetMetadataAsync(
            projectId,
            importedAsset.AssetId,
            new AssetMetadataUpdateDocument(sourceAsset.DisplayName, sourceAsset.LibraryType, sourceAsset.SourceName, sourceAsset.IsValidated, sourceAsset.SpriteSheet));
        // The response's id, category and path describe the newly imported project asset, while
        // the message quotes the global asset's display name.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "global.asset.addToProject.response",
            new AssetImportDialogResponseDto(
                true,
                importedAsset.AssetId.ToString(),
                importedAsset.DisplayName,
                importedAsset.Category,
                importedAsset.RelativePath,
                "'" + sourceAsset.DisplayName + "' copiado desde la libreria global al proyecto actual.",
                0),
            envelope.MessageId);
    }

    /// <summary>
    /// Saves a base64 image sent from the web side as an asset, either in the global library or in
    /// a project. The bytes are written to a temporary file, imported from there, given metadata,
    /// and the temporary files are removed in the finally block.
    /// </summary>
    private async Task HandleGeneratedImageAssetCreateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<GeneratedImageAssetCreateCommandDto>(envelope);
        if (string.IsNullOrWhiteSpace(command.Base64Content))
        {
            throw new InvalidOperationException("No se recibio contenido de imagen para guardar.");
        }

        // A null target becomes an empty string. Only "Global" (any casing) selects the global
        // library below; anything else, including empty, goes to the project branch.
        var targetLibrary = (command.TargetLibrary ?? string.Empty).Trim();
        // Blank values fall back to defaults, and given values are trimmed. For example, a null
        // category becomes "Backgrounds", a null name becomes "Texto artistico", and " Logos "
        // becomes "Logos".
        var importCategory = string.IsNullOrWhiteSpace(command.ImportCategory) ? "Backgrounds" : command.ImportCategory.Trim();
        var displayName = string.IsNullOrWhiteSpace(command.DisplayName) ? "Texto artistico" : command.DisplayName.Trim();
        var extension = ResolveGeneratedAssetExtension(command.ContentType);
        var tempDirectory = Path.Combine(Path.GetTempPath(), "Designer3D", "generated-assets");
        Directory.CreateDirectory(tempDirectory);
        var fileName = SanitizeGeneratedAssetFileName(displayName);
        // The ":N" format adds 32 hex digits with no hyphens after the sanitized name, so repeated
        // saves under the same display name never reuse a temporary path.
        var tempFilePath = Path.Combine(tempDirectory, $"{fileName}-{Guid.NewGuid():N}{extension}");

        try
        {
            File.WriteAllBytes(tempFilePath, Convert.FromBase64String(command.Base64Content));
            AssetImportDialogResponseDto response;
            if (string.Equals(targetLibrary, "Global", StringComparison.OrdinalIgnoreCase))
            {
                var globalAsset = _globalModelLibrary.ImportAsset(tempFilePath, importCategory);
                _globalModelLibrary.UpdateMetadata(
                    globalAsset.AssetId,
                    new AssetMetadataUpdateDocument(
                        displayName,
                        NormalizeGeneratedMetadata(command.LibraryType),
                        NormalizeGeneratedMetadata(command.SourceName),
                        command.IsValidated.GetValueOrDefault(true),
                        null));
                response = new AssetImportDialogResponseDto(
                    true,
                    globalAsset.AssetId.ToString(),
                    displayName,
                    globalAsset.Category,
                    globalAsset.RelativePath,
                    "'" + displayName + "' guardado en la biblioteca global.",
                    1);
            }
            else
            {
                // The project id is checked only on this branch, so a global save needs none. The
                // exception is raised inside the try, so the finally block still removes the
                // written file.
                if (string.IsNullOrWhiteSpace(command.ProjectId))
                {
                    throw new InvalidOperationException("Falta el proyecto destino para guardar la imagen generada.");
                }

                var projectId = ParseProjectId(command.ProjectId);
                EnsureActiveProject(projectId);
                var importedAsset = await _editorSessionFacade.ImportAssetAsync(projectId, tempFilePath, importCategory);
                await _editorSessionFacade.UpdateAssetMetadataAsync(
                    projectId,
                    importedAsset.AssetId,
                    new AssetMetadataUpdateDocument(
                        displayName,
                        NormalizeGeneratedMetadata(command.LibraryType),
                        NormalizeGeneratedMetadata(command.SourceName),
                        command.IsValidated.GetValueOrDefault(true),
                        null));
                response = new AssetImportDialogResponseDto(
                    true,
                    importedAsset.AssetId.ToString(),
                    displayName,
                    importedAsset.Category,
                    importedAsset.RelativePath,
                    "'" + displayName + "' guardado en el proyecto actual.",
                    1);
            }

            await _bridge.SendAsync(BridgeMessageKind.Response, "generated.image.asset.create.response", response, envelope.MessageId);
        }
        finally
        {
            TryDeleteFile(tempFilePath);
            TryDeleteFile(tempFilePath + ".asset.json");
        }
    }

    /// <summary>
    /// The TTS preview process is stopped before the base close handling runs, so it does not
    /// outlive the form.
    /// </summary>
    protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
    {
        StopTtsPreviewProcess();
        base.OnFormClosed(e);
    }

    private async Task<IReadOnlyList<TtsVoiceOptionDto>> QueryInstalledTtsVoicesAsync()
    {
        // The script lists only enabled System.Speech voices, with camelCase keys. A voice is
        // marked Online when its name or description matches "Online", which is a case-insensitive
        // regex in PowerShell. Locales starting with "es-" sort first, then the rest by locale and
        // name. Wrapping in @() makes a single voice still serialize as a JSON array.
        const string script = """
            $ErrorActionPreference = 'Stop'
            Add-Type -AssemblyName System.Speech
            $synth = New-Object System.Speech.Synthesis.SpeechSynthesizer
            $voices = $synth.GetInstalledVoices() |
              Where-Object { $_.Enabled } |
              ForEach-Object {
                $info = $_.VoiceInfo
                [pscustomobject]@{
                  name = $info.Name
                  locale = $info.Culture.Name
                  displayName = if ([string]::IsNullOrWhiteSpace($info.Description)) { $info.Name } else { $info.Description }
                  description = $info.Description
                  gender = [string]$info.Gender
                  provider = if ($info.Name -match 'Online' -or $info.Description -match 'Online') { 'Online' } else { 'Windows' }
                  isOnline = ($info.Name -match 'Online') -or ($info.Description -match 'Online')
                }
              } |
              Sort-Object @{ Expression = { if ($_.locale -like 'es-*') { 0 } else { 1 } } }, locale, name
            ConvertTo-Json -InputObject @($voices) -Compress -Depth 4
            """;

        var startInfo = CreatePowerShellStartInfo(script, true);
        using var process = Process.Start(startInfo)
            ?? throw new InvalidOperationException("No se pudo iniciar PowerShell para consultar voces TTS.");

        // Both pipes are read before waiting for exit. Otherwise a full stdout or stderr buffer
        // could block PowerShell while this method waits for it to finish.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        var output = (await outputTask).Trim();
        var error = (await errorTask).Trim();

        // A nonzero exit code becomes an exception carrying the trimmed stderr text, or a fixed
        // message when stderr is empty.
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(error)
                ? "PowerShell devolvio un error al consultar las voces TTS."
                : error);
        }

        // No output means no voices. An empty array is returned without calling the JSON parser.
        if (string.IsNullOrWhiteSpace(output))
        {
            return Array.Empty<TtsVoiceOptionDto>();
        }

        // Duplicates with the same Name and Locale are collapsed to their first entry. GroupBy
        // keeps first-occurrence order, so the script's Spanish-first sort survives, and a null
        // deserialization result becomes an empty list.
        var voices = JsonSerializer.Deserialize<List<TtsVoiceOptionDto>>(output, PayloadJsonOptions);
        return voices?
            .GroupBy(voice => voice.Name + "|" + voice.Locale)
            .Select(group => group.First())
            .ToList()
            ?? new List<TtsVoiceOptionDto>();
    }
}
