/*
 * Holds a scene's camera, background, music, motion, timeline and optional runtime, sky and
 * lighting settings as one immutable value.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace MeldeTro.Shared.Messages;
/// <summary>
/// As a positional record it compares by value over every member, but the list members compare by
/// reference, so equal keyframes in two separate lists still make the records unequal. Trailing
/// parameters default to null or false and may be omitted.
/// </summary>
public sealed record SceneCompositionDto(
    float Zoom,
    float Rotation,
    float Height,
    float Distance,
    float Perspective,
    string ProjectionMode,
    string BackgroundFitMode,
    string BackgroundAssetId,
    string BackgroundMusicAssetId,
    float BackgroundMusicVolume,
    bool BackgroundMusicLoop,
    string PresentationMode,
    float TargetX,
    float TargetY,
    float TargetZ,
    string MotionPreset,
    string MotionTargetNodeId,
    float MotionDurationSeconds,
    float PathTransitionSeconds,
    IReadOnlyList<ScenePathKeyframeDto> PathKeyframes,
    SceneTimelineDto Timeline,
    IReadOnlyList<RuntimeVariableDto>? RuntimeVariables = null,
    IReadOnlyList<RuntimeScriptDto>? RuntimeScripts = null,
    bool IsReusableTemplate = false,
    string? ReusableTemplateName = null,
    SceneSkySettingsDto? SkySettings = null,
    SceneLightingSettingsDto? LightingSettings = null,
    string ConstructionModeJson = null,
    string BrickModeJson = null);
