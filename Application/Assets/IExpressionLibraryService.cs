/*
 * Contract that lists the expressions available for one character asset.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Assets;

public interface IExpressionLibraryService
{
    Task<IReadOnlyList<ExpressionCatalogItem>> GetAvailableExpressionsAsync(AssetId characterAssetId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Catalog entry that pairs an expression identifier with a display name and a thumbnail path.
/// </summary>
public sealed record ExpressionCatalogItem(ExpressionId ExpressionId, string DisplayName, string ThumbnailPath);
