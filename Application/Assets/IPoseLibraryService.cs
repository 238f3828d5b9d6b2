/*
 * Contract that lists the poses available for one character asset, as pose catalog items.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Assets;

public interface IPoseLibraryService
{
    Task<IReadOnlyList<PoseCatalogItem>> GetAvailablePosesAsync(AssetId characterAssetId, CancellationToken cancellationToken = default);
}
