/*
 * An immutable positional record that carries a scene's editor composition values: camera framing
 * and projection, background image and music, camera motion and path keyframes, a timeline, and
 * runtime variables and scripts. It holds data only, so any checks on these values happen
 * elsewhere.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

/// <summary>
/// Record equality compares the list members by reference, so two documents whose keyframe lists
/// hold equal items are still unequal when the lists are different instances. Callers can omit the
/// trailing parameters, which default to false or null.
/// </summary>
public sealed record SceneCompositionDocument(
    float Zoom,
    float Rotation,
    float Height,
    float Distance,
    float Perspective,
    SceneProjectionMode ProjectionMode,
    SceneBackgroundFitMode BackgroundFitMode,
    AssetId? BackgroundAssetId,
    AssetId? BackgroundMusicAssetId,
    float BackgroundMusicVolume,
    bool BackgroundMusicLoop,
    PanelPresentationMode PresentationMode,
    float TargetX,
    float TargetY,
    float TargetZ,
    CameraMotionPreset MotionPreset,
    SceneNodeId? MotionTargetNodeId,
    float MotionDurationSeconds,
    float PathTransitionSeconds,
    IReadOnlyList<ScenePathKeyframeDocument> PathKeyframes,
    SceneTimelineDocument Timeline,
    IReadOnlyList<RuntimeVariableDocument> RuntimeVariables,
    IReadOnlyList<RuntimeScriptDocument> RuntimeScripts,
    bool IsReusableTemplate = false,
    string? ReusableTemplateName = null,
    ExplorationSettingsDocument? ExplorationSettings = null,
    SceneSkySettingsDocument? SkySettings = null,
    SceneLightingSettingsDocument? LightingSettings = null,
    string? ConstructionModeJson = null,
    string? BrickModeJson = null);
