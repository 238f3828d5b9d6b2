/*
 * Immutable record shapes for editor documents: exploration settings nest one player definition,
 * and a sub-scene insert pairs a source scene reference with a transform snapshot.
 */
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

public sealed record PlayerDefinitionDocument(
    bool Enabled,
    ExplorationControllerMode ControllerMode,
    PlayerSpawnMode SpawnMode,
    string SpawnNodeId,
    float MoveSpeed,
    float TurnSpeed,
    float LookSensitivity,
    bool GravityEnabled,
    bool JumpEnabled,
    string VisualAssetId,
    string VisualNodeId);

public sealed record ExplorationSettingsDocument(
    bool Enabled,
    bool LoopTimeline,
    bool AllowMouseLook,
    bool AllowArrowMovement,
    bool AllowPointerLock,
    PlayerDefinitionDocument Player);

/// <summary>
/// SourcePanelId is the only nullable member across these records; every other string is declared
/// non-null.
/// </summary>
public sealed record SubSceneInsertDocument(
    string SourceSceneId,
    string? SourcePanelId,
    string SourceName,
    TransformSnapshot Transform);
