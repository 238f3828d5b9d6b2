/*
 * Holds one clip of a scene timeline as an immutable set of settings: a start time, a duration, an
 * easing, and optional groups of values for camera, transform, pose, expression, animation, audio,
 * image, light, text and speech, highlight, cutaway, path, auto-transform, visibility, choice
 * input, script, video, sprite and camera-rig playback. The constructor does all the work. It
 * first rejects out-of-range required values by throwing, and only then stores every setting.
 * While storing, it trims text, turns blank text into null or a fixed default, clamps many
 * numbers, drops non-finite coordinates, and copies each list into a new list.
 */
namespace MeldeTro.Domain.Scenes;

using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Poses;

/// <summary>
/// The class is sealed and has only get-only properties and no methods, so any changed clip has to
/// be built as a new instance through the constructor.
/// </summary>
public sealed class SceneTimelineClip
{
    /// <summary>
    /// Only clipId, name, clipType, startTimeSeconds and durationSeconds lack defaults. All the
    /// throwing checks run before any property is assigned, so a failed call leaves no partly built
    /// instance.
    /// </summary>
    public SceneTimelineClip(
        string clipId,
        string name,
        SceneTimelineClipType clipType,
        float startTimeSeconds,
        float durationSeconds,
        SceneTimelineEasing easing = SceneTimelineEasing.Linear,
        SceneNodeId? targetNodeId = null,
        SceneTimelineCameraFrame? cameraStart = null,
        SceneTimelineCameraFrame? cameraEnd = null,
        Transform3D? transformStart = null,
        Transform3D? transformEnd = null,
        bool? visible = null,
        AssetId? poseAssetId = null,
        IReadOnlyList<PoseBoneAdjustment>? poseBoneAdjustments = null,
        string? expressionKey = null,
        AssetId? animationAssetId = null,
        float animationStartNormalizedTime = 0f,
        float animationSpeed = 1f,
        int animationRepeatCount = 1,
        bool animationLoop = true,
        bool animationPlaying = true,
        AssetId? audioAssetId = null,
        float audioVolume = 0.35f,
        bool audioLoop = true,
        AssetId? imageAssetId = null,
        float? imageScreenX = null,
        float? imageScreenY = null,
        float? imageWidth = null,
        float imageOpacity = 1f,
        int imageLayerOrder = 0,
        string? lightColorHex = null,
        float lightIntensity = 1f,
        float lightDarkness = 0f,
        string? lightEffect = null,
        float lightEffectSpeed = 1f,
        string? textTitle = null,
        string? textBody = null,
        ScenePathTextStyle textStyle = ScenePathTextStyle.Caption,
        string? textFontFamily = null,
        float? textFontSize = null,
        float? textContainerWidth = null,
        string? textBackgroundColor = null,
        string? textColor = null,
        SceneNodeId? textTargetNodeId = null,
        float? textScreenX = null,
        float? textScreenY = null,
        float? textTailX = null,
        float? textAnchorOffsetX = null,
        float? textAnchorOffsetY = null,
        string? textAlign = null,
        string? textVerticalAlign = null,
        bool textSpeechEnabled = false,
        float textSpeechRate = 1f,
        float textSpeechPitch = 1f,
        string? textSpeechVoiceName = null,
        string? textSpeechAudioBase64 = null,
        string? textSpeechAudioContentType = null,
        string? textSpeechAudioFileName = null,
        float? textSpeechAudioDurationSeconds = null,
        string? textSpeechAudioSignature = null,
        IReadOnlyList<SceneTimelineMouthCue>? textSpeechMouthCues = null,
        string? textRevealMode = null,
        SceneTimelineCameraCutMode cameraCutMode = SceneTimelineCameraCutMode.Cut,
        float cameraCutTransitionSeconds = 0.8f,
        string? highlightMode = null,
        string? highlightColorHex = null,
        float highlightIntensity = 0f,
        string? cutawayMode = null,
        float? cutawayOpacityStart = null,
        float? cutawayOpacityEnd = null,
        Vector3Value? cutawayClipPlaneNormal = null,
        float? cutawayClipPlanePositionStart = null,
        float? cutawayClipPlanePositionEnd = null,
        int pathRepeatCount = 1,
        string? pathDirection = null,
        float pathStartNormalized = 0f,
        string? pathAlignModeOverride = null,
        bool? pathVisible = null,
        float autoTransformSpeedDeg = 90f,
        float autoTransformAxisTiltX = 0f,
        float autoTransformAxisTiltZ = 23.4f,
        int autoTransformRepeatCount = 1,
        bool autoTransformPersistent = false,
        float autoTransformDriftX = 0f,
        float autoTransformDriftY = 0f,
        float autoTransformScaleAmplitude = 0f,
        float visibilityOpacityStart = 1f,
        float visibilityOpacityEnd = 0f,
        bool visibilityPersistent = true,
        float cameraFollowSmoothing = 0.5f,
        Vector3Value? cameraFollowOffset = null,
        string? choiceTitle = null,
        IReadOnlyList<InteractiveChoiceOption>? choiceOptions = null,
        InteractiveChoiceStyle? choiceStyle = null,
        InteractiveChoiceInputMode choiceInputMode = InteractiveChoiceInputMode.Options,
        string? choiceTextInputPlaceholder = null,
        string? choiceTextInputValidationExpression = null,
        string? choiceTextInputResultVariableKey = null,
        string? choiceTextInputSubmitLabel = null,
        string? scriptId = null,
        string? scriptEventMode = null,
        AssetId? videoAssetId = null,
        bool videoLoop = true,
        bool videoMuted = false,
        string? spriteAnimationName = null,
        bool spriteFlipX = false,
        bool? spriteAutoFlipByDirection = null,
        string? spriteStateName = null,
        string? spriteFacingPolicy = null,
        string? capturedPoseId = null,
        IReadOnlyList<PoseBoneRotation>? capturedPoseBoneRotations = null,
        IReadOnlyList<PoseBlendshapeWeight>? capturedPoseBlendshapeWeights = null,
        float expressionIntensity = 1f,
        float expressionTransitionSeconds = 0.25f,
        IReadOnlyList<FacialKeyframeData>? facialKeyframes = null,
        IReadOnlyList<CameraRigShot>? cameraRigShots = null,
        string? cameraRigPlaybackMode = null,
        float cameraRigCrossfadeSeconds = 0.5f,
        string? beatGroupId = null)
    {
        // A whitespace-only id is rejected, not just null or empty. An id with surrounding spaces
        // passes this check and is trimmed when it is stored.
        if (string.IsNullOrWhiteSpace(clipId))
        {
            throw new ArgumentException("Timeline clip id is required.", nameof(clipId));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Timeline clip name is required.", nameof(name));
        }

        // A start of 0 is allowed, but the duration must be strictly positive, so a duration of 0
        // throws.
        ArgumentOutOfRangeException.ThrowIfLessThan(startTimeSeconds, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(durationSeconds, 0f);
        // A transition of 0 is allowed. The animation speed must be above 0, and the repeat count
        // must be at least 1.
        ArgumentOutOfRangeException.ThrowIfLessThan(cameraCutTransitionSeconds, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(animationSpeed, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThan(animationRepeatCount, 1);
        // The audio volume must lie in [0, 1] inclusive. A value of 1.5 throws here instead of
        // being clamped, unlike expressionIntensity, which is clamped later.
        ArgumentOutOfRangeException.ThrowIfLessThan(audioVolume, 0f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(audioVolume, 1f);
        // The width is only checked when one is supplied, because null means no width was given.
        if (imageWidth.HasValue && imageWidth.Value <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(imageWidth));
        }

        // Image opacity must lie in [0, 1]. Light intensity only has a lower bound of 0, and
        // darkness must lie in [0, 1].
        ArgumentOutOfRangeException.ThrowIfLessThan(imageOpacity, 0f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(imageOpacity, 1f);
        ArgumentOutOfRangeException.ThrowIfLessThan(lightIntensity, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThan(lightDarkness, 0f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(lightDarkness, 1f);
        // The effect speed must be strictly positive, so 0 throws.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(lightEffectSpeed, 0f);
        // The font size and the container width are optional, but when present each must be above
        // 0.
        if (textFontSize.HasValue && textFontSize.Value <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(textFontSize));
        }

        if (textContainerWidth.HasValue && textContainerWidth.Value <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(textContainerWidth));
        }

        // The speech rate must be above 0. The pitch must lie in [0, 2] inclusive, so 2.1 throws.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(textSpeechRate, 0f);
        ArgumentOutOfRangeException.ThrowIfLessThan(textSpeechPitch, 0f);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(textSpeechPitch, 2f);
        // Only a negative value throws here. A value above 4, such as 6, passes this check and is
        // clamped to 4 further down.
        ArgumentOutOfRangeException.ThrowIfLessThan(highlightIntensity, 0f);

        // Both strings are stored trimmed, so " intro " becomes "intro".
        ClipId = clipId.Trim();
        Name = name.Trim();
        ClipType = clipType;
        StartTimeSeconds = startTimeSeconds;
        DurationSeconds = durationSeconds;
        Easing = easing;
        CameraCutMode = cameraCutMode;
        CameraCutTransitionSeconds = cameraCutTransitionSeconds;
        TargetNodeId = targetNodeId;
        CameraStart = cameraStart;
        CameraEnd = cameraEnd;
        TransformStart = transformStart;
        TransformEnd = transformEnd;
        Visible = visible;
        PoseAssetId = poseAssetId;
        // ToList copies the caller's list, so later changes to that list do not show up here. A
        // null list becomes an empty list, so this property and the other list properties are
        // never null.
        PoseBoneAdjustments = poseBoneAdjustments?.ToList() ?? [];
        // Optional text follows the same rule throughout: blank or whitespace becomes null, and
        // anything else is stored trimmed.
        ExpressionKey = string.IsNullOrWhiteSpace(expressionKey) ? null : expressionKey.Trim();
        // Out-of-range intensity is clamped instead of rejected. For example, 1.3 becomes 1 and
        // -0.2 becomes 0. A negative transition time becomes 0.
        ExpressionIntensity = Math.Clamp(expressionIntensity, 0f, 1f);
        ExpressionTransitionSeconds = Math.Max(expressionTransitionSeconds, 0f);
        FacialKeyframes = facialKeyframes?.ToList() ?? [];
        AnimationAssetId = animationAssetId;
        // The normalized start time is clamped to [0, 1], so 1.5 becomes 1.
        AnimationStartNormalizedTime = Math.Clamp(animationStartNormalizedTime, 0f, 1f);
        AnimationSpeed = animationSpeed;
        AnimationRepeatCount = animationRepeatCount;
        AnimationLoop = animationLoop;
        AnimationPlaying = animationPlaying;
        AudioAssetId = audioAssetId;
        AudioVolume = audioVolume;
        AudioLoop = audioLoop;
        ImageAssetId = imageAssetId;
        // A NaN or infinite coordinate is quietly stored as null instead of throwing. A finite
        // coordinate, including a negative one, is kept as given.
        ImageScreenX = imageScreenX is { } imageX && float.IsFinite(imageX) ? imageX : null;
        ImageScreenY = imageScreenY is { } imageY && float.IsFinite(imageY) ? imageY : null;
        // Non-positive widths already threw above, so any width that was supplied is kept here.
        ImageWidth = imageWidth is > 0f ? imageWidth : null;
        ImageOpacity = imageOpacity;
        ImageLayerOrder = imageLayerOrder;
        // Light color and effect fall back to fixed defaults when blank, so unlike the optional
        // text fields these two are never null.
        LightColorHex = string.IsNullOrWhiteSpace(lightColorHex) ? "#fff1dc" : lightColorHex.Trim();
        LightIntensity = lightIntensity;
        LightDarkness = Math.Clamp(lightDarkness, 0f, 1f);
        LightEffect = string.IsNullOrWhiteSpace(lightEffect) ? "Static" : lightEffect.Trim();
        LightEffectSpeed = lightEffectSpeed;
        TextTitle = string.IsNullOrWhiteSpace(textTitle) ? null : textTitle.Trim();
        TextBody = string.IsNullOrWhiteSpace(textBody) ? null : textBody.Trim();
        // Only "instant" is recognized, after trimming and ignoring case. " INSTANT " is stored as
        // "instant", while null, blank or any other word such as "fade" becomes "typewriter".
        TextRevealMode = string.Equals(textRevealMode?.Trim(), "instant", StringComparison.OrdinalIgnoreCase)
            ? "instant"
            : "typewriter";
        TextStyle = textStyle;
        TextFontFamily = string.IsNullOrWhiteSpace(textFontFamily) ? null : textFontFamily.Trim();
        // Like the image width, non-positive sizes threw earlier, so a supplied value is always
        // kept.
        TextFontSize = textFontSize is > 0f ? textFontSize : null;
        TextContainerWidth = textContainerWidth is > 0f ? textContainerWidth : null;
        TextBackgroundColor = string.IsNullOrWhiteSpace(textBackgroundColor) ? null : textBackgroundColor.Trim();
        TextColor = string.IsNullOrWhiteSpace(textColor) ? null : textColor.Trim();
        TextTargetNodeId = textTargetNodeId;
        TextScreenX = textScreenX is { } textX && float.IsFinite(textX) ? textX : null;
        TextScreenY = textScreenY is { } textY && float.IsFinite(textY) ? textY : null;
        // A finite tail position is clamped to [0.08, 0.92], so 0 becomes 0.08 and 1 becomes 0.92.
        // A non-finite value becomes null.
        TextTailX = textTailX is { } textTail && float.IsFinite(textTail) ? Math.Clamp(textTail, 0.08f, 0.92f) : null;
        TextAnchorOffsetX = textAnchorOffsetX is { } textOffsetX && float.IsFinite(textOffsetX) ? textOffsetX : null;
        TextAnchorOffsetY = textAnchorOffsetY is { } textOffsetY && float.IsFinite(textOffsetY) ? textOffsetY : null;
        TextAlign = string.IsNullOrWhiteSpace(textAlign) ? null : textAlign.Trim();
        TextVerticalAlign = string.IsNullOrWhiteSpace(textVerticalAlign) ? null : textVerticalAlign.Trim();
        TextSpeechEnabled = textSpeechEnabled;
        TextSpeechRate = textSpeechRate;
        TextSpeechPitch = textSpeechPitch;
        TextSpeechVoiceName = string.IsNullOrWhiteSpace(textSpeechVoiceName) ? null : textSpeechVoiceName.Trim();
        // The encoded audio is only trimmed. Nothing here decodes it or checks it against the
        // content type, duration or signature.
        TextSpeechAudioBase64 = string.IsNullOrWhiteSpace(textSpeechAudioBase64) ? null : textSpeechAudioBase64.Trim();
        TextSpeechAudioContentType = string.IsNullOrWhiteSpace(textSpeechAudioContentType) ? null : textSpeechAudioContentType.Trim();
        TextSpeechAudioFileName = string.IsNullOrWhiteSpace(textSpeechAudioFileName) ? null : textSpeechAudioFileName.Trim();
        // A null, zero, negative or NaN duration is stored as null, because NaN fails the "greater
        // than 0" test.
        TextSpeechAudioDurationSeconds = textSpeechAudioDurationSeconds is > 0f ? textSpeechAudioDurationSeconds : null;
        TextSpeechAudioSignature = string.IsNullOrWhiteSpace(textSpeechAudioSignature) ? null : textSpeechAudioSignature.Trim();
        TextSpeechMouthCues = textSpeechMouthCues?.ToList() ?? [];
        HighlightMode = string.IsNullOrWhiteSpace(highlightMode) ? null : highlightMode.Trim();
        HighlightColorHex = string.IsNullOrWhiteSpace(highlightColorHex) ? null : highlightColorHex.Trim();
        // The intensity is capped at 4 here, after the earlier check rejected negative values.
        HighlightIntensity = Math.Clamp(highlightIntensity, 0f, 4f);
        CutawayMode = string.IsNullOrWhiteSpace(cutawayMode) ? null : cutawayMode.Trim();
        // A non-finite cutaway opacity becomes null. A finite one is clamped to [0, 1], so 1.5
        // becomes 1 and -1 becomes 0.
        CutawayOpacityStart = cutawayOpacityStart is { } cutawayStart && float.IsFinite(cutawayStart)
            ? Math.Clamp(cutawayStart, 0f, 1f)
            : null;
        CutawayOpacityEnd = cutawayOpacityEnd is { } cutawayEnd && float.IsFinite(cutawayEnd)
            ? Math.Clamp(cutawayEnd, 0f, 1f)
            : null;
        // The clip-plane normal and positions are stored as given, without normalizing or checking
        // for finiteness.
        CutawayClipPlaneNormal = cutawayClipPlaneNormal;
        CutawayClipPlanePositionStart = cutawayClipPlanePositionStart;
        CutawayClipPlanePositionEnd = cutawayClipPlanePositionEnd;
        // The path repeat count is raised to at least 1 instead of throwing as the animation
        // repeat count does, so 0 or -3 become 1.
        PathRepeatCount = Math.Max(pathRepeatCount, 1);
        PathDirection = string.IsNullOrWhiteSpace(pathDirection) ? null : pathDirection.Trim();
        // The path start is clamped to [0, 1], and blank direction or align text becomes null.
        PathStartNormalized = Math.Clamp(pathStartNormalized, 0f, 1f);
        PathAlignModeOverride = string.IsNullOrWhiteSpace(pathAlignModeOverride) ? null : pathAlignModeOverride.Trim();
        PathVisible = pathVisible;
        // The rotation speed has a floor of 0.1 degrees, so 0 or negative speeds become 0.1. There
        // is no upper limit. Each axis tilt is clamped to [-90, 90].
        AutoTransformSpeedDeg = Math.Max(autoTransformSpeedDeg, 0.1f);
        AutoTransformAxisTiltX = Math.Clamp(autoTransformAxisTiltX, -90f, 90f);
        AutoTransformAxisTiltZ = Math.Clamp(autoTransformAxisTiltZ, -90f, 90f);
        // The repeat count is raised to at least 1, and the persistence flag is stored as given.
        AutoTransformRepeatCount = Math.Max(autoTransformRepeatCount, 1);
        AutoTransformPersistent = autoTransformPersistent;
        // Each drift value is clamped to [-20, 20], so 35 becomes 20. The scale amplitude is
        // clamped to [0, 2].
        AutoTransformDriftX = Math.Clamp(autoTransformDriftX, -20f, 20f);
        AutoTransformDriftY = Math.Clamp(autoTransformDriftY, -20f, 20f);
        AutoTransformScaleAmplitude = Math.Clamp(autoTransformScaleAmplitude, 0f, 2f);
        // The start and end opacities are clamped independently, so start may be lower or higher
        // than end. The defaults of 1 and 0 go from fully opaque to fully transparent.
        VisibilityOpacityStart = Math.Clamp(visibilityOpacityStart, 0f, 1f);
        VisibilityOpacityEnd = Math.Clamp(visibilityOpacityEnd, 0f, 1f);
        VisibilityPersistent = visibilityPersistent;
        // The smoothing is clamped to [0, 1]. The follow offset is stored as given.
        CameraFollowSmoothing = Math.Clamp(cameraFollowSmoothing, 0f, 1f);
        CameraFollowOffset = cameraFollowOffset;
        ChoiceTitle = string.IsNullOrWhiteSpace(choiceTitle) ? null : choiceTitle.Trim();
        // The options are copied, and null becomes an empty list. No check ties the option count
        // to the chosen input mode.
        ChoiceOptions = choiceOptions?.ToList() ?? [];
        ChoiceStyle = choiceStyle;
        ChoiceInputMode = choiceInputMode;
        // Each text-input setting is trimmed, or stored as null when blank. The validation
        // expression is kept as text and is not compiled or tested here.
        ChoiceTextInputPlaceholder = string.IsNullOrWhiteSpace(choiceTextInputPlaceholder) ? null : choiceTextInputPlaceholder.Trim();
        ChoiceTextInputValidationExpression = string.IsNullOrWhiteSpace(choiceTextInputValidationExpression) ? null : choiceTextInputValidationExpression.Trim();
        ChoiceTextInputResultVariableKey = string.IsNullOrWhiteSpace(choiceTextInputResultVariableKey) ? null : choiceTextInputResultVariableKey.Trim();
        ChoiceTextInputSubmitLabel = string.IsNullOrWhiteSpace(choiceTextInputSubmitLabel) ? null : choiceTextInputSubmitLabel.Trim();
        // The script id and event mode follow the same blank-to-null, trimmed-otherwise rule.
        ScriptId = string.IsNullOrWhiteSpace(scriptId) ? null : scriptId.Trim();
        ScriptEventMode = string.IsNullOrWhiteSpace(scriptEventMode) ? null : scriptEventMode.Trim();
        VideoAssetId = videoAssetId;
        VideoLoop = videoLoop;
        VideoMuted = videoMuted;
        // The sprite auto-flip setting stays three-valued, so null remains distinct from false.
        SpriteAnimationName = string.IsNullOrWhiteSpace(spriteAnimationName) ? null : spriteAnimationName.Trim();
        SpriteFlipX = spriteFlipX;
        SpriteAutoFlipByDirection = spriteAutoFlipByDirection;
        SpriteStateName = string.IsNullOrWhiteSpace(spriteStateName) ? null : spriteStateName.Trim();
        SpriteFacingPolicy = string.IsNullOrWhiteSpace(spriteFacingPolicy) ? null : spriteFacingPolicy.Trim();
        CapturedPoseId = string.IsNullOrWhiteSpace(capturedPoseId) ? null : capturedPoseId.Trim();
        // Both captured pose lists are copied, with null turned into an empty list like the other
        // lists.
        CapturedPoseBoneRotations = capturedPoseBoneRotations?.ToList() ?? [];
        CapturedPoseBlendshapeWeights = capturedPoseBlendshapeWeights?.ToList() ?? [];
        CameraRigShots = cameraRigShots?.ToList() ?? [];
        // Playback mode falls back to "Replace" when blank, so it is never null. A negative
        // crossfade becomes 0.
        CameraRigPlaybackMode = string.IsNullOrWhiteSpace(cameraRigPlaybackMode) ? "Replace" : cameraRigPlaybackMode.Trim();
        CameraRigCrossfadeSeconds = Math.Max(cameraRigCrossfadeSeconds, 0f);
        BeatGroupId = string.IsNullOrWhiteSpace(beatGroupId) ? null : beatGroupId.Trim();
    }

    /// <summary>
    /// Never blank, and stored without surrounding whitespace.
    /// </summary>
    public string ClipId { get; }

    public string Name { get; }

    public SceneTimelineClipType ClipType { get; }

    /// <summary>
    /// Zero or greater, as checked in the constructor.
    /// </summary>
    public float StartTimeSeconds { get; }

    /// <summary>
    /// Strictly greater than zero.
    /// </summary>
    public float DurationSeconds { get; }

    public SceneTimelineEasing Easing { get; }

    public SceneTimelineCameraCutMode CameraCutMode { get; }

    /// <summary>
    /// Zero or greater. Zero is allowed.
    /// </summary>
    public float CameraCutTransitionSeconds { get; }

    public SceneNodeId? TargetNodeId { get; }

    public SceneTimelineCameraFrame? CameraStart { get; }

    public SceneTimelineCameraFrame? CameraEnd { get; }

    public Transform3D? TransformStart { get; }

    public Transform3D? TransformEnd { get; }

    /// <summary>
    /// Three-valued: null when the caller passed no value, which is distinct from false.
    /// </summary>
    public bool? Visible { get; }

    public AssetId? PoseAssetId { get; }

    public IReadOnlyList<PoseBoneAdjustment> PoseBoneAdjustments { get; }

    public string? ExpressionKey { get; }

    public float ExpressionIntensity { get; }

    public float ExpressionTransitionSeconds { get; }

    public IReadOnlyList<FacialKeyframeData> FacialKeyframes { get; }

    public AssetId? AnimationAssetId { get; }

    /// <summary>
    /// Always within [0, 1] after clamping.
    /// </summary>
    public float AnimationStartNormalizedTime { get; }

    public float AnimationSpeed { get; }

    /// <summary>
    /// At least 1, because lower values throw in the constructor.
    /// </summary>
    public int AnimationRepeatCount { get; }

    public bool AnimationLoop { get; }

    public bool AnimationPlaying { get; }

    public AssetId? AudioAssetId { get; }

    /// <summary>
    /// Within [0, 1] inclusive, because out-of-range values throw.
    /// </summary>
    public float AudioVolume { get; }

    public bool AudioLoop { get; }

    public AssetId? ImageAssetId { get; }

    public float? ImageScreenX { get; }

    public float? ImageScreenY { get; }

    public float? ImageWidth { get; }

    public float ImageOpacity { get; }

    public int ImageLayerOrder { get; }

    /// <summary>
    /// Never null. It holds the fixed default color when the input was blank.
    /// </summary>
    public string LightColorHex { get; }

    public float LightIntensity { get; }

    /// <summary>
    /// Within [0, 1].
    /// </summary>
    public float LightDarkness { get; }

    /// <summary>
    /// Never null. It holds "Static" when the input was blank.
    /// </summary>
    public string LightEffect { get; }

    public float LightEffectSpeed { get; }

    public string? TextTitle { get; }

    public string? TextBody { get; }

    /// <summary>
    /// Always exactly "instant" or "typewriter", in lowercase.
    /// </summary>
    public string TextRevealMode { get; }

    public ScenePathTextStyle TextStyle { get; }

    public string? TextFontFamily { get; }

    public float? TextFontSize { get; }

    public float? TextContainerWidth { get; }

    public string? TextBackgroundColor { get; }

    public string? TextColor { get; }

    public SceneNodeId? TextTargetNodeId { get; }

    public float? TextScreenX { get; }

    public float? TextScreenY { get; }

    /// <summary>
    /// When set, this is a finite value within [0.08, 0.92].
    /// </summary>
    public float? TextTailX { get; }

    public float? TextAnchorOffsetX { get; }

    public float? TextAnchorOffsetY { get; }

    public string? TextAlign { get; }

    public string? TextVerticalAlign { get; }

    public bool TextSpeechEnabled { get; }

    public float TextSpeechRate { get; }

    /// <summary>
    /// Within [0, 2] inclusive.
    /// </summary>
    public float TextSpeechPitch { get; }

    public string? TextSpeechVoiceName { get; }

    public string? TextSpeechAudioBase64 { get; }

    public string? TextSpeechAudioContentType { get; }

    public string? TextSpeechAudioFileName { get; }

    /// <summary>
    /// Either null or strictly positive.
    /// </summary>
    public float? TextSpeechAudioDurationSeconds { get; }

    public string? TextSpeechAudioSignature { get; }

    /// <summary>
    /// Never null. It is an empty list when no cues were passed.
    /// </summary>
    public IReadOnlyList<SceneTimelineMouthCue> TextSpeechMouthCues { get; }

    public string? HighlightMode { get; }

    public string? HighlightColorHex { get; }

    /// <summary>
    /// Within [0, 4].
    /// </summary>
    public float HighlightIntensity { get; }

    public string? CutawayMode { get; }

    /// <summary>
    /// When set, this is finite and within [0, 1]. The same holds for the end value.
    /// </summary>
    public float? CutawayOpacityStart { get; }

    public float? CutawayOpacityEnd { get; }

    public Vector3Value? CutawayClipPlaneNormal { get; }

    public float? CutawayClipPlanePositionStart { get; }

    public float? CutawayClipPlanePositionEnd { get; }

    /// <summary>
    /// At least 1.
    /// </summary>
    public int PathRepeatCount { get; }

    public string? PathDirection { get; }

    public float PathStartNormalized { get; }

    public string? PathAlignModeOverride { get; }

    public bool? PathVisible { get; }

    /// <summary>
    /// At least 0.1, with no upper limit.
    /// </summary>
    public float AutoTransformSpeedDeg { get; }

    /// <summary>
    /// Within [-90, 90]. The Z tilt has the same range and defaults to 23.4.
    /// </summary>
    public float AutoTransformAxisTiltX { get; }

    public float AutoTransformAxisTiltZ { get; }

    /// <summary>
    /// At least 1.
    /// </summary>
    public int AutoTransformRepeatCount { get; }

    public bool AutoTransformPersistent { get; }

    /// <summary>
    /// Both drift values are within [-20, 20].
    /// </summary>
    public float AutoTransformDriftX { get; }

    public float AutoTransformDriftY { get; }

    /// <summary>
    /// Within [0, 2].
    /// </summary>
    public float AutoTransformScaleAmplitude { get; }

    /// <summary>
    /// Both visibility opacities are within [0, 1].
    /// </summary>
    public float VisibilityOpacityStart { get; }

    public float VisibilityOpacityEnd { get; }

    public bool VisibilityPersistent { get; }

    /// <summary>
    /// Within [0, 1].
    /// </summary>
    public float CameraFollowSmoothing { get; }

    public Vector3Value? CameraFollowOffset { get; }

    public string? ChoiceTitle { get; }

    /// <summary>
    /// Never null, and may be empty.
    /// </summary>
    public IReadOnlyList<InteractiveChoiceOption> ChoiceOptions { get; }

    public InteractiveChoiceStyle? ChoiceStyle { get; }

    public InteractiveChoiceInputMode ChoiceInputMode { get; }

    public string? ChoiceTextInputPlaceholder { get; }

    public string? ChoiceTextInputValidationExpression { get; }

    public string? ChoiceTextInputResultVariableKey { get; }

    public string? ChoiceTextInputSubmitLabel { get; }

    public string? ScriptId { get; }

    public string? ScriptEventMode { get; }

    public AssetId? VideoAssetId { get; }

    public bool VideoLoop { get; }

    public bool VideoMuted { get; }

    public string? SpriteAnimationName { get; }

    public bool SpriteFlipX { get; }

    public bool? SpriteAutoFlipByDirection { get; }

    public string? SpriteStateName { get; }

    public string? SpriteFacingPolicy { get; }

    public string? CapturedPoseId { get; }

    public IReadOnlyList<PoseBoneRotation> CapturedPoseBoneRotations { get; }

    public IReadOnlyList<PoseBlendshapeWeight> CapturedPoseBlendshapeWeights { get; }

    /// <summary>
    /// Never null. It is an empty list when no shots were passed.
    /// </summary>
    public IReadOnlyList<CameraRigShot> CameraRigShots { get; }

    /// <summary>
    /// Never null. It defaults to "Replace".
    /// </summary>
    public string CameraRigPlaybackMode { get; }

    /// <summary>
    /// Zero or greater.
    /// </summary>
    public float CameraRigCrossfadeSeconds { get; }

    public string? BeatGroupId { get; }
}
