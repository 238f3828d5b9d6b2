/*
 * Thumbnail read result with content text, content type, file name and optional message.
 */
namespace MeldeTro.Shared.Messages;

public sealed record ThumbnailBinaryReadResponseDto(bool Success, string Base64Content, string ContentType, string FileName, string? Message = null);
