/*
 * Handles editor requests that arrive as bridge envelopes from the WebView: avatar config updates,
 * avatar package export, scene settings for individual nodes, whole-scene composition, and
 * character poses. Each handler reads a typed payload with GetRequiredPayload, turns its string
 * IDs into typed IDs, and awaits one _editorSessionFacade call. It then sends a Response whose
 * correlationId is the envelope's MessageId. Scene handlers also call PublishSceneChangedAsync
 * with a reason string, after the response is sent. Only the avatar export handler catches
 * exceptions and turns them into a failure response; the other handlers let failures propagate and
 * send no response themselves.
 */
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
using Vector3Value = MeldeTro.Domain.Common.Mathematics.Vector3Value;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Assets;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Infrastructure.Exporting;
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
    /// Stores the avatar config as JSON text. The success response is sent only after the facade
    /// update has completed, so a failed update never produces a "true" response from this method.
    /// </summary>
    private async Task HandleProjectAvatarConfigUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var cmd = GetRequiredPayload<ProjectAvatarConfigUpdateCommandDto>(envelope);
        // The payload's Config object is re-serialized with default System.Text.Json options, so
        // the facade receives that text rather than the envelope's original JSON.
        var configJson = JsonSerializer.Serialize(cmd.Config);
        await _editorSessionFacade.UpdateAvatarConfigJsonAsync(ParseProjectId(cmd.ProjectId), configJson);
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.avatar-config.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Export runs in this order: resolve the VRM file, ask for a target folder, find the optional
    /// avatar script, collect animation files, package them, then open the folder. A missing VRM
    /// and a cancelled dialog each end early with a failure response. Any exception thrown inside
    /// the try is reported as a failure carrying the exception message.
    /// </summary>
    private async Task HandleProjectAvatarExportStartAsync(BridgeMessageEnvelope envelope)
    {
        // This line sits outside the try, so a payload that cannot be read escapes this handler
        // instead of producing a failure response.
        var command = GetRequiredPayload<ProjectAvatarExportCommandDto>(envelope);
        try
        {
            var projectId = ParseProjectId(command.ProjectId);
            // Project lookup failures happen inside the try, so they are reported to the editor as
            // a failed export.
            var project = EnsureActiveProject(projectId);

            // The project catalog is fetched once here and reused later for the animation lookup.
            var catalog = await _editorSessionFacade.GetAssetsCatalogAsync(null, null, null);
            var globalCatalog = _globalModelLibrary.GetCatalog();

            // find VRM binary path
            string? vrmPath = null;
            // If VrmAssetId is not a GUID, vrmPath stays null and the request fails with "VRM
            // asset not found".
            if (Guid.TryParse(command.VrmAssetId, out var assetGuid))
            {
                var assetId = new AssetId(assetGuid);
                var projectAsset = catalog.FirstOrDefault(entry => entry.AssetId == assetId);
                // The project catalog takes precedence. The global model library is searched only
                // when the project has no entry with this ID.
                var globalAsset = projectAsset is null
                    ? globalCatalog.FirstOrDefault(entry => entry.AssetId == assetId)
                    : null;
                if (projectAsset is not null)
                {
                    vrmPath = ResolveAssetBinaryPath(project.RootDirectory, projectAsset.PrimaryFilePath, projectAsset.OptimizedFilePath, null);
                }
                else if (globalAsset is not null)
                {
                    vrmPath = ResolveGlobalAssetBinaryPath(globalAsset, null);
                }
            }
            // A resolved path is also checked on disk, because a catalog entry can point to a file
            // that no longer exists.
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
            // Both values are captured by the lambda below, so they need initial values. The
            // dialog always assigns them before the check that follows.
            var result = DialogResult.Cancel;
            string? selectedPath = null;
            // The handler may be running off the UI thread, and a modal dialog has to be shown on
            // that thread. Invoke runs the dialog there and blocks until it closes, so result and
            // selectedPath are set before they are read.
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

            // Closing or cancelling the dialog ends the export without packaging anything.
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
            // The avatar runtime script is optional. If the dist folder or the
            // comic-avatar.iife.js file is missing, avatarJsPath stays null and is passed to the
            // packager as null.
            var avatarDistFolder = WebEditorAppLocator.TryGetAvatarDistFolderPath();
            if (avatarDistFolder is not null)
            {
                var fullPath = Path.Combine(avatarDistFolder, "comic-avatar.iife.js");
                if (File.Exists(fullPath)) avatarJsPath = fullPath;
            }

            // collect animation file entries
            var animationFileEntries = new List<AnimationFileEntry>();
            // Animations are collected only when the ID array is non-null and non-empty; otherwise
            // the packager receives an empty list.
            if (command.AnimationAssetIds is { Length: > 0 })
            {
                // IDs are matched against AssetId.ToString() with the set's default case-sensitive
                // comparer. A requested ID written in a different case or format does not match
                // and is skipped without an error.
                var nameSet = new HashSet<string>(command.AnimationAssetIds);
                foreach (var item in catalog)
                {
                    // Catalog entries that were not requested are skipped. Requested entries whose
                    // file cannot be resolved or found on disk are also dropped silently.
                    if (!nameSet.Contains(item.AssetId.ToString())) continue;
                    var assetPath = ResolveAssetBinaryPath(project.RootDirectory, item.PrimaryFilePath, item.OptimizedFilePath, null);
                    if (assetPath is { } && File.Exists(assetPath))
                    {
                        // The packaged name is the sanitized asset ID plus the source file's
                        // extension. For example, a source path ending in "walk.fbx" keeps ".fbx",
                        // and a path with no extension becomes ".vrma".
                        var destName = SanitizeFileName(item.AssetId.ToString()) + GetExtension(assetPath);
                        animationFileEntries.Add(new AnimationFileEntry(assetPath, destName));
                    }
                }
                // also check global animations
                var found = new HashSet<string>(animationFileEntries.Select(f => Path.GetFileNameWithoutExtension(f.DestinationFileName)));
                foreach (var item in globalCatalog)
                {
                    var guid = item.AssetId.ToString();
                    // The global library only adds IDs that the project catalog did not already
                    // supply, so the project copy of an animation takes precedence.
                    if (!nameSet.Contains(guid) || found.Contains(guid)) continue;
                    var assetPath = ResolveGlobalAssetBinaryPath(item, null);
                    if (assetPath is { } && File.Exists(assetPath))
                    {
                        var destName = SanitizeFileName(guid) + GetExtension(assetPath);
                        animationFileEntries.Add(new AnimationFileEntry(assetPath, destName));
                    }
                }
            }

            // Returns the folder the package was written to. That folder is opened and sent back
            // to the editor.
            var outDir = await packager.PackageAsync(selectedPath, command.ConfigJson, vrmPath, avatarJsPath, animationFileEntries);

            // open folder
            try { Process.Start("explorer.exe", outDir); } catch { }

            // The success response includes the output folder path.
            await _bridge.SendAsync(
                BridgeMessageKind.Response,
                "project.avatar-export.start.response",
                new ProjectAvatarExportResponseDto(true, outDir),
                correlationId: envelope.MessageId);
        }
        catch (Exception ex)
        {
            // Sending the failure response can itself throw. It gets its own catch so no exception
            // escapes the handler.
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

    /// <summary>
    /// Replaces every character that Path.GetInvalidFileNameChars reports with an underscore, then
    /// keeps at most the first 100 characters. For example, on Windows "a/b:c" becomes "a_b_c". An
    /// empty name stays empty.
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sanitized = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        return sanitized.Length > 100 ? sanitized[..100] : sanitized;
    }

    /// <summary>
    /// Path.GetExtension includes the leading dot. A path with no extension falls back to ".vrma",
    /// so every packaged animation file gets an extension.
    /// </summary>
    private static string GetExtension(string filePath)
    {
        var ext = Path.GetExtension(filePath);
        return string.IsNullOrEmpty(ext) ? ".vrma" : ext;
    }

    /// <summary>
    /// Light settings keep the incoming values except for three optional fields, which get defaults
    /// when the payload omits them: AnimationSpeed 1, ShowBeam false and BeamOpacity 0.25.
    /// EffectPreset goes through ParseSceneLightEffectPreset rather than being passed as text.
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

        // The response is sent before the scene-changed notification. Both carry the request's
        // MessageId.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.light-settings.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        // The reason string identifies the kind of change for whatever handles scene-changed
        // notifications.
        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "light-settings-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Camera settings are passed through exactly as received. The only conversion is parsing the
    /// four IDs; no defaults are applied.
    /// </summary>
    private async Task HandleSceneVirtualCameraSettingsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeVirtualCameraUpdateCommandDto>(envelope);

        // Document constructors are filled by position. Swapping two arguments of the same type
        // would still compile but store values in the wrong fields.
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
    /// Emitter settings are copied field by field in constructor order, with no defaults or
    /// validation here. Mode, shape, pattern and similar fields are passed in whatever form the DTO
    /// holds them.
    /// </summary>
    private async Task HandleSceneNodeEmitterUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeEmitterUpdateCommandDto>(envelope);

        // Nineteen positional arguments: their order must match SceneEmitterSettingsDocument's
        // parameters exactly.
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
    /// Water surface settings are copied as received, with no clamping or defaults. Any range rules
    /// for opacity or wave values are left to the document or the facade.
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
    /// Unlike the composition handler, AudioAssetId is passed through as received instead of being
    /// parsed into an AssetId.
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
    /// Optional sprite flags get defaults when missing: Billboard3D true, FlipX false,
    /// AutoFlipByDirection false and StateMachineEnabled true. The state machine parameters are
    /// converted by MapSpriteStateValueDocumentMap.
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
    /// The controller mode string is parsed case-sensitively into the enum. A null or unrecognized
    /// value falls back to FirstPerson. The parsed value is then stored as its enum name, so the
    /// document only ever receives a name the enum accepts.
    /// </summary>
    private async Task HandleSceneNodeExplorationStarterPointUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeExplorationStarterPointUpdateCommandDto>(envelope);
        var s = command.ExplorationStarterPointSettings;
        // Enum.TryParse also accepts numeric strings. For example, "0" is stored as the name of
        // the member with value 0, or as "0" if no member has that value.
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
        // The response carries only a success flag. Settings that were normalized here, such as
        // the controller mode, are not echoed back.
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
    /// Replaces the panel's whole scene composition in one facade call. This covers camera framing,
    /// background and music, path keyframes, the timeline with all of its clips, runtime variables
    /// and scripts, sky, lighting, and the construction and brick JSON. Every nested DTO is mapped
    /// into its domain document here, so a field added to a document constructor has to be added to
    /// this mapping too.
    /// </summary>
    private async Task HandleSceneCompositionUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneCompositionUpdateCommandDto>(envelope);

        // Defaults apply where clip fields are missing, for example a 0.8s camera cut,
        // PathRepeatCount 1, 90 degrees of auto-transform speed with a 23.4 degree Z tilt, and
        // 0.5s rig crossfade. Rig, variable, script and action enum names are parsed
        // case-insensitively; unknown names fall back to Cut, Number, or the enum's default.
        // Missing variable, script and action lists become empty lists. PathKeyframes, Clips,
        // PoseBoneAdjustments and TextSpeechMouthCues are enumerated directly, so the payload must
        // supply them, even if empty.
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
                command.Composition.PathKeyframes.Select(kf => new ScenePathKeyframeDocument(kf.KeyframeId, kf.Name, kf.Zoom, kf.Rotation, kf.Height, kf.Distance, kf.Perspective, kf.TargetX, kf.TargetY, kf.TargetZ, kf.HoldDurationSeconds, kf.CaptionTitle, kf.CaptionText, ParseScenePathTextStyle(kf.CaptionStyle), ParseOptionalSceneNodeId(kf.CaptionTargetNodeId), kf.CaptionSpeechEnabled, kf.CaptionSpeechRate, kf.CaptionSpeechPitch, kf.CaptionSpeechVoiceName)).ToList(),
                new SceneTimelineDocument(
                    command.Composition.Timeline.DurationSeconds,
                    command.Composition.Timeline.Clips.Select(c => new SceneTimelineClipDocument(c.ClipId, c.Name, ParseSceneTimelineClipType(c.ClipType), c.StartTimeSeconds, c.DurationSeconds, ParseSceneTimelineEasing(c.Easing), ParseOptionalSceneNodeId(c.TargetNodeId),
                        c.CameraStart is { } cs ? new SceneTimelineCameraFrameDocument(cs.Zoom, cs.Rotation, cs.Height, cs.Distance, cs.Perspective, cs.TargetX, cs.TargetY, cs.TargetZ) : null,
                        c.CameraEnd is { } ce ? new SceneTimelineCameraFrameDocument(ce.Zoom, ce.Rotation, ce.Height, ce.Distance, ce.Perspective, ce.TargetX, ce.TargetY, ce.TargetZ) : null,
                        c.TransformStart is null ? null : MapTransform(c.TransformStart), c.TransformEnd is null ? null : MapTransform(c.TransformEnd), c.Visible, ParseOptionalAssetId(c.PoseAssetId), c.PoseBoneAdjustments.Select(a => new PoseBoneAdjustmentDocument(a.BoneName, a.RotationX, a.RotationY, a.RotationZ)).ToList(), c.ExpressionKey,
                        ParseOptionalAssetId(c.AnimationAssetId), c.AnimationStartNormalizedTime, c.AnimationSpeed, c.AnimationRepeatCount, c.AnimationLoop, c.AnimationPlaying, ParseOptionalAssetId(c.AudioAssetId), c.AudioVolume, c.AudioLoop,
                        ParseOptionalAssetId(c.ImageAssetId), c.ImageScreenX, c.ImageScreenY, c.ImageWidth, c.ImageOpacity, c.ImageLayerOrder, c.LightColorHex, c.LightIntensity, c.LightDarkness, c.LightEffect, c.LightEffectSpeed,
                        c.TextTitle, c.TextBody, ParseScenePathTextStyle(c.TextStyle), c.TextFontFamily, c.TextFontSize, c.TextContainerWidth, c.TextBackgroundColor, c.TextColor, ParseOptionalSceneNodeId(c.TextTargetNodeId), c.TextScreenX, c.TextScreenY, c.TextTailX, c.TextAnchorOffsetX, c.TextAnchorOffsetY, c.TextAlign, c.TextVerticalAlign,
                        c.TextSpeechEnabled, c.TextSpeechRate, c.TextSpeechPitch, c.TextSpeechVoiceName, c.TextSpeechAudioBase64, c.TextSpeechAudioContentType, c.TextSpeechAudioFileName, c.TextSpeechAudioDurationSeconds, c.TextSpeechAudioSignature, c.TextSpeechMouthCues.Select(cue => new SceneTimelineMouthCueDocument(cue.StartSeconds, cue.EndSeconds, cue.Value)).ToList(),
                        c.TextRevealMode, ParseSceneTimelineCameraCutMode(c.CameraCutMode), c.CameraCutTransitionSeconds ?? 0.8f, c.HighlightMode, c.HighlightColorHex, c.HighlightIntensity ?? 0f, c.CutawayMode, c.CutawayOpacityStart, c.CutawayOpacityEnd, c.CutawayClipPlaneNormal is { } normal ? new Vector3Value(normal.X, normal.Y, normal.Z) : null, c.CutawayClipPlanePositionStart, c.CutawayClipPlanePositionEnd,
                        c.PathRepeatCount ?? 1, c.PathDirection, c.PathStartNormalized ?? 0f, c.PathAlignModeOverride, c.PathVisible, c.AutoTransformSpeedDeg ?? 90f, c.AutoTransformAxisTiltX ?? 0f, c.AutoTransformAxisTiltZ ?? 23.4f, c.AutoTransformRepeatCount ?? 1, c.AutoTransformPersistent ?? false, c.AutoTransformDriftX ?? 0f, c.AutoTransformDriftY ?? 0f, c.AutoTransformScaleAmplitude ?? 0f,
                        c.CameraFollowSmoothing, c.CameraFollowOffset is { } offset ? new Vector3Value(offset.X, offset.Y, offset.Z) : null,
                        c.ChoiceTitle, InteractiveChoiceDtoMapping.ToDomainOptions(c.ChoiceOptions), InteractiveChoiceDtoMapping.ToDomainStyle(c.ChoiceStyle), InteractiveChoiceDtoMapping.ToDomainInputMode(c.ChoiceInputMode), c.ChoiceTextInputPlaceholder, c.ChoiceTextInputValidationExpression, c.ChoiceTextInputResultVariableKey, c.ChoiceTextInputSubmitLabel,
                        c.ScriptId, c.ScriptEventMode, ParseOptionalAssetId(c.VideoAssetId), c.VideoLoop ?? true, c.VideoMuted ?? false, c.VisibilityOpacityStart ?? 1f, c.VisibilityOpacityEnd ?? 0f, c.VisibilityPersistent ?? true,
                        c.SpriteAnimationName, c.SpriteFlipX ?? false, c.SpriteAutoFlipByDirection, c.SpriteStateName, c.SpriteFacingPolicy,
                        c.CapturedPoseId, c.CapturedPoseBoneRotations?.Select(r => new PoseBoneRotationDocument(r.BoneName, r.QuaternionX, r.QuaternionY, r.QuaternionZ, r.QuaternionW)).ToList(), c.CapturedPoseBlendshapeWeights?.Select(w => new PoseBlendshapeWeightDocument(w.ShapeName, w.Weight)).ToList(), c.ExpressionIntensity ?? 1f, c.ExpressionTransitionSeconds ?? 0.25f,
                        c.CameraRigShots?.Select(shot => new CameraRigShot(shot.ShotId, shot.Name, shot.StartNormalized, shot.EndNormalized, shot.FieldOfViewOverride, shot.FocusDistanceOverride, shot.LookAtTargetNodeId, Enum.TryParse<CameraRigTransitionMode>(shot.TransitionMode, true, out var transition) ? transition : CameraRigTransitionMode.Cut, shot.TransitionSeconds)).ToList(), c.CameraRigPlaybackMode, c.CameraRigCrossfadeSeconds ?? 0.5f, c.BeatGroupId)).ToList(),
                    command.Composition.Timeline.EditorPixelsPerSecond),
                command.Composition.RuntimeVariables?.Select(runtimeVariable => new RuntimeVariableDocument(runtimeVariable.Key, Enum.TryParse<RuntimeVariableType>(runtimeVariable.Type, true, out var type) ? type : RuntimeVariableType.Number, runtimeVariable.NumberValue, runtimeVariable.StringValue, runtimeVariable.BooleanValue, runtimeVariable.Description)).ToList() ?? [],
                command.Composition.RuntimeScripts?.Select(script => new RuntimeScriptDocument(script.ScriptId, script.Name, script.IsEnabled, Enum.TryParse<RuntimeScriptTrigger>(script.Trigger, true, out var trigger) ? trigger : default, script.TargetSensorId ?? string.Empty,
                    (script.Actions ?? []).Select(a => new RuntimeScriptActionDocument(Enum.TryParse<RuntimeScriptActionType>(a.Type, true, out var actionType) ? actionType : default, a.VariableKey, a.NumberValue, a.StringValue, a.BooleanValue, a.TargetNodeId, a.TimeSeconds, a.Message, a.OverlayId, a.AssetId, a.ColorHex, a.Intensity, a.Darkness, a.Volume, a.Loop, a.Space, a.X, a.Y, a.Z, a.ParentNodeId, a.DurationSeconds, a.Easing, a.LookAtContinuous, a.LookAtAxisLock)).ToList(), script.OwnerNodeId)).ToList() ?? [],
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

        // Success is reported only after the whole composition has been mapped and stored. An
        // exception during mapping sends no response from this method.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.composition.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        // Listeners receive "composition-updated" for any part of this update, whether it touched
        // the camera, the timeline or the sky.
        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "composition-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Applies a pose to one character node. The node ID is required, while the pose ID goes
    /// through ParseOptionalAssetId. A scene-changed notification follows the response.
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
