/*
 * Carries only the asset id of the scene template to export as a zip.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateExportZipCommandDto(string AssetId);
