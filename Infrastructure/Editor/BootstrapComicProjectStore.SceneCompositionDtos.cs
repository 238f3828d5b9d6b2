/*
 * Private records nested in the static partial store class that carry scene composition and camera
 * settings as flat data with no behaviour; they nest the store's other DTO records for transforms,
 * keyframes, timeline, runtime variables and scripts, exploration, sky and lighting.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Projects;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Mode settings are held as strings rather than enums, and construction and brick mode state
    /// are held as JSON text. The last ten parameters default to null, so positional construction
    /// may omit them.
    /// </summary>
    private sealed record SceneCompositionDto(
        float Zoom,
        float Rotation,
        float Height,
        float Distance,
        float Perspective,
        string ProjectionMode,
        string BackgroundFitMode,
        string? BackgroundAssetId,
        string? BackgroundMusicAssetId,
        float? BackgroundMusicVolume,
        bool? BackgroundMusicLoop,
        string PresentationMode,
        float? TargetX,
        float? TargetY,
        float? TargetZ,
        string? MotionPreset,
        string? MotionTargetNodeId,
        float? MotionDurationSeconds,
        float? PathTransitionSeconds,
        IReadOnlyList<ScenePathKeyframeDto>? PathKeyframes,
        SceneTimelineDto Timeline,
        IReadOnlyList<RuntimeVariableDto>? RuntimeVariables = null,
        IReadOnlyList<RuntimeScriptDto>? RuntimeScripts = null,
        bool? IsReusableTemplate = null,
        string? ReusableTemplateName = null,
        ExplorationSettingsDto? ExplorationSettings = null,
        SceneSkySettingsDto? SkySettings = null,
        SceneLightingSettingsDto? LightingSettings = null,
        string? ConstructionModeJson = null,
        string? BrickModeJson = null
    );

    /// <summary>
    /// Camera placement comes from the nested transform; field of view and the near and far clip
    /// planes are plain floats.
    /// </summary>
    private sealed record CameraDto(
        TransformDto Transform,
        float FieldOfView,
        float NearClipPlane,
        float FarClipPlane
    );
}
