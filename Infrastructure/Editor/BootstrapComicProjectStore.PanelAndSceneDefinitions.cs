/*
 * Declares nested records that describe a bootstrap comic panel and its scene as plain data. A
 * panel definition carries its scene definition inline, and that scene holds its nodes, its
 * groups, its selected node ids and optional form slots. Groups refer to nodes only by id.
 */
using System.Collections.Generic;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    internal sealed partial record BootstrapPanelDefinition(
        PanelId PanelId,
        SceneId SceneId,
        string Title,
        int Order,
        PanelBounds Bounds,
        PanelFraming Framing,
        string? ThumbnailPath,
        BootstrapSceneDefinition Scene);

    /// <summary>
    /// This record has no body, so nothing here checks that SelectedNodeIds match entries in Nodes.
    /// FormSlots stays null when omitted rather than becoming an empty list.
    /// </summary>
    internal sealed record BootstrapSceneDefinition(
        SceneId SceneId,
        string DisplayName,
        CameraState Camera,
        SceneComposition Composition,
        IReadOnlyList<BootstrapSceneNodeDefinition> Nodes,
        IReadOnlyList<SceneNodeId> SelectedNodeIds,
        IReadOnlyList<BootstrapSceneGroupDefinition> Groups,
        IReadOnlyList<FormSlotDefinition>? FormSlots = null);

    /// <summary>
    /// Members are listed by node id alone. Pivot and ObjectPath are null unless given.
    /// </summary>
    internal sealed record BootstrapSceneGroupDefinition(
        SceneNodeGroupId GroupId,
        string Name,
        IReadOnlyList<SceneNodeId> MemberNodeIds,
        Vector3Value? Pivot = null,
        ObjectPath? ObjectPath = null);
}
