using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    internal sealed partial record BootstrapSceneNodeDefinition(
        SceneNodeId NodeId,
        string Name,
        SceneNodeKind Kind,
        Transform3D Transform,
        AssetReference AssetReference,
        AssetId? PoseAssetId,
        string ExpressionKey,
        AssetId? AnimationAssetId,
        float AnimationNormalizedTime,
        int AnimationRepeatCount,
        bool IsAnimationPlaying,
        IReadOnlyList<PoseBoneAdjustment> PoseBoneAdjustments,
        SceneLightSettings LightSettings,
        SceneEmitterSettings EmitterSettings,
        SceneWaterSurfaceSettings WaterSurfaceSettings,
        ExplorationStarterPointSettings ExplorationStarterPointSettings,
        bool IsLocked,
        bool IsVisible,
        bool IsWireframe,
        bool IsPhysicsEnabled,
        PhysicsConfig PhysicsConfig,
        SceneNodeHighlight Highlight,
        CutawaySettings Cutaway,
        ObjectPath ObjectPath,
        IReadOnlyList<ProximitySensor> ProximitySensors,
        SceneNodeMaterial? Material = null,
        string? SubSceneSourceSceneId = null,
        string? SubSceneSourcePanelId = null,
        string? SubSceneSourceName = null,
        SceneAudioEmitterSettings? AudioEmitterSettings = null,
        Sprite2DSettings? Sprite2DSettings = null,
        float ExpressionBlendWeight = 1f,
        SceneVirtualCameraSettings? VirtualCameraSettings = null,
        IReadOnlyList<CustomExpression>? CustomExpressions = null,
        RalbetixNodeProps? RalbetixProps = null);
}
