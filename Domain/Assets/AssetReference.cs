/*
 * Value-equal pointer to one asset within a given package version and optional variant.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Domain.Assets;

public sealed record AssetReference(
    AssetId AssetId,
    AssetType AssetType,
    string SourcePackageId,
    string Version,
    string? Variant = null);
