/*
 * Applies editor edits to an in-memory project session: scene composition, per-node pose,
 * expression, animation and bone adjustments, and page layout, creation and renaming. Each public
 * method checks cancellation first, then resolves its target through the class's lookup helpers
 * (GetRequiredSession, GetRequiredScene, GetRequiredPage). It validates only what this file
 * checks, applies one mutation to the domain object, and then calls TouchProject. All work runs
 * synchronously, so every method hands back an already completed task, or Task.FromResult for the
 * new page id.
 */
using System.Security.Cryptography;
using System.Text.Json;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Poses;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
{
    /// <summary>
    /// Rebuilds the panel scene's whole composition from the incoming document and hands the scene
    /// one finished SceneComposition rather than editing it field by field. Nested path keyframes,
    /// timeline clips, runtime variables, scripts and script actions are projected into domain
    /// objects and materialised with ToList, so the result holds no lazy queries over the document.
    /// </summary>
    public Task UpdateSceneCompositionAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneCompositionDocument composition,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here, before lookup and mapping; once past this line the
        // update runs to completion.
        cancellationToken.ThrowIfCancellationRequested();

        // The scene is resolved before any mapping, so the large projection below runs only after
        // the lookup has returned.
        var scene = GetRequiredScene(projectId, pageId, panelId);
        // Arguments are positional, so their order must match SceneComposition's constructor
        // exactly; swapping two same-typed values such as Height and Distance still compiles.
        // Separate TargetX/Y/Z fields are packed into Vector3Value. A null CameraStart or
        // CameraEnd stays null, a null ImageLayerOrder becomes 0, and a null CameraFollowSmoothing
        // becomes 0.5. Captured pose rotations and blendshape weights use ?. and so stay null when
        // absent. PoseBoneAdjustments, TextSpeechMouthCues, PathKeyframes, Timeline.Clips,
        // RuntimeVariables, RuntimeScripts and each script's Actions are passed straight to
        // Select, which throws ArgumentNullException on null, so they must be non-null, though
        // they may be empty.
        var sceneComposition = new SceneComposition(
            composition.Zoom,
            composition.Rotation,
            composition.Height,
            composition.Distance,
            composition.Perspective,
            composition.ProjectionMode,
            composition.BackgroundFitMode,
            composition.BackgroundAssetId,
            composition.BackgroundMusicAssetId,
            composition.BackgroundMusicVolume,
            composition.BackgroundMusicLoop,
            new Vector3Value(composition.TargetX, composition.TargetY, composition.TargetZ),
            composition.PresentationMode,
            composition.MotionPreset,
            composition.MotionTargetNodeId,
            composition.MotionDurationSeconds,
            composition.PathTransitionSeconds,
            composition.PathKeyframes
                .Select(keyframe => new ScenePathKeyframe(
                    keyframe.KeyframeId,
                    keyframe.Name,
                    keyframe.Zoom,
                    keyframe.Rotation,
                    keyframe.Height,
                    keyframe.Distance,
                    keyframe.Perspective,
                    new Vector3Value(keyframe.TargetX, keyframe.TargetY, keyframe.TargetZ),
                    keyframe.HoldDurationSeconds,
                    keyframe.CaptionTitle,
                    keyframe.CaptionText,
                    keyframe.CaptionStyle,
                    keyframe.CaptionTargetNodeId,
                    keyframe.CaptionSpeechEnabled,
                    keyframe.CaptionSpeechRate,
                    keyframe.CaptionSpeechPitch,
                    keyframe.CaptionSpeechVoiceName))
                .ToList(),
            new SceneTimeline(
                composition.Timeline.DurationSeconds,
                composition.Timeline.Clips
                    .Select(clip => new SceneTimelineClip(
                        clip.ClipId,
                        clip.Name,
                        clip.ClipType,
                        clip.StartTimeSeconds,
                        clip.DurationSeconds,
                        clip.Easing,
                        clip.TargetNodeId,
                        clip.CameraStart is null
                            ? null
                            : new SceneTimelineCameraFrame(
                                clip.CameraStart.Zoom,
                                clip.CameraStart.Rotation,
                                clip.CameraStart.Height,
                                clip.CameraStart.Distance,
                                clip.CameraStart.Perspective,
                                new Vector3Value(clip.CameraStart.TargetX, clip.CameraStart.TargetY, clip.CameraStart.TargetZ)),
                        clip.CameraEnd is null
                            ? null
                            : new SceneTimelineCameraFrame(
                                clip.CameraEnd.Zoom,
                                clip.CameraEnd.Rotation,
                                clip.CameraEnd.Height,
                                clip.CameraEnd.Distance,
                                clip.CameraEnd.Perspective,
                                new Vector3Value(clip.CameraEnd.TargetX, clip.CameraEnd.TargetY, clip.CameraEnd.TargetZ)),
                        MapOptionalTransform(clip.TransformStart),
                        MapOptionalTransform(clip.TransformEnd),
                        clip.Visible,
                        clip.PoseAssetId,
                        clip.PoseBoneAdjustments
                            .Select(adjustment => new PoseBoneAdjustment(
                                adjustment.BoneName,
                                adjustment.RotationX,
                                adjustment.RotationY,
                                adjustment.RotationZ))
                            .ToList(),
                        clip.ExpressionKey,
                        clip.AnimationAssetId,
                        clip.AnimationStartNormalizedTime,
                        clip.AnimationSpeed,
                        clip.AnimationRepeatCount,
                        clip.AnimationLoop,
                        clip.AnimationPlaying,
                        clip.AudioAssetId,
                        clip.AudioVolume,
                        clip.AudioLoop,
                        clip.ImageAssetId,
                        clip.ImageScreenX,
                        clip.ImageScreenY,
                        clip.ImageWidth,
                        clip.ImageOpacity,
                        clip.ImageLayerOrder ?? 0,
                        clip.LightColorHex,
                        clip.LightIntensity,
                        clip.LightDarkness,
                        clip.LightEffect,
                        clip.LightEffectSpeed,
                        clip.TextTitle,
                        clip.TextBody,
                        clip.TextStyle,
                        clip.TextFontFamily,
                        clip.TextFontSize,
                        clip.TextContainerWidth,
                        clip.TextBackgroundColor,
                        clip.TextColor,
                        clip.TextTargetNodeId,
                        clip.TextScreenX,
                        clip.TextScreenY,
                        clip.TextTailX,
                        clip.TextAnchorOffsetX,
                        clip.TextAnchorOffsetY,
                        clip.TextAlign,
                        clip.TextVerticalAlign,
                        clip.TextSpeechEnabled,
                        clip.TextSpeechRate,
                        clip.TextSpeechPitch,
                        clip.TextSpeechVoiceName,
                        clip.TextSpeechAudioBase64,
                        clip.TextSpeechAudioContentType,
                        clip.TextSpeechAudioFileName,
                        clip.TextSpeechAudioDurationSeconds,
                        clip.TextSpeechAudioSignature,
                        clip.TextSpeechMouthCues
                            .Select(cue => new SceneTimelineMouthCue(cue.StartSeconds, cue.EndSeconds, cue.Value))
                            .ToList(),
                        clip.TextRevealMode,
                        clip.CameraCutMode,
                        clip.CameraCutTransitionSeconds,
                        clip.HighlightMode,
                        clip.HighlightColorHex,
                        clip.HighlightIntensity,
                        clip.CutawayMode,
                        clip.CutawayOpacityStart,
                        clip.CutawayOpacityEnd,
                        clip.CutawayClipPlaneNormal,
                        clip.CutawayClipPlanePositionStart,
                        clip.CutawayClipPlanePositionEnd,
                        clip.PathRepeatCount,
                        clip.PathDirection,
                        clip.PathStartNormalized,
                        clip.PathAlignModeOverride,
                        clip.PathVisible,
                        clip.AutoTransformSpeedDeg,
                        clip.AutoTransformAxisTiltX,
                        clip.AutoTransformAxisTiltZ,
                        clip.AutoTransformRepeatCount,
                        clip.AutoTransformPersistent,
                        clip.AutoTransformDriftX,
                        clip.AutoTransformDriftY,
                        clip.AutoTransformScaleAmplitude,
                        clip.VisibilityOpacityStart,
                        clip.VisibilityOpacityEnd,
                        clip.VisibilityPersistent,
                        clip.CameraFollowSmoothing ?? 0.5f,
                        clip.CameraFollowOffset,
                        clip.ChoiceTitle,
                        clip.ChoiceOptions,
                        clip.ChoiceStyle,
                        clip.ChoiceInputMode,
                        clip.ChoiceTextInputPlaceholder,
                        clip.ChoiceTextInputValidationExpression,
                        clip.ChoiceTextInputResultVariableKey,
                        clip.ChoiceTextInputSubmitLabel,
                        clip.ScriptId,
                        clip.ScriptEventMode,
                        clip.VideoAssetId,
                        clip.VideoLoop,
                        clip.VideoMuted,
                        clip.SpriteAnimationName,
                        clip.SpriteFlipX,
                        clip.SpriteAutoFlipByDirection,
                        clip.SpriteStateName,
                        clip.SpriteFacingPolicy,
                        clip.CapturedPoseId,
                        clip.CapturedPoseBoneRotations?.Select(rotation => new PoseBoneRotation(rotation.BoneName, rotation.QuaternionX, rotation.QuaternionY, rotation.QuaternionZ, rotation.QuaternionW)).ToList(),
                        clip.CapturedPoseBlendshapeWeights?.Select(weight => new PoseBlendshapeWeight(weight.ShapeName, weight.Weight)).ToList(),
                        clip.ExpressionIntensity,
                        clip.ExpressionTransitionSeconds,
                        null,
                        clip.CameraRigShots,
                        clip.CameraRigPlaybackMode,
                        clip.CameraRigCrossfadeSeconds,
                        clip.BeatGroupId))
                    .ToList(),
                composition.Timeline.EditorPixelsPerSecond),
            composition.RuntimeVariables
                .Select(variable => new RuntimeVariableDefinition(
                    variable.Key,
                    variable.Type,
                    variable.NumberValue,
                    variable.StringValue,
                    variable.BooleanValue,
                    variable.Description))
                .ToList(),
            composition.RuntimeScripts
                .Select(script => new RuntimeScriptDefinition(
                    script.ScriptId,
                    script.Name,
                    script.IsEnabled,
                    script.Trigger,
                    script.TargetSensorId,
                    script.Actions.Select(action => new RuntimeScriptAction(
                        action.Type,
                        action.VariableKey,
                        action.NumberValue,
                        action.StringValue,
                        action.BooleanValue,
                        action.TargetNodeId,
                        action.TimeSeconds,
                        action.Message,
                        action.OverlayId,
                        action.AssetId,
                        action.ColorHex,
                        action.Intensity,
                        action.Darkness,
                        action.Volume,
                        action.Loop,
                        action.Space,
                        action.X,
                        action.Y,
                        action.Z,
                        action.ParentNodeId,
                        action.DurationSeconds,
                        action.Easing)).ToList(),
                    script.OwnerNodeId))
                .ToList(),
            composition.IsReusableTemplate,
            composition.ReusableTemplateName,
            MapExplorationSettingsFromDocument(composition.ExplorationSettings),
            MapSkySettingsFromDocument(composition.SkySettings),
            MapLightingSettingsFromDocument(composition.LightingSettings),
            composition.ConstructionModeJson,
            composition.BrickModeJson);

        // The scene is updated only after every mapping step has succeeded. An exception thrown
        // while building the composition therefore leaves the previous composition in place and
        // skips TouchProject.
        scene.UpdateComposition(sceneComposition);
        // Each mutating method in this file makes this call last, after its change to the domain
        // object has been applied.
        TouchProject(projectId);
        // Nothing here is awaited, so the caller receives a completed task once the mutation is
        // done.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets or clears a node's pose. A non-null id must name an asset in the session's catalog
    /// whose AssetType is Pose. A null id skips validation and is passed as-is to scene.ApplyPose.
    /// </summary>
    public Task ApplyPoseAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        AssetId? poseAssetId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The session is fetched even when poseAssetId is null; only the catalog check is skipped
        // in that case.
        var session = GetRequiredSession(projectId);
        if (poseAssetId is not null)
        {
            // Takes the first catalog entry with a matching id. When there is no match, the
            // InvalidOperationException carries the requested id, because no display name is
            // available.
            var poseAsset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == poseAssetId)
                ?? throw new InvalidOperationException($"Pose asset '{poseAssetId}' does not exist in the active catalog.");

            // Validates by the AssetType enum, whereas ApplyAnimationAsync validates by the
            // Category string.
            if (poseAsset.AssetType != AssetType.Pose)
            {
                throw new InvalidOperationException($"Asset '{poseAsset.DisplayName}' is not a pose asset.");
            }
        }

        // The scene is resolved after validation, so a rejected asset id never reaches the scene.
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.ApplyPose(nodeId, poseAssetId);
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unlike pose and animation, the expression key is not checked against the catalog. The key,
    /// which may be null, and the blend weight, which defaults to 1f, go straight to
    /// scene.ApplyExpression.
    /// </summary>
    public Task ApplyExpressionAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        string? expressionKey,
        float expressionBlendWeight = 1f,
        CancellationToken cancellationToken = default)
    {
        // Checked before the scene lookup, so a cancelled call changes nothing.
        cancellationToken.ThrowIfCancellationRequested();

        // Any failure to find the scene happens before ApplyExpression, leaving the node
        // untouched.
        var scene = GetRequiredScene(projectId, pageId, panelId);
        scene.ApplyExpression(nodeId, expressionKey, expressionBlendWeight);

        // Debugging: verify the node is clean in the scene immediately after mutation.
        var appliedNode = scene.Nodes.FirstOrDefault(n => n.Id == nodeId);
        // Started with Task.Run and not awaited, so this method returns without waiting for the
        // output. The task reads the appliedNode reference captured above and reports that node's
        // values whenever it runs.
        System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                Console.WriteLine($"ApplyExpressionAsync storage verification — NodeId: {nodeId}");
                Console.WriteLine($"  Requested ExpressionKey: '{expressionKey ?? "<null>"}'");
                Console.WriteLine($"  ExpressionKey in session scene: '{appliedNode?.ExpressionKey ?? "<null>"}'");
                Console.WriteLine($"  Asset path assigned: '{appliedNode?.AssetReference?.AssetId.ToString() ?? "<null>"}'");
                Console.WriteLine($"  ExpressionBlendWeight: {appliedNode?.ExpressionBlendWeight}");
            }
            catch (Exception ex)
            {
                // Exceptions inside the logging task are caught and written here and do not
                // propagate to the caller.
                Console.WriteLine($"  Verify failed: {ex.Message}");
            }
        });

        // Runs right after ApplyExpression whether or not the logging task has started.
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets or clears a node's animation along with its normalized time, repeat count and playing
    /// state. A non-null asset id must exist in the catalog under the Animations category.
    /// </summary>
    public Task ApplyAnimationAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        AssetId? animationAssetId,
        float animationNormalizedTime,
        int animationRepeatCount,
        bool isPlaying,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once, before the scene lookup and the catalog check.
        cancellationToken.ThrowIfCancellationRequested();

        // Here the scene is resolved before validation, which is the reverse of ApplyPoseAsync. An
        // invalid animation id still throws before any mutation.
        var scene = GetRequiredScene(projectId, pageId, panelId);
        if (animationAssetId is not null)
        {
            // The session is fetched only when there is an asset id to validate.
            var session = GetRequiredSession(projectId);
            var animationAsset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == animationAssetId)
                ?? throw new InvalidOperationException($"Animation asset '{animationAssetId}' does not exist in the active catalog.");

            // The category comparison ignores case, so "animations" or "ANIMATIONS" passes; any
            // other category, or a null one, is rejected.
            if (!string.Equals(animationAsset.Category, "Animations", StringComparison.OrdinalIgnoreCase))
            {
                // The message uses the asset's display name, since the asset was found but has the
                // wrong category.
                throw new InvalidOperationException($"Asset '{animationAsset.DisplayName}' is not an animation.");
            }
        }

        // Time, repeat count and playing flag are forwarded without range checks in this method;
        // any limits are up to ApplyAnimation.
        scene.ApplyAnimation(
            nodeId,
            animationAssetId,
            animationNormalizedTime,
            animationRepeatCount,
            isPlaying);
        // Reached only when validation passed, or was skipped for a null id, and the scene
        // accepted the change.
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces a node's bone adjustments with those from the document, mapping bone name and X/Y/Z
    /// rotation into PoseBoneAdjustment.
    /// </summary>
    public Task UpdatePoseBoneAdjustmentsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        IReadOnlyList<PoseBoneAdjustmentDocument> adjustments,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the lookup, so a cancelled call does no work.
        cancellationToken.ThrowIfCancellationRequested();
        // The scene must be found before any adjustment is mapped.
        var scene = GetRequiredScene(projectId, pageId, panelId);
        // The projection is passed without ToList, so it is enumerated inside
        // UpdatePoseBoneAdjustments. An empty list yields an empty sequence, and a null list
        // throws from Select.
        scene.UpdatePoseBoneAdjustments(
            nodeId,
            adjustments.Select(adjustment => new PoseBoneAdjustment(
                adjustment.BoneName,
                adjustment.RotationX,
                adjustment.RotationY,
                adjustment.RotationZ)));
        // Runs after UpdatePoseBoneAdjustments has enumerated and applied the mapped adjustments.
        TouchProject(projectId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Swaps a page's panels for the set produced by a named layout, then seeds the scene of each
    /// resulting panel.
    /// </summary>
    public Task ApplyPageLayoutAsync(
        ProjectId projectId,
        PageId pageId,
        string layoutKey,
        CancellationToken cancellationToken = default)
    {
        // Nothing is replaced if cancellation was requested before this point.
        cancellationToken.ThrowIfCancellationRequested();

        // The page is resolved before the layout key is used.
        var page = GetRequiredPage(projectId, pageId);
        // Resolve turns the key into panel definitions. How an unknown key behaves is decided
        // there, before any panel is replaced.
        page.ReplacePanels(BootstrapPageLayouts.Resolve(layoutKey));

        // The loop reads page.Panels after the replacement, so it seeds the panels that the layout
        // produced.
        foreach (var panel in page.Panels)
        {
            // SeedScene runs once for each panel's scene, in panel order.
            SeedScene(panel.Scene);
        }

        // Called once after all scenes are seeded, not once per panel.
        TouchProject(projectId);
        // Layout replacement and seeding are synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds a page and returns its id. A blank title becomes a numbered default, and any other
    /// title is trimmed.
    /// </summary>
    public Task<PageId> AddPageAsync(
        ProjectId projectId,
        string title,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the page count is read, so a cancelled call adds no page.
        cancellationToken.ThrowIfCancellationRequested();

        // The session gives access to the project that owns the pages.
        var session = GetRequiredSession(projectId);
        // The count is read before AddPage, so the default number is the new page's position. With
        // 3 pages the default is "Pagina 4". Defaults are not checked for uniqueness, so after a
        // deletion the same default can repeat.
        var normalizedTitle = string.IsNullOrWhiteSpace(title)
            ? $"Pagina {session.Project.Pages.Count + 1}"
            : title.Trim();

        // AddPage receives the already normalised title, so it never sees surrounding whitespace
        // or a blank value.
        var page = session.Project.AddPage(normalizedTitle);
        // Runs only after AddPage has returned the new page.
        TouchProject(projectId);
        // The new page's id is wrapped in a completed Task<PageId>.
        return Task.FromResult(page.Id);
    }

    /// <summary>
    /// Renames a page. Unlike AddPageAsync, a blank title is rejected rather than replaced with a
    /// default.
    /// </summary>
    public Task RenamePageAsync(
        ProjectId projectId,
        PageId pageId,
        string title,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the title is validated.
        cancellationToken.ThrowIfCancellationRequested();

        // The title check comes before the page lookup, so a blank title fails even for a page id
        // that would not resolve.
        if (string.IsNullOrWhiteSpace(title))
        {
            // Null, empty and whitespace-only titles all raise ArgumentException naming the title
            // parameter.
            throw new ArgumentException("Page title is required.", nameof(title));
        }

        // Reached only with a title that has visible characters.
        var page = GetRequiredPage(projectId, pageId);
        // Trimming happens here, so "  Intro " is stored as "Intro".
        page.Rename(title.Trim());
        // Runs only after Rename has returned without throwing.
        TouchProject(projectId);
        // Nothing is awaited, so the rename is already applied when the completed task returns.
        return Task.CompletedTask;
    }
}
