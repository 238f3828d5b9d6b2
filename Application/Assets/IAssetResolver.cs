/*
 * Contract that asynchronously maps an asset reference to a locator for that asset.
 */
using MeldeTro.Domain.Assets;

namespace MeldeTro.Application.Assets;

public interface IAssetResolver
{
    Task<AssetLocator> ResolveAsync(AssetReference assetReference, CancellationToken cancellationToken = default);
}
