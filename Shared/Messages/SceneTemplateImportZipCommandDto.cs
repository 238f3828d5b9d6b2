/*
 * Import request with no data; being a record, all its instances compare equal.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateImportZipCommandDto;
