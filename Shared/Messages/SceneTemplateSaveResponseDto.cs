/*
 * Result of a save; AssetId and Message are both null by default.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateSaveResponseDto(
    bool Success,
    string? AssetId = null,
    string? Message = null);
