namespace MeldeTro.Shared.Messages;

/// <summary>
/// Scene-authored particle / VFX emitter settings. <see cref="Enabled"/> is the master gate
/// without removing existing parameters.
/// </summary>
public sealed record SceneEmitterSettingsDto(
    bool Enabled,
    string Mode,
    string Shape,
    string Pattern,
    string PayloadType,
    string? PayloadSourceId,
    string? PayloadSourceName,
    float EmissionRate,
    int BurstCount,
    int MaxAliveCount,
    float SpeedMin,
    float SpeedMax,
    float SpreadAngleDeg,
    float LifetimeMinSeconds,
    float LifetimeMaxSeconds,
    string GravityMode,
    float GravityScale,
    string CollisionMode,
    bool DebugDrawShape);

/// <summary>
/// Shot of a timeline-driven camera rig. Start and end are normalized [0,1] timeline positions;
/// each shot declares its own transition mode and window.
/// </summary>
public sealed record CameraRigShotDto(
    string ShotId,
    string Name,
    float StartNormalized,
    float EndNormalized,
    float? FieldOfViewOverride = null,
    float? FocusDistanceOverride = null,
    string? LookAtTargetNodeId = null,
    string TransitionMode = "Cut",
    float TransitionSeconds = 0.50f);
