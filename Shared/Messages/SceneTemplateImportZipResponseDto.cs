namespace MeldeTro.Shared.Messages;

/// <summary>Result of importing a scene template from a ZIP.</summary>
public sealed record SceneTemplateImportZipResponseDto(
    bool Success,
    string? AssetId = null,
    string? DisplayName = null,
    string? Message = null);
