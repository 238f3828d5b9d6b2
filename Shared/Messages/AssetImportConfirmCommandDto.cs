/*
 * Immutable message naming a project and a pending import to confirm.
 */
namespace MeldeTro.Shared.Messages;

public sealed record AssetImportConfirmCommandDto(string ProjectId, string PendingImportId);
