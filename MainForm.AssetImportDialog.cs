/*
 * Lets the user pick asset files in a dialog, imports them into the active project under the
 * requested category, and replies over the bridge with the last imported asset's details and the
 * import count, reusing the request's message id so the caller can match the reply.
 */
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using MeldeTro.Shared.Messages;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Web.WebView2.Core;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;

#pragma warning disable CA1416

namespace MeldeTro;

public partial class MainForm : Form
{
    private async Task HandleAssetImportDialogAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<AssetImportDialogCommandDto>(envelope);
        var projectId = ParseProjectId(command.ProjectId);
        // This check runs before the dialog opens, so the project is checked before any user
        // interaction.
        EnsureActiveProject(projectId);
        var filePaths = ShowAssetImportDialog(command.ImportCategory);
        // An empty selection counts as cancellation: the reply carries a false flag, null asset
        // fields and a count of zero.
        if (filePaths.Count == 0)
        {
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "asset.import.dialog.response",
                new AssetImportDialogResponseDto(false, null, null, null, null, "Operacion cancelada.", 0),
                envelope.MessageId);
            return;
        }

        var importedAssets = await ImportProjectAssetsAsync(projectId, filePaths, command.ImportCategory);
        // Only the last imported asset is reported. If the import returns nothing, this is null
        // and the reply reports failure even though files were chosen.
        var lastImported = importedAssets.Count > 0 ? importedAssets[importedAssets.Count - 1] : null;
        // A batch message is built only for more than one asset. For example, three imports build
        // it with count 3, while a single import sends null.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "asset.import.dialog.response",
            new AssetImportDialogResponseDto(
                lastImported is not null,
                lastImported?.AssetId.ToString(),
                lastImported?.DisplayName,
                lastImported?.Category,
                lastImported?.RelativePath,
                importedAssets.Count > 1 ? BuildBatchImportMessage(importedAssets.Count, command.ImportCategory, false) : null,
                importedAssets.Count),
            envelope.MessageId);
    }
}
