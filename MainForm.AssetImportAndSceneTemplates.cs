/*
 * Hosts the asset-import plumbing and the scene-template bridge handlers of the main form, plus
 * its dark menu styling. File pickers run on a dedicated STA thread, and chosen files are imported
 * one by one into either the active project or the global model library. Each scene-template
 * handler reads a typed payload, does its work and always replies with a single response whose
 * message id matches the request, so the web side can pair them up. Exceptions inside the handlers
 * become failure responses. Saving and importing templates both go through
 * SaveGlobalSceneTemplateAsset, so catalog metadata and thumbnails are handled the same way on
 * both paths.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Poses;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Shared.Messages;
using MeldeTro.Application.Scenes;
using MeldeTro.WebView;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MeldeTro;

public partial class MainForm : Form
{
    private static readonly JsonSerializerOptions PayloadJsonOptions = CreatePayloadJsonOptions();
    /// <summary>
    /// Dark chrome palette shared by DarkToolStripColorTable and ApplyMenuColors, so menus,
    /// drop-downs and separators use the same few colors.
    /// </summary>
    private static readonly Color ChromeBackColor = Color.FromArgb(18, 24, 31);
    private static readonly Color ChromeSurfaceColor = Color.FromArgb(24, 31, 41);
    private static readonly Color ChromeBorderColor = Color.FromArgb(49, 63, 79);
    private static readonly Color ChromeTextColor = Color.FromArgb(222, 232, 242);
    /// <summary>
    /// Static, so a single lock object is shared by every MainForm instance rather than one per
    /// form.
    /// </summary>
    private static readonly object _catalogLock = new();
    /// <summary>
    /// The comparer ignores case, so ".PNG" and ".png" are treated the same.
    /// </summary>
    private static readonly HashSet<string> EditorResourceImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".webp", ".gif", ".svg", ".bmp"
    };

    /// <summary>
    /// State for one export job. Every member except BytesWritten is init-only, so the job id,
    /// format, paths and open FileStream stay fixed for the whole session.
    /// </summary>
    private sealed class PendingExportSession
    {
        public required string JobId { get; init; }
        public required string ExportFormat { get; init; }
        public required string OutputPath { get; init; }
        public required string FinalOutputPath { get; init; }
        public string? InputContentType { get; init; }
        public required System.IO.FileStream Stream { get; init; }
        public long BytesWritten { get; set; }
    }

    /// <summary>
    /// Built by CreatePendingAssetImportSession. PreviewContentUrl only resolves while the virtual
    /// host mapped for that session points at the source folder.
    /// </summary>
    private sealed record PendingAssetImportSession(
        string PendingImportId,
        string ImportCategory,
        string SourceFilePath,
        string FileName,
        string DisplayName,
        string Format,
        string PreviewContentUrl);

    /// <summary>
    /// Shows OpenFileDialog on a proper STA thread. Required because .NET's Thread.Start()
    /// defaults to MTA in .NET 5+, and Windows Forms ShowDialog() requires STA.
    /// </summary>
    private static IReadOnlyList<string> ShowOpenFileDialogOnStaThread(string title, string filter)
    {
        // Written inside the thread lambda and read after Join. Stays empty when the dialog is
        // cancelled, so callers get an empty list instead of null.
        string[] selectedFilePaths = Array.Empty<string>();
        Exception? capturedException = null;

        var staThread = new Thread(() =>
        {
            try
            {
                using var dialog = new OpenFileDialog
                {
                    Title = title,
                    Filter = filter,
                    Multiselect = true,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    RestoreDirectory = true,
                    AutoUpgradeEnabled = true
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Blank entries are dropped and duplicates are removed without regard to case,
                    // so "A.png" and "a.PNG" count as a single file.
                    selectedFilePaths = dialog.FileNames
                        .Where(path => !string.IsNullOrWhiteSpace(path))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToArray();
                }
            }
            catch (Exception ex)
            {
                // An unhandled exception on this worker thread would not reach the caller, so it
                // is stored here and rethrown after Join.
                capturedException = ex;
            }
        });
        staThread.SetApartmentState(ApartmentState.STA);
        staThread.Start();
        // Blocks the calling thread until the dialog closes. The method is therefore synchronous
        // from the caller's point of view.
        staThread.Join();

        if (capturedException is not null)
        {
            throw new InvalidOperationException("No se pudo abrir el selector de archivos para importar assets.", capturedException);
        }

        return selectedFilePaths;
    }

    /// <summary>
    /// Imports one file at a time, awaiting each import before starting the next. If any import
    /// throws, the exception propagates and the list of documents already built is not returned.
    /// Result order matches the order of sourceFilePaths.
    /// </summary>
    private async Task<IReadOnlyList<ImportedAssetDocument>> ImportProjectAssetsAsync(
        ProjectId projectId,
        IReadOnlyList<string> sourceFilePaths,
        string importCategory)
    {
        var importedAssets = new List<ImportedAssetDocument>(sourceFilePaths.Count);

        foreach (var sourceFilePath in sourceFilePaths)
        {
            importedAssets.Add(await _editorSessionFacade.ImportAssetAsync(projectId, sourceFilePath, importCategory));
        }

        return importedAssets;
    }

    /// <summary>
    /// Synchronous counterpart of ImportProjectAssetsAsync that targets the global library. It
    /// keeps the same input order, and any exception stops the remaining imports.
    /// </summary>
    private IReadOnlyList<ImportedAssetDocument> ImportGlobalAssets(
        IReadOnlyList<string> sourceFilePaths,
        string importCategory)
    {
        var importedAssets = new List<ImportedAssetDocument>(sourceFilePaths.Count);

        foreach (var sourceFilePath in sourceFilePaths)
        {
            importedAssets.Add(_globalModelLibrary.ImportAsset(sourceFilePath, importCategory));
        }

        return importedAssets;
    }

    private static string BuildBatchImportMessage(int importedCount, string importCategory, bool isGlobalLibrary)
    {
        // The category is trimmed and lowercased before matching, so " Characters " becomes
        // "personajes". Any unlisted category falls back to "assets".
        var categoryLabel = importCategory.Trim().ToLowerInvariant() switch
        {
            "characters" => "personajes",
            "props" => "props",
            "backgrounds" => "backgrounds",
            "poses" => "poses",
            "animations" => "animaciones",
            "audio" => "audios",
            _ => "assets"
        };

        return isGlobalLibrary
            ? $"Se agregaron {importedCount} {categoryLabel} a la libreria global."
            : $"Se importaron {importedCount} {categoryLabel} al proyecto.";
    }

    /// <summary>
    /// Gives each selected file its own virtual host so the web view can preview the file before it
    /// is imported.
    /// </summary>
    private PendingAssetImportSession CreatePendingAssetImportSession(string importCategory, string sourceFilePath)
    {
        // GetDirectoryName returns null for a root path such as "C:\", and that case is turned
        // into an error here.
        var sourceDirectoryPath = Path.GetDirectoryName(sourceFilePath)
            ?? throw new InvalidOperationException("No se pudo resolver la carpeta del asset seleccionado.");
        var fileName = Path.GetFileName(sourceFilePath);
        // The "N" format gives 32 hex digits without hyphens, which keeps the generated host name
        // free of extra separators and unique to each session.
        var pendingImportId = Guid.NewGuid().ToString("N");
        var hostName = $"asset-preview-{pendingImportId}.meldetro.local";

        // The whole source directory is mapped, not just the file. That lets the preview URL built
        // below resolve against this host.
        _bridge.MapLocalFolder(hostName, sourceDirectoryPath);

        return new PendingAssetImportSession(
            pendingImportId,
            importCategory,
            sourceFilePath,
            fileName,
            Path.GetFileNameWithoutExtension(sourceFilePath),
            GetAssetFormatLabel(sourceFilePath),
            BuildMappedPreviewContentUrl(hostName, fileName));
    }

    private static string BuildMappedPreviewContentUrl(string hostName, string fileName)
    {
        // The file name is percent-encoded, so "my model.glb" becomes "my%20model.glb" in the URL.
        return $"https://{hostName}/{Uri.EscapeDataString(fileName)}";
    }

    private static bool IsPreviewableModelFile(string filePath)
    {
        // Lowercasing first makes the extension check case-insensitive, so "Hero.VRM" counts as
        // previewable.
        var extension = Path.GetExtension(filePath).ToLowerInvariant();
        return extension is ".glb" or ".gltf" or ".vrm" or ".fbx" or ".dae";
    }

    private static string GetAssetFormatLabel(string filePath)
    {
        // Examples: "photo.jpg" gives "JPEG", "model.glb" gives "GLB", and a file without an
        // extension such as "README" gives "FILE".
        var extension = Path.GetExtension(filePath).TrimStart('.').ToUpperInvariant();
        return extension switch
        {
            "JPG" => "JPEG",
            _ when !string.IsNullOrWhiteSpace(extension) => extension,
            _ => "FILE"
        };
    }

    /// <summary>
    /// Exports the panel as a scene package, imports that package into the global library as a
    /// template, then deletes the exported package file.
    /// </summary>
    private async Task HandleSceneTemplateSaveAsync(BridgeMessageEnvelope envelope)
    {
        // Parsed before the try block, so a bad payload throws to the caller instead of producing
        // a failure response.
        var command = GetRequiredPayload<SceneTemplateSaveCommandDto>(envelope);
        try
        {
            if (string.IsNullOrWhiteSpace(command.TemplateName))
            {
                throw new InvalidOperationException("El template necesita un nombre.");
            }

            // 1. Export panel scene as a scene package.
            byte[]? thumbnail = string.IsNullOrWhiteSpace(command.ThumbnailBase64Png)
                ? null
                : Convert.FromBase64String(command.ThumbnailBase64Png);
            // Base64 that cannot be decoded throws a FormatException above, before any export
            // happens, and the outer catch reports it.
            var packagePath = await _editorSessionFacade.ExportPanelScenePackageAsync(
                ParseProjectId(command.ProjectId),
                ParsePageId(command.PageId),
                ParsePanelId(command.PanelId),
                command.TemplateName,
                thumbnail,
                _globalModelLibrary.RootDirectory);

            // 2. Import the package into the global model library as a template asset.
            try
            {
                // The ThumbnailBase64Png value from the request is passed along. When it is empty,
                // the thumbnail stored inside the package is used instead.
                var (importedAsset, thumbnailPath) = SaveGlobalSceneTemplateAsset(
                    command.TemplateName,
                    packagePath,
                    command.ThumbnailBase64Png);

                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "scene.template.save.response",
                    new SceneTemplateSaveResponseDto(
                        true,
                        importedAsset.AssetId.ToString(),
                        thumbnailPath),
                    envelope.MessageId);
            }
            finally
            {
                // Runs even if the import or the response send fails, so the exported package
                // never stays on disk. The imported copy lives in the global library.
                if (File.Exists(packagePath))
                {
                    File.Delete(packagePath);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a missing name or a failed export, is reported back as
            // success=false with the exception message in place of the thumbnail field.
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.save.response",
                new SceneTemplateSaveResponseDto(false, null, ex.Message),
                envelope.MessageId);
        }
    }

    /// <summary>
    /// Imports a scene-template package into the global model library under the
    /// <c>Scenes</c> category, marks it as a template, stores the preview thumbnail
    /// and returns the import plus the result of writing the thumbnail.
    /// </summary>
    private (ImportedAssetDocument ImportedAsset, string? ThumbnailPath) SaveGlobalSceneTemplateAsset(
        string templateName,
        string packageFilePath,
        string? thumbnailBase64Png)
    {
        var importedAsset = _globalModelLibrary.ImportAsset(packageFilePath, "Scenes");
        // The display name is the trimmed template name, and the fourth argument is the template
        // flag. The null arguments correspond to the fields this update does not set.
        _globalModelLibrary.UpdateMetadata(
            importedAsset.AssetId,
            new AssetMetadataUpdateDocument(
                templateName.Trim(),
                null,
                null,
                true,
                null));

        string? thumbnailPath = null;
        var thumbnailBase64 = thumbnailBase64Png;
        if (string.IsNullOrWhiteSpace(thumbnailBase64))
        {
            // Fallback for templates imported from a .zip with no thumbnail in the request: the
            // thumbnail is taken from inside the package, and a missing or empty result means no
            // thumbnail is written.
            var bytes = SceneTemplatePackageService.TryReadThumbnail(packageFilePath);
            thumbnailBase64 = bytes is { Length: > 0 } ? Convert.ToBase64String(bytes) : null;
        }

        if (!string.IsNullOrWhiteSpace(thumbnailBase64))
        {
            // The second tuple value returned to callers is whatever this call returns, and it
            // stays null when no thumbnail data was found.
            thumbnailPath = TryWriteGlobalAssetThumbnail(importedAsset.RelativePath, thumbnailBase64);
        }

        // Return an import document that carries any thumbnail generated in this save.
        var catalogItem = _globalModelLibrary.GetRequiredAsset(importedAsset.AssetId);
        // The format and primary file path fall back to the values from the import when the
        // catalog item leaves them null.
        var result = new ImportedAssetDocument(
            catalogItem.AssetId,
            catalogItem.DisplayName,
            catalogItem.Category,
            catalogItem.Format ?? importedAsset.Format,
            catalogItem.PrimaryFilePath ?? importedAsset.RelativePath,
            catalogItem.ThumbnailPath);

        return (result, thumbnailPath);
    }

    /// <summary>
    /// Adds a new panel built from a global template to a page of the active project. It replies
    /// with the new panel id and any warnings.
    /// </summary>
    private async Task HandleSceneTemplateLoadAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneTemplateLoadCommandDto>(envelope);
        try
        {
            if (_activeProject is null)
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "scene.template.load.response",
                    new SceneTemplateLoadResponseDto(false, null, null, "No hay un proyecto activo."),
                    envelope.MessageId);
                return;
            }

            // A malformed id makes Guid.Parse throw a FormatException, which the catch block
            // reports as a failed load.
            var assetId = new AssetId(Guid.Parse(command.AssetId));
            var asset = _globalModelLibrary.GetRequiredAsset(assetId);
            var templateFilePath = _globalModelLibrary.ResolveFilePath(asset.PrimaryFilePath!);
            if (!File.Exists(templateFilePath))
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "scene.template.load.response",
                    new SceneTemplateLoadResponseDto(false, null, null, "No se encontro el archivo del template."),
                    envelope.MessageId);
                return;
            }

            string? warningMessage = null;
            PanelId panelId;
            // The file extension chooses the loader: ".zip" files go through the package importer,
            // and anything else is read as scene JSON text.
            if (string.Equals(Path.GetExtension(templateFilePath), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Template packages.
                var importResult = await _editorSessionFacade.AddPanelFromScenePackageAsync(
                    _activeProject.ProjectId,
                    ParsePageId(command.TargetPageId),
                    templateFilePath,
                    asset.DisplayName,
                    _globalModelLibrary.RootDirectory);
                panelId = importResult.PanelId;
                if (importResult.Warnings.Count > 0)
                {
                    // Package warnings are joined with single spaces into one message and returned
                    // even on success.
                    warningMessage = string.Join(" ", importResult.Warnings);
                }
            }
            else
            {
                // Legacy standalone scene JSON (backwards compatibility with older templates).
                var templateJson = await File.ReadAllTextAsync(templateFilePath);
                panelId = await _editorSessionFacade.AddPanelFromSceneJsonAsync(
                    _activeProject.ProjectId,
                    ParsePageId(command.TargetPageId),
                    templateJson,
                    asset.DisplayName);
            }

            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.load.response",
                new SceneTemplateLoadResponseDto(true, panelId.ToString(), null, warningMessage),
                envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.load.response",
                new SceneTemplateLoadResponseDto(false, null, null, ex.Message),
                envelope.MessageId);
        }
    }

    /// <summary>
    /// Copies a global template to a user-chosen .zip file, wrapping JSON-only templates into a
    /// package first.
    /// </summary>
    private async Task HandleSceneTemplateExportZipAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneTemplateExportZipCommandDto>(envelope);
        try
        {
            var assetId = new AssetId(Guid.Parse(command.AssetId));
            var asset = _globalModelLibrary.GetRequiredAsset(assetId);
            var templateFilePath = _globalModelLibrary.ResolveFilePath(asset.PrimaryFilePath!);
            if (!File.Exists(templateFilePath))
            {
                throw new InvalidOperationException("No se encontro el archivo del template.");
            }

            // Invalid file-name characters are removed by splitting and rejoining with
            // underscores, so "Scene: A" becomes "Scene_ A".
            var suggestedFileName = string.Join("_", asset.DisplayName.Trim().Split(Path.GetInvalidFileNameChars()));
            var destinationPath = ShowSaveFileDialogOnStaThread(
                "Exportar template de escena",
                "Paquete de escena (*.zip)|*.zip",
                suggestedFileName + ".zip");
            // A cancelled save dialog is reported as a failed operation with a cancel message
            // instead of throwing.
            if (string.IsNullOrWhiteSpace(destinationPath))
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "scene.template.export.zip.response",
                    new SceneTemplateExportZipResponseDto(false, null, "Operacion cancelada."),
                    envelope.MessageId);
                return;
            }

            // overwrite: true replaces an existing file at the destination, which the save dialog
            // lets the user pick.
            if (string.Equals(Path.GetExtension(templateFilePath), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Already a package; just copy it to the chosen destination.
                File.Copy(templateFilePath, destinationPath, overwrite: true);
            }
            else
            {
                // Legacy standalone scene JSON; wrap it in a package without models.
                var sceneJson = await File.ReadAllTextAsync(templateFilePath);
                // Empty catalogs and the global root passed for both roots mean the package holds
                // only the scene JSON and its name, with no model files and no thumbnail.
                SceneTemplatePackageService.BuildPackage(
                    sceneJson,
                    asset.DisplayName,
                    thumbnailPng: null,
                    globalLibraryRootDirectory: _globalModelLibrary.RootDirectory,
                    globalCatalog: Array.Empty<AssetCatalogItem>(),
                    projectRootDirectory: _globalModelLibrary.RootDirectory,
                    projectCatalog: Array.Empty<AssetCatalogItem>(),
                    outputZipPath: destinationPath);
            }

            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.export.zip.response",
                new SceneTemplateExportZipResponseDto(true, destinationPath, "Template exportado."),
                envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.export.zip.response",
                new SceneTemplateExportZipResponseDto(false, null, ex.Message),
                envelope.MessageId);
        }
    }

    /// <summary>
    /// Lets the user pick a scene package and adds it to the global library as a template.
    /// </summary>
    private async Task HandleSceneTemplateImportZipAsync(BridgeMessageEnvelope envelope)
    {
        try
        {
            // The picker allows multiple selection, but only the first chosen file is imported.
            var filePaths = ShowOpenFileDialogOnStaThread(
                "Importar template de escena",
                "Paquete de escena (*.zip)|*.zip");
            var filePath = filePaths.FirstOrDefault();

            if (string.IsNullOrWhiteSpace(filePath))
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "scene.template.import.zip.response",
                    new SceneTemplateImportZipResponseDto(false, null, null, "Operacion cancelada."),
                    envelope.MessageId);
                return;
            }

            // Invalid archives are rejected before anything is copied into the global library.
            if (!SceneTemplatePackageService.IsScenePackage(filePath))
            {
                throw new InvalidOperationException("El .zip seleccionado no es un paquete de escena valido (debe contener scene.json y manifest.json).");
            }

            // The template name comes from the package when it can be read. Otherwise the file
            // name without extension is used, so "castle.zip" gives "castle".
            var templateName = SceneTemplatePackageService.TryReadTemplateName(filePath) ?? Path.GetFileNameWithoutExtension(filePath);
            var (importedAsset, thumbnailPath) = SaveGlobalSceneTemplateAsset(templateName, filePath, null);

            // When SaveGlobalSceneTemplateAsset returns a thumbnail value, that text is appended
            // to the success message.
            var message = thumbnailPath is null
                ? $"Template '{importedAsset.DisplayName}' importado a la biblioteca global."
                : $"Template '{importedAsset.DisplayName}' importado. {thumbnailPath}";

            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.import.zip.response",
                new SceneTemplateImportZipResponseDto(
                    true,
                    importedAsset.AssetId.ToString(),
                    importedAsset.DisplayName,
                    message),
                envelope.MessageId);
        }
        catch (Exception ex)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "scene.template.import.zip.response",
                new SceneTemplateImportZipResponseDto(false, null, null, ex.Message),
                envelope.MessageId);
        }
    }

    /// <summary>
    /// Overrides the ProfessionalColorTable colors used by the menu renderer: hover and pressed
    /// gradients use darker shades of the chrome palette, and drop-down backgrounds and image
    /// margins use the surface color.
    /// </summary>
    private sealed class DarkToolStripColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected => Color.FromArgb(42, 55, 70);
        public override Color MenuItemBorder => ChromeBorderColor;
        public override Color MenuBorder => ChromeBorderColor;
        public override Color MenuItemSelectedGradientBegin => Color.FromArgb(42, 55, 70);
        public override Color MenuItemSelectedGradientEnd => Color.FromArgb(34, 46, 60);
        public override Color MenuItemPressedGradientBegin => Color.FromArgb(32, 43, 55);
        public override Color MenuItemPressedGradientMiddle => Color.FromArgb(28, 38, 49);
        public override Color MenuItemPressedGradientEnd => Color.FromArgb(24, 33, 43);
        public override Color ToolStripDropDownBackground => ChromeSurfaceColor;
        public override Color ImageMarginGradientBegin => ChromeSurfaceColor;
        public override Color ImageMarginGradientMiddle => ChromeSurfaceColor;
        public override Color ImageMarginGradientEnd => ChromeSurfaceColor;
        public override Color SeparatorDark => ChromeBorderColor;
        public override Color SeparatorLight => ChromeBackColor;
    }

    /// <summary>
    /// Walks the items recursively, so nested submenus at any depth get the same background and
    /// text colors as the top-level menu.
    /// </summary>
    private static void ApplyMenuColors(ToolStripItemCollection items)
    {
        foreach (ToolStripItem item in items)
        {
            item.BackColor = ChromeSurfaceColor;
            item.ForeColor = ChromeTextColor;
            if (item is ToolStripDropDownItem dd)
            {
                dd.DropDown.BackColor = ChromeSurfaceColor;
                dd.DropDown.ForeColor = ChromeTextColor;
                ApplyMenuColors(dd.DropDownItems);
            }
        }
    }

    /// <summary>
    /// Disposes the designer components container only when called from Dispose() and only if it
    /// was created, then lets the base form release its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) { components.Dispose(); }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Sets the 1600x900 client size and 1280x720 minimum, centers the window on screen and starts
    /// it maximized.
    /// </summary>
    private void InitializeComponent()
    {
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1600, 900);
        MinimumSize = new Size(1280, 720);
        Name = "MainForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Designer 3D";
        WindowState = FormWindowState.Maximized;
    }
}
