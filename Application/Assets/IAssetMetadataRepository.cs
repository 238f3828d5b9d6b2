/*
 * Storage contract for asset catalog entries: read all stored entries, or insert-or-update one
 * entry.
 */
namespace MeldeTro.Application.Assets;

public interface IAssetMetadataRepository
{
    Task<IReadOnlyList<AssetCatalogItem>> GetAllAsync(CancellationToken cancellationToken = default);
    Task UpsertAsync(AssetCatalogItem asset, CancellationToken cancellationToken = default);
}
