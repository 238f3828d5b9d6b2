/*
 * Holds the same two strings as the dialog command, in a separate record type.
 */
namespace MeldeTro.Shared.Messages;

public sealed record AssetImportPickCommandDto(string ProjectId, string ImportCategory);
