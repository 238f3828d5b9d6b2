/*
 * Result of a load; PanelId, SceneId and Message are null unless the sender supplies them.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateLoadResponseDto(
    bool Success,
    string? PanelId = null,
    string? SceneId = null,
    string? Message = null);
