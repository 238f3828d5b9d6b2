/*
 * Immutable record of four strings for one asset file; two instances are equal when all four
 * values match.
 */
namespace MeldeTro.Infrastructure.Exporting;

public sealed record WebPlayerAssetFile(
    string AssetId,
    string FileName,
    string SourceFilePath,
    string MimeType);
