using System.Collections.Generic;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed record SceneTimelineMouthCueDto(float? StartSeconds, float? EndSeconds, string Value);

    private sealed record SceneTimelineCameraFrameDto(
        float? Zoom,
        float? Rotation,
        float? Height,
        float? Distance,
        float? Perspective,
        float? TargetX,
        float? TargetY,
        float? TargetZ);

    private sealed record SceneNodeDto(
        string NodeId,
        string Name,
        string NodeType,
        TransformDto Transform,
        AssetReferenceDto Asset,
        string PoseAssetId,
        string ExpressionKey,
        string AnimationAssetId,
        float AnimationNormalizedTime,
        int AnimationRepeatCount,
        bool IsAnimationPlaying,
        IReadOnlyList<PoseBoneAdjustmentDto> PoseBoneAdjustments,
        SceneLightSettingsDto LightSettings,
        SceneEmitterSettingsDto EmitterSettings,
        SceneWaterSurfaceSettingsDto WaterSurfaceSettings,
        ExplorationStarterPointSettingsDto ExplorationStarterPointSettings,
        bool IsLocked,
        bool IsVisible,
        bool? IsWireframe,
        bool? IsPhysicsEnabled,
        PhysicsConfigDto PhysicsConfig,
        SceneNodeHighlightDto Highlight,
        CutawaySettingsDto Cutaway,
        ObjectPathDto ObjectPath,
        IReadOnlyList<ProximitySensorDto> ProximitySensors,
        SceneNodeMaterialDto? Material = null,
        string? SubSceneSourceSceneId = null,
        string? SubSceneSourcePanelId = null,
        string? SubSceneSourceName = null,
        SceneAudioEmitterSettingsDto? AudioEmitterSettings = null,
        Sprite2DSettingsDto? Sprite2DSettings = null,
        float? ExpressionBlendWeight = null,
        SceneVirtualCameraSettingsDto? VirtualCameraSettings = null,
        IReadOnlyList<CustomExpressionDto>? CustomExpressions = null,
        RalbetixNodePropsDto? RalbetixProps = null);
}
