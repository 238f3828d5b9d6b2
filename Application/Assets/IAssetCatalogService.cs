/*
 * Contract for fetching the asset catalog asynchronously, with an optional asset-type argument
 * that defaults to null.
 */
using MeldeTro.Domain.Assets;

namespace MeldeTro.Application.Assets;

public interface IAssetCatalogService
{
    Task<IReadOnlyList<AssetCatalogItem>> GetCatalogAsync(AssetType? assetType = null, CancellationToken cancellationToken = default);
}
