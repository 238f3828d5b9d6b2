namespace MeldeTro.Application.Editor;

/// <summary>
/// Describes the editable gradient sky settings.
/// </summary>
public sealed record SceneSkySettingsDocument(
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

/// <summary>
/// Describes the editable scene lighting settings.
/// </summary>
public sealed record SceneLightingSettingsDocument(
    float AmbientIntensity,
    float HemisphereIntensity,
    float DirectionalIntensity,
    float Exposure);

/// <summary>
/// Describes the editable starter point controls.
/// </summary>
public sealed record ExplorationStarterPointSettingsDocument(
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
