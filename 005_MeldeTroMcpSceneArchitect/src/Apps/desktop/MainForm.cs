using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Enums;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Utilities;
using MeldeTro.Domain.Pages;
using MeldeTro.Domain.Panels;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Assets;
using MeldeTro.Infrastructure.Compatibility;
using MeldeTro.Infrastructure.Contracts.Projects;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Infrastructure.Exporting;
using MeldeTro.Infrastructure.Project;
using MeldeTro.Infrastructure.Persistence.LocalDatabase;
using MeldeTro.Infrastructure.Persistence.ProjectFiles;
using MeldeTro.Infrastructure.Preview;
using MeldeTro.Infrastructure.Review;
using MeldeTro.Shared.Messages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using WebViewHost = Microsoft.Web.WebView2.WinForms.WebView2;
using WinFormsControl = System.Windows.Forms.Control;
using MeldeTro.WebView;

namespace MeldeTro;

public partial class MainForm : Form
{
        /// <summary>
    /// Handles project avatar config update async.
    /// </summary>
    private async Task HandleProjectAvatarConfigUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var cmd = GetRequiredPayload<ProjectAvatarConfigUpdateCommandDto>(envelope);
        var configJson = JsonSerializer.Serialize(cmd.Config);
        await _editorSessionFacade.UpdateAvatarConfigJsonAsync(ParseProjectId(cmd.ProjectId), configJson);
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.avatar-config.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

