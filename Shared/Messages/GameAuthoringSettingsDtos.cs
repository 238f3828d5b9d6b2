/*
 * Sealed positional records that carry sky, lighting and exploration-start settings as message
 * data. Colors, presets, controller mode and keys travel as strings. The records check nothing, so
 * any range, such as cloud coverage or an intensity, is whatever the sender set. Value equality
 * compares every field.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneSkySettingsDto(
    bool Enabled,
    string Preset,
    string TopColorHex,
    string HorizonColorHex,
    bool SunEnabled,
    float SunElevationDeg,
    float SunAzimuthDeg,
    string SunColorHex,
    bool CloudsEnabled,
    float CloudCoverage,
    float CloudSpeed,
    bool StarsEnabled,
    float StarDensity,
    bool AffectLighting);

public sealed record SceneLightingSettingsDto(
    float AmbientIntensity,
    float HemisphereIntensity,
    float DirectionalIntensity,
    float Exposure);

public sealed record ExplorationStarterPointSettingsDto(
    string ControllerMode,
    float MoveSpeed,
    float TurnSpeed,
    float LookSensitivity,
    bool GravityEnabled,
    bool JumpEnabled,
    bool AllowMouseLook,
    bool AllowArrowMovement,
    bool AllowPointerLock,
    string MoveForwardKey,
    string MoveBackwardKey,
    string MoveLeftKey,
    string MoveRightKey);
