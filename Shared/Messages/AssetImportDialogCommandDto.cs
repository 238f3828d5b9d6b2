/*
 * Immutable message carrying a project id and an import category string.
 */
namespace MeldeTro.Shared.Messages;

public sealed record AssetImportDialogCommandDto(string ProjectId, string ImportCategory);
