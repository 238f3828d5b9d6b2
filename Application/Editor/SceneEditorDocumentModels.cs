/*
 * Immutable records that carry scene editor data: a panel's inspector snapshot, node groups, asset
 * references, imported asset descriptions and a package import summary.
 */
namespace MeldeTro.Application.Editor;

using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

/// <summary>
/// FormSlots may be omitted and is then null, so callers must handle null as well as an empty list.
/// </summary>
public sealed record SceneInspectorDocument(
    ProjectId ProjectId,
    PageId PageId,
    PanelId PanelId,
    SceneCompositionDocument Composition,
    IReadOnlyList<SceneInspectorNodeDocument> Nodes,
    IReadOnlyList<SceneGroupDocument> Groups,
    IReadOnlyList<FormSlotDefinition>? FormSlots = null);

/// <summary>
/// ObjectPath is nullable, so a group need not have a path.
/// </summary>
public sealed record SceneGroupDocument(
    SceneNodeGroupId GroupId,
    string Name,
    IReadOnlyList<SceneNodeId> MemberNodeIds,
    Vector3Value Pivot,
    ObjectPath? ObjectPath);

public sealed record AssetReferenceDocument(
    AssetId AssetId,
    string AssetType);

public sealed record ImportedAssetDocument(
    AssetId AssetId,
    string DisplayName,
    string Category,
    string Format,
    string RelativePath,
    string ThumbnailPath);

/// <summary>
/// Warnings is a list, so record equality compares it by reference, not by its contents.
/// </summary>
public sealed record ScenePackageImportDocument(
    PanelId PanelId,
    int InstalledAssetCount,
    int ReusedAssetCount,
    int RenamedAssetCount,
    IReadOnlyList<string> Warnings);
