/*
 * Save request that names the project, page and panel; the thumbnail, given as Base64 PNG text, is
 * optional.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateSaveCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string TemplateName,
    string? ThumbnailBase64Png = null);
