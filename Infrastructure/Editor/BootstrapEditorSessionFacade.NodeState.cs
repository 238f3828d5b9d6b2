/*
 * Applies editor edits to one node of a panel's scene, and to two project-wide session values: the
 * global custom expressions and the avatar config JSON. Every method first checks the cancellation
 * token. It then resolves the target scene with GetRequiredScene (project, page and panel ids) or
 * the session with GetRequiredSession (project id). The change or read is done synchronously and
 * wrapped in an already-completed task. Every Update method calls TouchProject(projectId) after
 * its change, while the two Get methods do not. The typed settings documents are copied field by
 * field into scene settings values before they reach the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade
{
    /// <summary>
    /// Locks or unlocks the node, then returns the scene's selected node ids. The ids are read
    /// after SetNodeLocked runs, so the list reflects any selection change the lock causes.
    /// </summary>
    public Task<IReadOnlyList<SceneNodeId>> UpdateNodeLockAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, bool isLocked, CancellationToken cancellationToken = default)
    {
        // Checked before any lookup or change, so a call that is already cancelled leaves the
        // scene and project untouched.
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.SetNodeLocked(nodeId, isLocked);
        // Runs only after the scene change returns. If SetNodeLocked throws, TouchProject is not
        // reached.
        TouchProject(projectId);
        // ToList copies the selection into a new list, so later selection changes do not alter
        // what the caller received.
        return Task.FromResult<IReadOnlyList<SceneNodeId>>(scene.SelectedNodeIds.ToList());
    }

    /// <summary>
    /// Follows the same check, resolve, apply, touch sequence as the lock update but returns
    /// nothing. The nine node updates after it differ only in which scene method receives the
    /// value.
    /// </summary>
    public Task UpdateNodeVisibilityAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, bool isVisible, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).SetNodeVisibility(nodeId, isVisible);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodeWireframeAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, bool isWireframe, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).SetNodeWireframe(nodeId, isWireframe);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodeMaterialAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, SceneNodeMaterial material, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).SetNodeMaterial(nodeId, material);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodeRalbetixPropsAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, RalbetixNodeProps ralbetixProps, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).SetNodeRalbetixProps(nodeId, ralbetixProps);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only toggles physics for the node. The detailed physics parameters go through
    /// UpdateNodePhysicsConfigAsync below.
    /// </summary>
    public Task UpdateNodePhysicsAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, bool isPhysicsEnabled, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).SetNodePhysicsEnabled(nodeId, isPhysicsEnabled);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodePhysicsConfigAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, PhysicsConfig physicsConfig, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).UpdateNodePhysicsConfig(nodeId, physicsConfig);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodeHighlightAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, SceneNodeHighlight highlight, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).UpdateNodeHighlight(nodeId, highlight);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodeCutawayAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, CutawaySettings cutaway, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).UpdateNodeCutaway(nodeId, cutaway);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    public Task UpdateNodeObjectPathAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, ObjectPath objectPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).UpdateNodeObjectPath(nodeId, objectPath);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The sensor list is handed to the scene as received, with no copy or filtering here.
    /// </summary>
    public Task UpdateNodeProximitySensorsAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, IReadOnlyList<ProximitySensor> sensors, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).UpdateNodeProximitySensors(nodeId, sensors);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Per-node expressions are passed through unchanged. Unlike the global expressions below,
    /// blank names are not dropped at this level.
    /// </summary>
    public Task UpdateNodeCustomExpressionsAsync(ProjectId projectId, PageId pageId, PanelId panelId, SceneNodeId nodeId, IReadOnlyList<CustomExpression> customExpressions, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredScene(projectId, pageId, panelId).UpdateNodeCustomExpressions(nodeId, customExpressions);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns detached copies of the session's global expressions. Each entry gets a new
    /// CustomExpression and a new weight dictionary, so caller edits do not reach the session.
    /// </summary>
    public Task<IReadOnlyList<CustomExpression>> GetGlobalCustomExpressionsAsync(ProjectId projectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var session = GetRequiredSession(projectId);
        return Task.FromResult<IReadOnlyList<CustomExpression>>(
            session.GlobalCustomExpressions
                .Where(e => !string.IsNullOrWhiteSpace(e.Name))
                .Select(e => new CustomExpression(e.Name, e.MorphTargetWeights != null ? e.MorphTargetWeights.ToDictionary(w => w.Key, w => w.Value) : new())).ToList());
    }

    /// <summary>
    /// Replaces the whole global expression list rather than merging into it.
    /// </summary>
    public Task UpdateGlobalCustomExpressionsAsync(ProjectId projectId, IReadOnlyList<CustomExpression> customExpressions, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var session = GetRequiredSession(projectId);
        // Clearing happens before the input is read. A null or empty argument therefore leaves the
        // session with no global expressions, and the project is still touched.
        session.GlobalCustomExpressions.Clear();
        if (customExpressions != null)
        {
            foreach (var expr in customExpressions)
            {
                // Applies the same blank-name rule the getter uses, so blank-named entries are
                // never stored.
                if (string.IsNullOrWhiteSpace(expr.Name)) continue;
                // Each kept expression is stored as a store DTO with its own copy of the weights.
                // Names are not checked for duplicates, so two entries with the same name are both
                // kept.
                session.GlobalCustomExpressions.Add(new BootstrapComicProjectStore.GlobalCustomExpressionDto(
                    expr.Name,
                    expr.MorphTargetWeights.ToDictionary(w => w.Key, w => w.Value)));
            }
        }
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the stored avatar configuration string exactly as held in the session. It is not
    /// parsed here.
    /// </summary>
    public Task<string> GetAvatarConfigJsonAsync(ProjectId projectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(GetRequiredSession(projectId).AvatarConfigJson);
    }

    /// <summary>
    /// The string is stored as given, with no parsing or validation at this level, and then the
    /// project is touched.
    /// </summary>
    public Task UpdateAvatarConfigJsonAsync(ProjectId projectId, string configJson, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        GetRequiredSession(projectId).AvatarConfigJson = configJson;
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Converts the light settings document into a SceneLightSettings value for the node. Values
    /// are passed through without range checks here.
    /// </summary>
    public Task UpdateLightSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneLightSettingsDocument lightSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        // Arguments are positional, so their order must match the SceneLightSettings constructor.
        // Reordering fields in either type would silently swap values of the same type.
        scene.UpdateLightSettings(nodeId, new SceneLightSettings(
            lightSettings.ColorHex,
            lightSettings.Intensity,
            lightSettings.Range,
            lightSettings.CastShadows,
            lightSettings.EffectPreset,
            lightSettings.AnimationPreset,
            lightSettings.AnimationSpeed,
            lightSettings.ShowBeam,
            lightSettings.BeamOpacity));
        TouchProject(projectId);
        return Task.CompletedTask;
    }
    /// <summary>
    /// Copies the document's lens, clipping, depth-of-field and background values into a
    /// SceneVirtualCameraSettings for the node. Near and far planes are not compared here.
    /// </summary>
    public Task UpdateVirtualCameraSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneVirtualCameraSettingsDocument virtualCameraSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.UpdateVirtualCameraSettings(nodeId, new SceneVirtualCameraSettings(
            virtualCameraSettings.FieldOfView,
            virtualCameraSettings.NearClipPlane,
            virtualCameraSettings.FarClipPlane,
            virtualCameraSettings.DepthOfFieldEnabled,
            virtualCameraSettings.FocusDistance,
            virtualCameraSettings.Aperture,
            virtualCameraSettings.BackgroundColorHex));
        TouchProject(projectId);
        return Task.CompletedTask;
    }
    /// <summary>
    /// Copies all nineteen emitter fields positionally into SceneEmitterSettings. The speed and
    /// lifetime min/max pairs are passed unchanged, with no ordering check.
    /// </summary>
    public Task UpdateEmitterSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneEmitterSettingsDocument emitterSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.UpdateEmitterSettings(nodeId, new SceneEmitterSettings(
            emitterSettings.Enabled,
            emitterSettings.Mode,
            emitterSettings.Shape,
            emitterSettings.Pattern,
            emitterSettings.PayloadType,
            emitterSettings.PayloadSourceId,
            emitterSettings.PayloadSourceName,
            emitterSettings.EmissionRate,
            emitterSettings.BurstCount,
            emitterSettings.MaxAliveCount,
            emitterSettings.SpeedMin,
            emitterSettings.SpeedMax,
            emitterSettings.SpreadAngleDeg,
            emitterSettings.LifetimeMinSeconds,
            emitterSettings.LifetimeMaxSeconds,
            emitterSettings.GravityMode,
            emitterSettings.GravityScale,
            emitterSettings.CollisionMode,
            emitterSettings.DebugDrawShape));
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies the water surface fields into SceneWaterSurfaceSettings in constructor order, with no
    /// clamping of opacity, size or wave values.
    /// </summary>
    public Task UpdateWaterSurfaceSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneWaterSurfaceSettingsDocument waterSurfaceSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.UpdateWaterSurfaceSettings(nodeId, new SceneWaterSurfaceSettings(
            waterSurfaceSettings.ColorHex,
            waterSurfaceSettings.Opacity,
            waterSurfaceSettings.Width,
            waterSurfaceSettings.Depth,
            waterSurfaceSettings.WaveHeight,
            waterSurfaceSettings.WaveSpeed,
            waterSurfaceSettings.FoamAmount,
            waterSurfaceSettings.DebugDrawBounds));
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies the audio emitter fields into SceneAudioEmitterSettings. The asset id and name pair
    /// is passed along as given.
    /// </summary>
    public Task UpdateAudioEmitterSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneAudioEmitterSettingsDocument audioEmitterSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.UpdateAudioEmitterSettings(nodeId, new SceneAudioEmitterSettings(
            audioEmitterSettings.Enabled,
            audioEmitterSettings.AudioAssetId,
            audioEmitterSettings.AudioAssetName,
            audioEmitterSettings.Volume,
            audioEmitterSettings.Loop,
            audioEmitterSettings.MinDistance,
            audioEmitterSettings.MaxDistance,
            audioEmitterSettings.RolloffMode,
            audioEmitterSettings.TargetMode,
            audioEmitterSettings.AutoPlay,
            audioEmitterSettings.DebugDrawRange));
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds Sprite2DSettings from the document. If StateMachineParams is null, the
    /// null-conditional call passes null rather than an empty dictionary.
    /// </summary>
    public Task UpdateSprite2DSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneSprite2DSettingsDocument sprite2DSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        // Each state machine parameter is rebuilt as a SpriteStateValue from its boolean and
        // number parts, keeping the original keys.
        scene.UpdateSprite2DSettings(nodeId, new Sprite2DSettings(
            sprite2DSettings.InitialAnimation,
            sprite2DSettings.Billboard3D,
            sprite2DSettings.FlipX,
            sprite2DSettings.AutoFlipByDirection,
            sprite2DSettings.StateMachineEnabled,
            sprite2DSettings.StateMachineInitialState,
            sprite2DSettings.StateMachineParams?.ToDictionary(
                entry => entry.Key,
                entry => new SpriteStateValue(entry.Value.BooleanValue, entry.Value.NumberValue))));
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds ExplorationStarterPointSettings. The controller mode arrives as a string and every
    /// other field is copied directly.
    /// </summary>
    public Task UpdateExplorationStarterPointSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        ExplorationStarterPointSettingsDocument starterPointSettings,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scene = GetRequiredScene(projectId, pageId, panelId);
        // Enum.TryParse without ignoreCase is case-sensitive. A null, empty or misspelled mode
        // falls back to ExplorationControllerMode.None, and a numeric string parses to that
        // underlying value.
        scene.UpdateExplorationStarterPointSettings(nodeId, new ExplorationStarterPointSettings(
            Enum.TryParse<ExplorationControllerMode>(starterPointSettings.ControllerMode, out var mode) ? mode : ExplorationControllerMode.None,
            starterPointSettings.MoveSpeed,
            starterPointSettings.TurnSpeed,
            starterPointSettings.LookSensitivity,
            starterPointSettings.GravityEnabled,
            starterPointSettings.JumpEnabled,
            starterPointSettings.AllowMouseLook,
            starterPointSettings.AllowArrowMovement,
            starterPointSettings.AllowPointerLock,
            starterPointSettings.MoveForwardKey,
            starterPointSettings.MoveBackwardKey,
            starterPointSettings.MoveLeftKey,
            starterPointSettings.MoveRightKey));
        TouchProject(projectId);
        return Task.CompletedTask;
    }
}