        /// <summary>
    /// Handles project avatar export start async.
    /// </summary>
    private async Task HandleProjectAvatarExportStartAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectAvatarExportCommandDto>(envelope);
        try
        {
            var projectId = ParseProjectId(command.ProjectId);
            var project = EnsureActiveProject(projectId);

            var catalog = await _editorSessionFacade.GetAssetsCatalogAsync();
            var globalCatalog = _globalModelLibrary.GetCatalog();

            // find VRM binary path
            string? vrmPath = null;
            if (Guid.TryParse(command.VrmAssetId, out var assetGuid))
            {
                var assetId = new AssetId(assetGuid);
                var projectAsset = catalog.FirstOrDefault(entry => entry.AssetId == assetId);
                var globalAsset = projectAsset is null
                    ? globalCatalog.FirstOrDefault(entry => entry.AssetId == assetId)
                    : null;
                if (projectAsset is not null)
                {
                    vrmPath = ResolveAssetBinaryPath(project.RootDirectory, projectAsset.PrimaryFilePath, projectAsset.OptimizedFilePath);
                }
                else if (globalAsset is not null)
                {
                    vrmPath = ResolveGlobalAssetBinaryPath(globalAsset);
                }
            }
            if (vrmPath is null || !File.Exists(vrmPath))
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "project.avatar-export.start.response",
                    new ProjectAvatarExportResponseDto(false, null, "VRM asset not found"),
                    correlationId: envelope.MessageId);
                return;
            }

            // show folder picker
            using var dialog = new FolderBrowserDialog { Description = "Select export folder for Avatar package", ShowNewFolderButton = true };
            var result = DialogResult.Cancel;
            string? selectedPath = null;
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    result = dialog.ShowDialog(this);
                    selectedPath = dialog.SelectedPath;
                }));
            }
            else
            {
                result = dialog.ShowDialog(this);
                selectedPath = dialog.SelectedPath;
            }

            if (result != DialogResult.OK || selectedPath is null)
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "project.avatar-export.start.response",
                    new ProjectAvatarExportResponseDto(false, null, "Export cancelled"),
                    correlationId: envelope.MessageId);
                return;
            }

            // package
            var packager = new AvatarPackager();
            string? avatarJsPath = null;
            var avatarDistFolder = WebEditorAppLocator.TryGetAvatarDistFolderPath();
            if (avatarDistFolder is not null)
            {
                var fullPath = Path.Combine(avatarDistFolder, "comic-avatar.iife.js");
                if (File.Exists(fullPath)) avatarJsPath = fullPath;
            }

            // collect animation file entries
            var animationFileEntries = new List<AnimationFileEntry>();
            if (command.AnimationAssetIds is { Length: > 0 })
            {
                var nameSet = new HashSet<string>(command.AnimationAssetIds);
                foreach (var item in catalog)
                {
                    if (!nameSet.Contains(item.AssetId.ToString())) continue;
                    var assetPath = ResolveAssetBinaryPath(project.RootDirectory, item.PrimaryFilePath, item.OptimizedFilePath);
                    if (assetPath is { } && File.Exists(assetPath))
                    {
                        var destName = SanitizeFileName(item.AssetId.ToString()) + GetExtension(assetPath);
                        animationFileEntries.Add(new AnimationFileEntry(assetPath, destName));
                    }
                }
                // also check global animations
                var found = new HashSet<string>(animationFileEntries.Select(f => Path.GetFileNameWithoutExtension(f.DestinationFileName)));
                foreach (var item in globalCatalog)
                {
                    var guid = item.AssetId.ToString();
                    if (!nameSet.Contains(guid) || found.Contains(guid)) continue;
                    var assetPath = ResolveGlobalAssetBinaryPath(item);
                    if (assetPath is { } && File.Exists(assetPath))
                    {
                        var destName = SanitizeFileName(guid) + GetExtension(assetPath);
                        animationFileEntries.Add(new AnimationFileEntry(assetPath, destName));
                    }
                }
            }

            var outDir = await packager.PackageAsync(selectedPath, command.ConfigJson, vrmPath, avatarJsPath, animationFileEntries);

            // open folder
            try { Process.Start("explorer.exe", outDir); } catch { }

            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.avatar-export.start.response",
                new ProjectAvatarExportResponseDto(true, outDir),
                correlationId: envelope.MessageId);
        }
        catch (Exception ex)
        {
            try
            {
                await _bridge.SendAsync(
                    BridgeMessageKind.Response,
                    "project.avatar-export.start.response",
                    new ProjectAvatarExportResponseDto(false, null, ex.Message),
                    correlationId: envelope.MessageId);
            }
            catch
            {
                // Bridge send failing means the WebView host is already gone; nothing more we can do.
            }
        }
    }

    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sanitized = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        return sanitized.Length > 100 ? sanitized[..100] : sanitized;
    }

    private static string GetExtension(string filePath)
    {
        var ext = Path.GetExtension(filePath);
        return string.IsNullOrEmpty(ext) ? ".vrma" : ext;
    }

        /// <summary>
    /// Handles scene light settings update async.
    /// </summary>
    private async Task HandleSceneLightSettingsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneLightSettingsUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateLightSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new SceneLightSettingsDocument(
                command.LightSettings.ColorHex,
                command.LightSettings.Intensity,
                command.LightSettings.Range,
                command.LightSettings.CastShadows,
                ParseSceneLightEffectPreset(command.LightSettings.EffectPreset),
                command.LightSettings.AnimationPreset,
                command.LightSettings.AnimationSpeed ?? 1f,
                command.LightSettings.ShowBeam ?? false,
                command.LightSettings.BeamOpacity ?? 0.25f));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.light-settings.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "light-settings-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene virtual camera settings update async.
    /// </summary>
    private async Task HandleSceneVirtualCameraSettingsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeVirtualCameraUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateVirtualCameraSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new SceneVirtualCameraSettingsDocument(
                command.VirtualCameraSettings.FieldOfView,
                command.VirtualCameraSettings.NearClipPlane,
                command.VirtualCameraSettings.FarClipPlane,
                command.VirtualCameraSettings.DepthOfFieldEnabled,
                command.VirtualCameraSettings.FocusDistance,
                command.VirtualCameraSettings.Aperture,
                command.VirtualCameraSettings.BackgroundColorHex));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.virtual-camera.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "virtual-camera-settings-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene node emitter update async.
    /// </summary>
    private async Task HandleSceneNodeEmitterUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeEmitterUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateEmitterSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new SceneEmitterSettingsDocument(
                command.EmitterSettings.Enabled,
                command.EmitterSettings.Mode,
                command.EmitterSettings.Shape,
                command.EmitterSettings.Pattern,
                command.EmitterSettings.PayloadType,
                command.EmitterSettings.PayloadSourceId,
                command.EmitterSettings.PayloadSourceName,
                command.EmitterSettings.EmissionRate,
                command.EmitterSettings.BurstCount,
                command.EmitterSettings.MaxAliveCount,
                command.EmitterSettings.SpeedMin,
                command.EmitterSettings.SpeedMax,
                command.EmitterSettings.SpreadAngleDeg,
                command.EmitterSettings.LifetimeMinSeconds,
                command.EmitterSettings.LifetimeMaxSeconds,
                command.EmitterSettings.GravityMode,
                command.EmitterSettings.GravityScale,
                command.EmitterSettings.CollisionMode,
                command.EmitterSettings.DebugDrawShape));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.emitter.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-emitter-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene node water surface update async.
    /// </summary>
    private async Task HandleSceneNodeWaterSurfaceUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeWaterSurfaceUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateWaterSurfaceSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new SceneWaterSurfaceSettingsDocument(
                command.WaterSurfaceSettings.ColorHex,
                command.WaterSurfaceSettings.Opacity,
                command.WaterSurfaceSettings.Width,
                command.WaterSurfaceSettings.Depth,
                command.WaterSurfaceSettings.WaveHeight,
                command.WaterSurfaceSettings.WaveSpeed,
                command.WaterSurfaceSettings.FoamAmount,
                command.WaterSurfaceSettings.DebugDrawBounds));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.water-surface.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-water-surface-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene node audio emitter update async.
    /// </summary>
    private async Task HandleSceneNodeAudioEmitterUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeAudioEmitterUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateAudioEmitterSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new SceneAudioEmitterSettingsDocument(
                command.AudioEmitterSettings.Enabled,
                command.AudioEmitterSettings.AudioAssetId,
                command.AudioEmitterSettings.AudioAssetName,
                command.AudioEmitterSettings.Volume,
                command.AudioEmitterSettings.Loop,
                command.AudioEmitterSettings.MinDistance,
                command.AudioEmitterSettings.MaxDistance,
                command.AudioEmitterSettings.RolloffMode,
                command.AudioEmitterSettings.TargetMode,
                command.AudioEmitterSettings.AutoPlay,
                command.AudioEmitterSettings.DebugDrawRange));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.audio-emitter.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-audio-emitter-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene node sprite2d update async.
    /// </summary>
    private async Task HandleSceneNodeSprite2DUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeSprite2DUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateSprite2DSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new SceneSprite2DSettingsDocument(
                command.Sprite2DSettings.InitialAnimation,
                command.Sprite2DSettings.Billboard3D ?? true,
                command.Sprite2DSettings.FlipX ?? false,
                command.Sprite2DSettings.AutoFlipByDirection ?? false,
                command.Sprite2DSettings.StateMachineEnabled ?? true,
                command.Sprite2DSettings.StateMachineInitialState,
                MapSpriteStateValueDocumentMap(command.Sprite2DSettings.StateMachineParams)));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.sprite2d.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-sprite2d-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene node exploration starter point update async.
    /// </summary>
    private async Task HandleSceneNodeExplorationStarterPointUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeExplorationStarterPointUpdateCommandDto>(envelope);
        var s = command.ExplorationStarterPointSettings;
        if (!Enum.TryParse<ExplorationControllerMode>(s.ControllerMode, out var controllerMode))
            controllerMode = ExplorationControllerMode.FirstPerson;
        await _editorSessionFacade.UpdateExplorationStarterPointSettingsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            new ExplorationStarterPointSettingsDocument(
                controllerMode.ToString(),
                s.MoveSpeed,
                s.TurnSpeed,
                s.LookSensitivity,
                s.GravityEnabled,
                s.JumpEnabled,
                s.AllowMouseLook,
                s.AllowArrowMovement,
                s.AllowPointerLock,
                s.MoveForwardKey,
                s.MoveBackwardKey,
                s.MoveLeftKey,
                s.MoveRightKey));
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.exploration-starter-point.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-exploration-starter-point-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene composition update async.
    /// </summary>
    private async Task HandleSceneCompositionUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCompositionUpdateCommandDto>(envelope);

        await _editorSessionFacade.UpdateSceneCompositionAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            new SceneCompositionDocument(
                command.Composition.Zoom,
                command.Composition.Rotation,
                command.Composition.Height,
                command.Composition.Distance,
                command.Composition.Perspective,
                ParseProjectionMode(command.Composition.ProjectionMode),
                ParseBackgroundFitMode(command.Composition.BackgroundFitMode),
                ParseOptionalAssetId(command.Composition.BackgroundAssetId),
                ParseOptionalAssetId(command.Composition.BackgroundMusicAssetId),
                command.Composition.BackgroundMusicVolume,
                command.Composition.BackgroundMusicLoop,
                ParsePresentationMode(command.Composition.PresentationMode),
                command.Composition.TargetX,
                command.Composition.TargetY,
                command.Composition.TargetZ,
                ParseCameraMotionPreset(command.Composition.MotionPreset),
                ParseOptionalSceneNodeId(command.Composition.MotionTargetNodeId),
                command.Composition.MotionDurationSeconds,
                command.Composition.PathTransitionSeconds,
                command.Composition.PathKeyframes.Select(kf => new ScenePathKeyframeDocument(kf.X, kf.Y, kf.Z)).ToList(),
                new SceneTimelineDocument(
                    command.Composition.Timeline.DurationSeconds,
                    command.Composition.Timeline.Clips.Select(c => new SceneTimelineClipDocument(c.ClipId, c.Type, c.TargetKind, c.TargetId, c.TargetName, c.StartSeconds, c.EndSeconds, c.Color, c.AssetId, c.SpeechBubbleType, c.BackgroundAssetId, c.BackgroundName, c.BackgroundAssetName, c.EffectTargetNodeId, c.TransitionType, c.EffectProperty, c.FromValue, c.ToValue, c.Easing, c.BlendMode, c.TemplateId, c.TemplateParameters?.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value, StringComparer.OrdinalIgnoreCase) ?? new(StringComparer.OrdinalIgnoreCase), c.Channel, c.Intensity, c.IntensityChannels == null ? null : new SceneTimelineIntensityChannelsDocument(c.IntensityChannels.Light, c.IntensityChannels.Sound, c.IntensityChannels.Effect)) { TriggerStartType = c.TriggerStartType, TriggerDelaySeconds = c.TriggerDelaySeconds }).ToList(),
                    command.Composition.Timeline.EditorPixelsPerSecond),
                command.Composition.RuntimeVariables?.Select(runtimeVariable => new RuntimeVariableDocument(runtimeVariable.Name, runtimeVariable.DefaultValue)).ToList() ?? [],
                command.Composition.RuntimeScripts?.Select(script => new RuntimeScriptDocument(script.Name, script.Description, script.Source)).ToList() ?? [],
                command.Composition.IsReusableTemplate,
                command.Composition.ReusableTemplateName,
                null,
                command.Composition.SkySettings is null ? null : new SceneSkySettingsDocument(
                    command.Composition.SkySettings.Enabled,
                    command.Composition.SkySettings.Preset,
                    command.Composition.SkySettings.TopColorHex,
                    command.Composition.SkySettings.HorizonColorHex,
                    command.Composition.SkySettings.SunEnabled,
                    command.Composition.SkySettings.SunElevationDeg,
                    command.Composition.SkySettings.SunAzimuthDeg,
                    command.Composition.SkySettings.SunColorHex,
                    command.Composition.SkySettings.CloudsEnabled,
                    command.Composition.SkySettings.CloudCoverage,
                    command.Composition.SkySettings.CloudSpeed,
                    command.Composition.SkySettings.StarsEnabled,
                    command.Composition.SkySettings.StarDensity,
                    command.Composition.SkySettings.AffectLighting),
                command.Composition.LightingSettings is null ? null : new SceneLightingSettingsDocument(
                    command.Composition.LightingSettings.AmbientIntensity,
                    command.Composition.LightingSettings.HemisphereIntensity,
                    command.Composition.LightingSettings.DirectionalIntensity,
                    command.Composition.LightingSettings.Exposure),
                command.Composition.ConstructionModeJson,
                command.Composition.BrickModeJson));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.composition.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "composition-updated",
            envelope.MessageId);
    }

        /// <summary>
    /// Handles scene character pose apply async.
    /// </summary>
    private async Task HandleSceneCharacterPoseApplyAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCharacterPoseApplyCommandDto>(envelope);

        await _editorSessionFacade.ApplyPoseAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.CharacterNodeId),
            ParseOptionalAssetId(command.PoseId));

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.character.pose.apply.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "pose-applied",
            envelope.MessageId);
    }
}
