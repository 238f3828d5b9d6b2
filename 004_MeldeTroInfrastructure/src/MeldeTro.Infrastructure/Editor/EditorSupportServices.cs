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

    internal sealed record BootstrapSceneDefinition(
        SceneId SceneId,
        string DisplayName,
        CameraState Camera,
        SceneComposition Composition,
        IReadOnlyList<BootstrapSceneNodeDefinition> Nodes,
        IReadOnlyList<SceneNodeId> SelectedNodeIds,
        IReadOnlyList<BootstrapSceneGroupDefinition> Groups,
        IReadOnlyList<FormSlotDefinition>? FormSlots = null);

    internal sealed partial record BootstrapSceneNodeDefinition(
        SceneNodeId NodeId,
        string DisplayName,
        SceneNodeKind Kind,
        Transform3D Transform,
        AssetReference AssetReference,
        AssetId? PoseAssetId,
        string? MaterialCatalogKeyOverride,
        AssetId? SourceAssetId,
        float TimelineTimeSeconds,
        int PoseFrameNumber,
        bool PoseLooping,
        IReadOnlyList<PoseBoneAdjustment> BoneAdjustments,
        SceneLightSettings? LightSettings,
        SceneEmitterSettings? EmitterSettings,
        SceneWaterSurfaceSettings? WaterSettings,
        ExplorationStarterPointSettings? ExplorationStarterPointSettings,
        bool VisibleInRender,
        bool VisibleInViewport,
        bool Locked,
        bool Pickable,
        PhysicsConfig Physics,
        SceneNodeHighlight Highlight,
        CutawaySettings Cutaway,
        ObjectPath ObjectPath,
        IReadOnlyList<ProximitySensor>? ProximitySensors,
        SceneNodeMaterial? Material,
        string? GroupName,
        string? EventName,
        string? AnimationName,
        SceneAudioEmitterSettings? AudioEmitterSettings,
        Sprite2DSettings? Sprite2DSettings,
        float SkyboxExposure,
        SceneVirtualCameraSettings? VirtualCameraSettings,
        IReadOnlyList<CustomExpression>? Expressions,
        RalbetixNodeProps? RalbetixProps);

    internal sealed record BootstrapSceneGroupDefinition(
        SceneNodeGroupId GroupId,
        string Name,
        IReadOnlyList<SceneNodeId> MemberNodeIds,
        Vector3Value? Pivot = null,
        ObjectPath? ObjectPath = null);
}
