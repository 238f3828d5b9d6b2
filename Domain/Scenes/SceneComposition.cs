/*
 * Holds a scene's camera framing, background image and music, camera motion, user path, timeline,
 * runtime variables and scripts, template flag and environment settings in one object whose
 * properties change only through its own methods. The constructor and the framing, music, motion
 * and path setters check their numbers and throw ArgumentOutOfRangeException instead of clamping.
 * Every check runs before any assignment, so a rejected call leaves the stored values as they
 * were. Null optional arguments are replaced with defaults: a target derived from height, a
 * timeline built with 6f, empty lists, and the CreateDefault settings of the exploration, sky and
 * lighting types. Each setter touches only its own group of properties, so the setters can be
 * called in any order.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Composizione 3D minima della scena: camera, prospettiva, target inquadrato.
/// </summary>
public sealed class SceneComposition
{
    /// <summary>
    /// Zoom and distance must be strictly positive, perspective must lie strictly between 0 and
    /// 180, music volume must be within 0 to 1 inclusive, and both durations must be strictly
    /// positive. Rotation and height are not checked, so negative values are stored as given.
    /// </summary>
    public SceneComposition(
        float zoom,
        float rotation,
        float height,
        float distance,
        float perspective,
        SceneProjectionMode projectionMode = SceneProjectionMode.Perspective,
        SceneBackgroundFitMode backgroundFitMode = SceneBackgroundFitMode.Cover,
        AssetId? backgroundAssetId = null,
        AssetId? backgroundMusicAssetId = null,
        float backgroundMusicVolume = 0.28f,
        bool backgroundMusicLoop = true,
        Vector3Value? target = null,
        PanelPresentationMode presentationMode = PanelPresentationMode.Static,
        CameraMotionPreset motionPreset = CameraMotionPreset.None,
        SceneNodeId? motionTargetNodeId = null,
        float motionDurationSeconds = 2.5f,
        float pathTransitionSeconds = 1.4f,
        IReadOnlyList<ScenePathKeyframe>? pathKeyframes = null,
        SceneTimeline? timeline = null,
        IReadOnlyList<RuntimeVariableDefinition>? runtimeVariables = null,
        IReadOnlyList<RuntimeScriptDefinition>? runtimeScripts = null,
        bool isReusableTemplate = false,
        string? reusableTemplateName = null,
        ExplorationSettings? explorationSettings = null,
        SceneSkySettings? skySettings = null,
        SceneLightingSettings? lightingSettings = null,
        string? constructionModeJson = null,
        string? brickModeJson = null)
    {
        if (zoom <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(zoom));
        }

        if (distance <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(distance));
        }

        // Both bounds are exclusive: 50 passes, while 0 and 180 throw.
        if (perspective <= 0 || perspective >= 180)
        {
            throw new ArgumentOutOfRangeException(nameof(perspective));
        }

        if (backgroundMusicVolume < 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(backgroundMusicVolume));
        }

        if (backgroundMusicVolume > 1f)
        {
            throw new ArgumentOutOfRangeException(nameof(backgroundMusicVolume));
        }

        if (motionDurationSeconds <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(motionDurationSeconds));
        }

        if (pathTransitionSeconds <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(pathTransitionSeconds));
        }

        Zoom = zoom;
        Rotation = rotation;
        Height = height;
        Distance = distance;
        Perspective = perspective;
        ProjectionMode = projectionMode;
        BackgroundFitMode = backgroundFitMode;
        BackgroundAssetId = backgroundAssetId;
        BackgroundMusicAssetId = backgroundMusicAssetId;
        BackgroundMusicVolume = backgroundMusicVolume;
        BackgroundMusicLoop = backgroundMusicLoop;
        // With no target given, one is derived from height by CreateDefaultTarget; for example, a
        // height of 1.6 gives (0, 0.96, 0).
        Target = target ?? CreateDefaultTarget(height);
        PresentationMode = presentationMode;
        MotionPreset = motionPreset;
        MotionTargetNodeId = motionTargetNodeId;
        MotionDurationSeconds = motionDurationSeconds;
        PathTransitionSeconds = pathTransitionSeconds;
        // ToList stores a new list, so later changes to the caller's list do not reach this scene.
        // A null argument becomes an empty list; the same applies to the runtime variables and
        // scripts below.
        PathKeyframes = pathKeyframes?.ToList() ?? [];
        Timeline = timeline ?? new SceneTimeline(6f);
        RuntimeVariables = runtimeVariables?.ToList() ?? [];
        RuntimeScripts = runtimeScripts?.ToList() ?? [];
        IsReusableTemplate = isReusableTemplate;
        // An empty or whitespace-only name is stored as null, and any other name is trimmed, so "
        // Hall  " becomes "Hall".
        ReusableTemplateName = string.IsNullOrWhiteSpace(reusableTemplateName) ? null : reusableTemplateName.Trim();
        ExplorationSettings = explorationSettings ?? ExplorationSettings.CreateDefault();
        SkySettings = skySettings ?? SceneSkySettings.CreateDefault();
        LightingSettings = lightingSettings ?? SceneLightingSettings.CreateDefault();
        // Both JSON strings are stored exactly as given, without parsing or checking.
        ConstructionModeJson = constructionModeJson;
        BrickModeJson = brickModeJson;
    }

    public float Zoom { get; private set; }

    public float Rotation { get; private set; }

    public float Height { get; private set; }

    public float Distance { get; private set; }

    public float Perspective { get; private set; }

    public SceneProjectionMode ProjectionMode { get; private set; }

    public SceneBackgroundFitMode BackgroundFitMode { get; private set; }

    public AssetId? BackgroundAssetId { get; private set; }

    public AssetId? BackgroundMusicAssetId { get; private set; }

    public float BackgroundMusicVolume { get; private set; }

    public bool BackgroundMusicLoop { get; private set; }

    public Vector3Value Target { get; private set; }

    public PanelPresentationMode PresentationMode { get; private set; }

    public CameraMotionPreset MotionPreset { get; private set; }

    public SceneNodeId? MotionTargetNodeId { get; private set; }

    public float MotionDurationSeconds { get; private set; }

    public float PathTransitionSeconds { get; private set; }

    public IReadOnlyList<ScenePathKeyframe> PathKeyframes { get; private set; }

    public SceneTimeline Timeline { get; private set; }

    public IReadOnlyList<RuntimeVariableDefinition> RuntimeVariables { get; private set; }

    public IReadOnlyList<RuntimeScriptDefinition> RuntimeScripts { get; private set; }

    public bool IsReusableTemplate { get; private set; }

    public string? ReusableTemplateName { get; private set; }

    public ExplorationSettings ExplorationSettings { get; private set; }

    public SceneSkySettings SkySettings { get; private set; }

    public SceneLightingSettings LightingSettings { get; private set; }

    public string? ConstructionModeJson { get; private set; }

    public string? BrickModeJson { get; private set; }

    /// <summary>
    /// Passes an explicit target of (0, 1.25, 0) instead of deriving one from height 1.6, which
    /// would give 0.96. Every argument left out keeps the constructor default: volume 0.28, looping
    /// on, 2.5 s of motion and a 1.4 s path transition.
    /// </summary>
    public static SceneComposition CreateDefault()
    {
        return new SceneComposition(
            zoom: 1f,
            rotation: 0f,
            height: 1.6f,
            distance: 5.4f,
            perspective: 50f,
            projectionMode: SceneProjectionMode.Perspective,
            backgroundFitMode: SceneBackgroundFitMode.Cover,
            target: new Vector3Value(0f, 1.25f, 0f),
            presentationMode: PanelPresentationMode.Static);
    }

    /// <summary>
    /// Repeats the constructor's framing checks. If target is omitted, it is recomputed from the
    /// new height rather than keeping the previous target.
    /// </summary>
    public void UpdateFraming(float zoom, float rotation, float height, float distance, float perspective, Vector3Value? target = null)
    {
        if (zoom <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(zoom));
        }

        if (distance <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(distance));
        }

        if (perspective <= 0 || perspective >= 180)
        {
            throw new ArgumentOutOfRangeException(nameof(perspective));
        }

        Zoom = zoom;
        Rotation = rotation;
        Height = height;
        Distance = distance;
        Perspective = perspective;
        Target = target ?? CreateDefaultTarget(height);
    }

    /// <summary>
    /// Null clears the background; no other check is made.
    /// </summary>
    public void SetBackground(AssetId? backgroundAssetId)
    {
        BackgroundAssetId = backgroundAssetId;
    }

    /// <summary>
    /// Both bounds are inclusive, so 0 and 1 are accepted and 1.01 throws. The asset, volume and
    /// loop flag are assigned together only after the check passes.
    /// </summary>
    public void SetBackgroundMusic(AssetId? backgroundMusicAssetId, float volume, bool loop)
    {
        if (volume < 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(volume));
        }

        if (volume > 1f)
        {
            throw new ArgumentOutOfRangeException(nameof(volume));
        }

        BackgroundMusicAssetId = backgroundMusicAssetId;
        BackgroundMusicVolume = volume;
        BackgroundMusicLoop = loop;
    }

    public void SetPresentationMode(PanelPresentationMode presentationMode)
    {
        PresentationMode = presentationMode;
    }

    public void SetProjectionMode(SceneProjectionMode projectionMode)
    {
        ProjectionMode = projectionMode;
    }

    public void SetBackgroundFitMode(SceneBackgroundFitMode backgroundFitMode)
    {
        BackgroundFitMode = backgroundFitMode;
    }

    /// <summary>
    /// The target node may be null; only the duration is checked.
    /// </summary>
    public void SetCameraMotion(CameraMotionPreset motionPreset, SceneNodeId? motionTargetNodeId, float motionDurationSeconds)
    {
        if (motionDurationSeconds <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(motionDurationSeconds));
        }

        MotionPreset = motionPreset;
        MotionTargetNodeId = motionTargetNodeId;
        MotionDurationSeconds = motionDurationSeconds;
    }

    /// <summary>
    /// A null list clears the path to empty. A non-null list is copied, as in the constructor.
    /// </summary>
    public void SetUserPath(float pathTransitionSeconds, IReadOnlyList<ScenePathKeyframe>? pathKeyframes)
    {
        if (pathTransitionSeconds <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(pathTransitionSeconds));
        }

        PathTransitionSeconds = pathTransitionSeconds;
        PathKeyframes = pathKeyframes?.ToList() ?? [];
    }

    public void SetExplorationSettings(ExplorationSettings explorationSettings)
    {
        ExplorationSettings = explorationSettings;
    }

    /// <summary>
    /// Null throws, so SkySettings, which the constructor also fills by default, is never null.
    /// </summary>
    public void SetSkySettings(SceneSkySettings skySettings)
    {
        SkySettings = skySettings ?? throw new ArgumentNullException(nameof(skySettings));
    }

    public void SetLightingSettings(SceneLightingSettings lightingSettings)
    {
        // Null throws here too, keeping LightingSettings non-null.
        LightingSettings = lightingSettings ?? throw new ArgumentNullException(nameof(lightingSettings));
    }

    /// <summary>
    /// The target's Y is 60% of height but never below 0.75, with X and Z at zero. Height 1.6 gives
    /// 0.96; height 1.0 gives 0.6, which is raised to 0.75; a negative height also gives 0.75.
    /// </summary>
    private static Vector3Value CreateDefaultTarget(float height)
    {
        return new Vector3Value(0f, MathF.Max(height * 0.6f, 0.75f), 0f);
    }
}
