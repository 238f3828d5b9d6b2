/*
 * Immutable records that carry asset data: sprite states, transitions and their conditions,
 * package manifests, asset file locations and pose catalog entries. They hold no logic, and as
 * records they compare by value.
 */
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Assets;

/// <summary>
/// All optional members default to null, so a state can be built from its name and animation alone.
/// </summary>
public sealed record SpriteStateDocument(
    string Name,
    string Animation,
    bool? Loop = null,
    float? Speed = null,
    string? FlipPolicy = null,
    string? Role = null);

/// <summary>
/// A transition joins two states by their string names and carries a list of conditions and an
/// integer priority; nothing here orders or validates them.
/// </summary>
public sealed record SpriteStateTransitionDocument(
    string From,
    string To,
    IReadOnlyList<SpriteStateConditionDocument> Conditions,
    int Priority);

public sealed record SpriteStateConditionDocument(
    string Parameter,
    string Op,
    SpriteStateValueDocument Value);

public sealed record AssetPackageManifest(
    string PackageId,
    string DisplayName,
    string Version,
    string Publisher,
    IReadOnlyList<AssetType> SupportedAssetTypes,
    IReadOnlyList<string> Tags);

/// <summary>
/// Besides the primary file, an asset keeps extra files keyed by string.
/// </summary>
public sealed record AssetLocator(
    AssetId AssetId,
    AssetType AssetType,
    string RootPath,
    string PrimaryFilePath,
    IReadOnlyDictionary<string, string> CompanionFiles);

public sealed record PoseCatalogItem(
    PoseId PoseId,
    string DisplayName,
    string Source,
    string? ThumbnailPath);
