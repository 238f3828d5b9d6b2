/*
 * Turns optional text into scene enum values with one static helper per enum. Matching ignores
 * case, and null, empty or unmatched text falls back to that helper's own default instead of
 * throwing. Numeric text such as "2" also parses, to that underlying value.
 */
using MeldeTro.Domain.Scenes;

namespace MeldeTro;

public partial class MainForm
{
    /// <summary>
    /// Null or unmatched text gives None, so a missing setting means no light effect preset.
    /// </summary>
    private static SceneLightEffectPreset ParseSceneLightEffectPreset(string? value) =>
        Enum.TryParse<SceneLightEffectPreset>(value, ignoreCase: true, out var preset) ? preset : SceneLightEffectPreset.None;

    /// <summary>
    /// Perspective is the default here, so only text naming another mode changes the projection.
    /// </summary>
    private static SceneProjectionMode ParseProjectionMode(string? value) =>
        Enum.TryParse<SceneProjectionMode>(value, ignoreCase: true, out var mode) ? mode : SceneProjectionMode.Perspective;

    private static SceneBackgroundFitMode ParseBackgroundFitMode(string? value) =>
        Enum.TryParse<SceneBackgroundFitMode>(value, ignoreCase: true, out var mode) ? mode : SceneBackgroundFitMode.Fill;

    /// <summary>
    /// Unknown text falls back to Spatial3D, not to the enum's first member.
    /// </summary>
    private static PanelPresentationMode ParsePresentationMode(string? value) =>
        Enum.TryParse<PanelPresentationMode>(value, ignoreCase: true, out var mode) ? mode : PanelPresentationMode.Spatial3D;

    private static CameraMotionPreset ParseCameraMotionPreset(string? value) =>
        Enum.TryParse<CameraMotionPreset>(value, ignoreCase: true, out var preset) ? preset : CameraMotionPreset.None;

    private static ScenePathTextStyle ParseScenePathTextStyle(string? value) =>
        Enum.TryParse<ScenePathTextStyle>(value, ignoreCase: true, out var style) ? style : ScenePathTextStyle.Balloon;

    /// <summary>
    /// A clip whose type text is missing or unknown is treated as Narration.
    /// </summary>
    private static SceneTimelineClipType ParseSceneTimelineClipType(string? value) =>
        Enum.TryParse<SceneTimelineClipType>(value, ignoreCase: true, out var type) ? type : SceneTimelineClipType.Narration;

    private static SceneTimelineEasing ParseSceneTimelineEasing(string? value) =>
        Enum.TryParse<SceneTimelineEasing>(value, ignoreCase: true, out var easing) ? easing : SceneTimelineEasing.Linear;

    /// <summary>
    /// An unreadable cut mode falls back to Cut.
    /// </summary>
    private static SceneTimelineCameraCutMode ParseSceneTimelineCameraCutMode(string? value) =>
        Enum.TryParse<SceneTimelineCameraCutMode>(value, ignoreCase: true, out var mode) ? mode : SceneTimelineCameraCutMode.Cut;
}
