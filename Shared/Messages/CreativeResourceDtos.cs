/*
 * Immutable message records for adding a shared asset to a project, creating an image asset from
 * base64 content, and reading a project thumbnail.
 */
namespace MeldeTro.Shared.Messages;
public sealed record GlobalAssetAddToProjectCommandDto(string ProjectId, string AssetId);
/// <summary>
/// Trailing parameters default to null, so callers may omit them.
/// </summary>
public sealed record GeneratedImageAssetCreateCommandDto(string TargetLibrary, string ImportCategory, string DisplayName, string Base64Content, string ContentType, string? ProjectId = null, string? LibraryType = null, string? SourceName = null, bool? IsValidated = null);
public sealed record ThumbnailBinaryReadQueryDto(string ProjectId, string RelativePath);
