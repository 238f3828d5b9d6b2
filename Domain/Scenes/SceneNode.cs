/*
 * Holds the editable state of one scene object: its name, kind, transform, model, pose, expression
 * and animation, plus display flags, physics, material and one optional settings block per special
 * kind. The constructor and setters normalize input as they store it: they trim text, turn blank
 * strings into null, clamp numbers and replace null objects with default instances. Kind decides
 * which settings block exists. The constructor and ReplaceModel keep only the block that matches
 * the current kind, and each Update...Settings method refuses nodes of any other kind. Collections
 * are copied into private lists when set and are exposed read-only.
 */
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public sealed class SceneNode
{
    /// <summary>
    /// Rebuilt by UpdatePoseBoneAdjustments, which filters out unusable entries; exposed read-only
    /// through PoseBoneAdjustments.
    /// </summary>
    private readonly List<PoseBoneAdjustment> _poseBoneAdjustments = new();
    /// <summary>
    /// Starts true for every new node and is not a constructor argument; only SetVisibility changes
    /// it.
    /// </summary>
    public bool IsVisible { get; private set; } = true;
    /// <summary>
    /// Readonly, but the constructor assigns it a fresh list; SetProximitySensors then edits that
    /// list in place.
    /// </summary>
    private readonly List<ProximitySensor> _proximitySensors = new();
    /// <summary>
    /// Starts empty for every node; only SetCustomExpressions fills it.
    /// </summary>
    private readonly List<CustomExpression> _customExpressions = new();

    public SceneNode(
        SceneNodeId id,
        string name,
        SceneNodeKind kind,
        Transform3D transform,
        AssetReference? assetReference = null,
        AssetId? poseAssetId = null,
        string? expressionKey = null,
        AssetId? animationAssetId = null,
        float animationNormalizedTime = 0f,
        int animationRepeatCount = 0,
        bool isAnimationPlaying = false,
        IEnumerable<PoseBoneAdjustment>? poseBoneAdjustments = null,
        SceneLightSettings? lightSettings = null,
        SceneEmitterSettings? emitterSettings = null,
        SceneWaterSurfaceSettings? waterSurfaceSettings = null,
        ExplorationStarterPointSettings? explorationStarterPointSettings = null,
        bool isLocked = false,
        bool isWireframe = false,
        SceneNodeHighlight? highlight = null,
        CutawaySettings? cutaway = null,
        ObjectPath? objectPath = null,
        IReadOnlyList<ProximitySensor>? proximitySensors = null,
        bool isPhysicsEnabled = false,
        PhysicsConfig? physicsConfig = null,
        SceneNodeMaterial? material = null,
        string? subSceneSourceSceneId = null,
        string? subSceneSourcePanelId = null,
        string? subSceneSourceName = null,
        SceneAudioEmitterSettings? audioEmitterSettings = null,
        Sprite2DSettings? sprite2DSettings = null,
        float expressionBlendWeight = 1f,
        SceneVirtualCameraSettings? virtualCameraSettings = null,
        RalbetixNodeProps? ralbetixProps = null)
    {
        // Null, empty or whitespace-only names are rejected; the stored name is trimmed, e.g. "
        // Tree " becomes "Tree".
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Node name is required.", nameof(name));
        }

        Id = id;
        Name = name.Trim();
        Kind = kind;
        Transform = transform;
        AssetReference = assetReference;
        PoseAssetId = poseAssetId;
        // A blank key means no expression and is stored as null.
        ExpressionKey = string.IsNullOrWhiteSpace(expressionKey) ? null : expressionKey.Trim();
        // The weight is kept within 0..1, e.g. 1.5 becomes 1 and -0.2 becomes 0; ApplyExpression
        // applies the same rule.
        ExpressionBlendWeight = Math.Clamp(expressionBlendWeight, 0f, 1f);
        AnimationAssetId = animationAssetId;
        // Normalized time is a 0..1 fraction; out-of-range values are clamped to the nearest end.
        AnimationNormalizedTime = Math.Clamp(animationNormalizedTime, 0f, 1f);
        // Negative repeat counts become 0.
        AnimationRepeatCount = Math.Max(animationRepeatCount, 0);
        // Playing requires an animation asset, so isAnimationPlaying true with no asset is stored
        // as false.
        IsAnimationPlaying = animationAssetId.HasValue && isAnimationPlaying;
        // Each settings block below exists only for its matching kind. A matching node with no
        // supplied settings gets defaults, and a non-matching node gets null even if settings were
        // passed, e.g. lightSettings given for an Emitter node are discarded.
        LightSettings = kind == SceneNodeKind.Light
            ? lightSettings ?? SceneLightSettings.CreateDefault()
            : null;
        EmitterSettings = kind == SceneNodeKind.Emitter
            ? emitterSettings ?? SceneEmitterSettings.CreateDefault()
            : null;
        WaterSurfaceSettings = kind == SceneNodeKind.WaterSurface
            ? waterSurfaceSettings ?? SceneWaterSurfaceSettings.CreateDefault()
            : null;
        ExplorationStarterPointSettings = kind == SceneNodeKind.StarterPoint
            ? explorationStarterPointSettings ?? ExplorationStarterPointSettings.CreateDefault()
            : null;
        AudioEmitterSettings = kind == SceneNodeKind.AudioEmitter
            ? audioEmitterSettings ?? SceneAudioEmitterSettings.CreateDefault()
            : null;
        Sprite2DSettings = kind == SceneNodeKind.Sprite2D
            ? sprite2DSettings ?? Sprite2DSettings.CreateDefault()
            : null;
        VirtualCameraSettings = kind == SceneNodeKind.Camera
            ? virtualCameraSettings ?? SceneVirtualCameraSettings.CreateDefault()
            : null;
        IsLocked = isLocked;
        IsWireframe = isWireframe;
        IsPhysicsEnabled = isPhysicsEnabled;
        // Null physics, highlight and cutaway inputs are replaced with the types' own default
        // instances instead of being stored as null.
        PhysicsConfig = physicsConfig ?? PhysicsConfig.Default;
        // Normalize returns null for a null or empty material and trims the rest, so an empty
        // material is stored as no material.
        Material = SceneNodeMaterial.Normalize(material);
        // The sub-scene source fields are set only here, since their properties have no setter;
        // blank values become null.
        SubSceneSourceSceneId = string.IsNullOrWhiteSpace(subSceneSourceSceneId) ? null : subSceneSourceSceneId.Trim();
        SubSceneSourcePanelId = string.IsNullOrWhiteSpace(subSceneSourcePanelId) ? null : subSceneSourcePanelId.Trim();
        SubSceneSourceName = string.IsNullOrWhiteSpace(subSceneSourceName) ? null : subSceneSourceName.Trim();
        Highlight = highlight ?? SceneNodeHighlight.None;
        Cutaway = cutaway ?? CutawaySettings.None;
        ObjectPath = objectPath;
        // A copy is taken so that later changes to the caller's list do not reach the node; null
        // gives an empty list.
        _proximitySensors = proximitySensors is not null
            ? new List<ProximitySensor>(proximitySensors)
            : [];
        // Goes through the same Normalize call as SetRalbetixProps, so both paths store the same
        // form.
        RalbetixProps = RalbetixNodeProps.Normalize(ralbetixProps);
        // Runs last and reuses the public update method, so the constructor and later edits apply
        // the same filtering to bone adjustments.
        UpdatePoseBoneAdjustments(poseBoneAdjustments);
    }

    public SceneNodeId Id { get; }
    public string Name { get; private set; }
    public SceneNodeKind Kind { get; private set; }
    public Transform3D Transform { get; private set; }
    public AssetReference? AssetReference { get; private set; }
    public AssetId? PoseAssetId { get; private set; }
    public string? ExpressionKey { get; private set; }
    public float ExpressionBlendWeight { get; private set; }
    public AssetId? AnimationAssetId { get; private set; }
    public float AnimationNormalizedTime { get; private set; }
    public int AnimationRepeatCount { get; private set; }
    public bool IsAnimationPlaying { get; private set; }
    public SceneLightSettings? LightSettings { get; private set; }
    public SceneEmitterSettings? EmitterSettings { get; private set; }
    public SceneWaterSurfaceSettings? WaterSurfaceSettings { get; private set; }
    public ExplorationStarterPointSettings? ExplorationStarterPointSettings { get; private set; }
    public SceneAudioEmitterSettings? AudioEmitterSettings { get; private set; }
    public Sprite2DSettings? Sprite2DSettings { get; private set; }
    public SceneVirtualCameraSettings? VirtualCameraSettings { get; private set; }
    public IReadOnlyList<PoseBoneAdjustment> PoseBoneAdjustments => _poseBoneAdjustments;
    public bool IsLocked { get; private set; }
    public bool IsWireframe { get; private set; }
    public SceneNodeMaterial? Material { get; private set; }
    public RalbetixNodeProps RalbetixProps { get; private set; }
    public string? SubSceneSourceSceneId { get; }
    public string? SubSceneSourcePanelId { get; }
    public string? SubSceneSourceName { get; }
    public bool IsPhysicsEnabled { get; private set; }

    public PhysicsConfig PhysicsConfig { get; private set; }
    public SceneNodeHighlight Highlight { get; private set; }
    public CutawaySettings Cutaway { get; private set; }
    public ObjectPath? ObjectPath { get; private set; }
    public IReadOnlyList<ProximitySensor> ProximitySensors => _proximitySensors;
    public IReadOnlyList<CustomExpression> CustomExpressions => _customExpressions;

    /// <summary>
    /// Same rule as the constructor: blank names throw and the stored name is trimmed.
    /// </summary>
    public void Rename(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Node name is required.", nameof(name));
        }

        Name = name.Trim();
    }

    public void UpdateTransform(Transform3D transform)
    {
        Transform = transform;
    }

    /// <summary>
    /// Always swaps the model reference; the settings blocks change only when the kind changes.
    /// </summary>
    public void ReplaceModel(AssetReference assetReference, SceneNodeKind kind)
    {
        // The null check comes before any assignment, so the old reference stays in place if this
        // throws.
        ArgumentNullException.ThrowIfNull(assetReference);

        AssetReference = assetReference;
        // With the same kind, the existing settings, including any edits to them, are kept as they
        // are.
        if (kind == Kind)
        {
            return;
        }

        // For a new kind, every settings block that does not match it is cleared, and the matching
        // one keeps any existing value or gets defaults. For example, Light to Emitter drops
        // LightSettings and creates default EmitterSettings. Pose, expression and animation state
        // are not touched.
        Kind = kind;
        if (kind != SceneNodeKind.Light)
        {
            LightSettings = null;
        }
        else
        {
            LightSettings ??= SceneLightSettings.CreateDefault();
        }

        if (kind != SceneNodeKind.Emitter)
        {
            EmitterSettings = null;
        }
        else
        {
            EmitterSettings ??= SceneEmitterSettings.CreateDefault();
        }

        if (kind != SceneNodeKind.WaterSurface)
        {
            WaterSurfaceSettings = null;
        }
        else
        {
            WaterSurfaceSettings ??= SceneWaterSurfaceSettings.CreateDefault();
        }

        if (kind != SceneNodeKind.StarterPoint)
        {
            ExplorationStarterPointSettings = null;
        }
        else
        {
            ExplorationStarterPointSettings ??= ExplorationStarterPointSettings.CreateDefault();
        }

        if (kind != SceneNodeKind.AudioEmitter)
        {
            AudioEmitterSettings = null;
        }
        else
        {
            AudioEmitterSettings ??= SceneAudioEmitterSettings.CreateDefault();
        }

        if (kind != SceneNodeKind.Sprite2D)
        {
            Sprite2DSettings = null;
        }
        else
        {
            Sprite2DSettings ??= Sprite2DSettings.CreateDefault();
        }

        if (kind != SceneNodeKind.Camera)
        {
            VirtualCameraSettings = null;
        }
        else
        {
            VirtualCameraSettings ??= SceneVirtualCameraSettings.CreateDefault();
        }
    }

    public void SetVisibility(bool isVisible)
    {
        IsVisible = isVisible;
    }

    public void SetLocked(bool isLocked)
    {
        IsLocked = isLocked;
    }

    public void SetWireframe(bool isWireframe)
    {
        IsWireframe = isWireframe;
    }

    /// <summary>
    /// Normalized the same way as in the constructor, so an empty material clears it.
    /// </summary>
    public void SetMaterial(SceneNodeMaterial? material)
    {
        Material = SceneNodeMaterial.Normalize(material);
    }

    public void SetRalbetixProps(RalbetixNodeProps? ralbetixProps)
    {
        RalbetixProps = RalbetixNodeProps.Normalize(ralbetixProps);
    }

    public void SetPhysicsEnabled(bool isPhysicsEnabled)
    {
        IsPhysicsEnabled = isPhysicsEnabled;
    }

    /// <summary>
    /// Null restores the default config rather than storing null.
    /// </summary>
    public void SetPhysicsConfig(PhysicsConfig? physicsConfig)
    {
        PhysicsConfig = physicsConfig ?? PhysicsConfig.Default;
    }

    /// <summary>
    /// Null resets to SceneNodeHighlight.None, whose IsActive is false.
    /// </summary>
    public void SetHighlight(SceneNodeHighlight? highlight)
    {
        Highlight = highlight ?? SceneNodeHighlight.None;
    }

    public void SetCutaway(CutawaySettings? cutaway)
    {
        Cutaway = cutaway ?? CutawaySettings.None;
    }

    public void SetObjectPath(ObjectPath? objectPath)
    {
        ObjectPath = objectPath;
    }

    /// <summary>
    /// Replaces the whole list in place; null or empty input leaves no sensors.
    /// </summary>
    public void SetProximitySensors(IReadOnlyList<ProximitySensor>? sensors)
    {
        _proximitySensors.Clear();
        if (sensors is not null)
        {
            _proximitySensors.AddRange(sensors);
        }
    }

    /// <summary>
    /// Replaces all custom expressions; null clears them.
    /// </summary>
    public void SetCustomExpressions(IReadOnlyList<CustomExpression>? customExpressions)
    {
        _customExpressions.Clear();
        if (customExpressions is not null)
        {
            _customExpressions.AddRange(customExpressions);
        }
    }

    /// <summary>
    /// Setting a pose, even a null one, stops and clears any animation: the asset, time and repeat
    /// count are reset and playing turns off.
    /// </summary>
    public void ApplyPose(AssetId? poseAssetId)
    {
        PoseAssetId = poseAssetId;
        AnimationAssetId = null;
        AnimationNormalizedTime = 0f;
        AnimationRepeatCount = 0;
        IsAnimationPlaying = false;
    }

    /// <summary>
    /// Uses the constructor's normalization: a blank key becomes null and the weight is clamped to
    /// 0..1.
    /// </summary>
    public void ApplyExpression(string? expressionKey, float expressionBlendWeight = 1f)
    {
        ExpressionKey = string.IsNullOrWhiteSpace(expressionKey) ? null : expressionKey.Trim();
        ExpressionBlendWeight = Math.Clamp(expressionBlendWeight, 0f, 1f);
    }

    /// <summary>
    /// Applies the constructor's clamping. Unlike ApplyPose, it leaves PoseAssetId as it is, and a
    /// null asset stops playback whatever isPlaying says.
    /// </summary>
    public void ApplyAnimation(
        AssetId? animationAssetId,
        float animationNormalizedTime,
        int animationRepeatCount,
        bool isPlaying)
    {
        AnimationAssetId = animationAssetId;
        AnimationNormalizedTime = Math.Clamp(animationNormalizedTime, 0f, 1f);
        AnimationRepeatCount = Math.Max(animationRepeatCount, 0);
        IsAnimationPlaying = animationAssetId.HasValue && isPlaying;
    }

    /// <summary>
    /// The kind check runs first, so a null argument on a non-light node throws
    /// InvalidOperationException, not ArgumentNullException.
    /// </summary>
    public void UpdateLightSettings(SceneLightSettings lightSettings)
    {
        if (Kind != SceneNodeKind.Light)
        {
            throw new InvalidOperationException("Light settings can only be updated on light nodes.");
        }

        LightSettings = lightSettings ?? throw new ArgumentNullException(nameof(lightSettings));
    }

    /// <summary>
    /// Same pattern as UpdateLightSettings: a wrong kind throws first, then a null argument throws;
    /// the other Update...Settings methods follow it too.
    /// </summary>
    public void UpdateVirtualCameraSettings(SceneVirtualCameraSettings settings)
    {
        if (Kind != SceneNodeKind.Camera)
        {
            throw new InvalidOperationException("Virtual camera settings can only be updated on camera nodes.");
        }

        VirtualCameraSettings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    public void UpdateEmitterSettings(SceneEmitterSettings emitterSettings)
    {
        if (Kind != SceneNodeKind.Emitter)
        {
            throw new InvalidOperationException("Emitter settings can only be updated on emitter nodes.");
        }

        EmitterSettings = emitterSettings ?? throw new ArgumentNullException(nameof(emitterSettings));
    }

    public void UpdateWaterSurfaceSettings(SceneWaterSurfaceSettings waterSurfaceSettings)
    {
        if (Kind != SceneNodeKind.WaterSurface)
        {
            throw new InvalidOperationException("Water surface settings can only be updated on water surface nodes.");
        }

        WaterSurfaceSettings = waterSurfaceSettings ?? throw new ArgumentNullException(nameof(waterSurfaceSettings));
    }

    public void UpdateExplorationStarterPointSettings(ExplorationStarterPointSettings settings)
    {
        if (Kind != SceneNodeKind.StarterPoint)
        {
            throw new InvalidOperationException("Exploration starter point settings can only be updated on starter point nodes.");
        }

        ExplorationStarterPointSettings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    public void UpdateAudioEmitterSettings(SceneAudioEmitterSettings audioEmitterSettings)
    {
        if (Kind != SceneNodeKind.AudioEmitter)
        {
            throw new InvalidOperationException("Audio emitter settings can only be updated on audio emitter nodes.");
        }

        AudioEmitterSettings = audioEmitterSettings ?? throw new ArgumentNullException(nameof(audioEmitterSettings));
    }

    public void UpdateSprite2DSettings(Sprite2DSettings settings)
    {
        if (Kind != SceneNodeKind.Sprite2D)
        {
            throw new InvalidOperationException("Sprite2D settings can only be updated on sprite 2D nodes.");
        }

        Sprite2DSettings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    /// <summary>
    /// Rebuilds the list from scratch, so null input leaves no adjustments and each call discards
    /// the earlier ones.
    /// </summary>
    public void UpdatePoseBoneAdjustments(IEnumerable<PoseBoneAdjustment>? poseBoneAdjustments)
    {
        _poseBoneAdjustments.Clear();

        if (poseBoneAdjustments is null)
        {
            return;
        }

        foreach (var adjustment in poseBoneAdjustments)
        {
            // Entries that are null or have no bone name are skipped without error.
            if (adjustment is null || string.IsNullOrWhiteSpace(adjustment.BoneName))
            {
                continue;
            }

            // Adjustments whose three rotations all lie within 0.0001 of zero count as no rotation
            // and are dropped, e.g. (0.00005, 0, 0) is skipped but (0.0002, 0, 0) is kept.
            if (Math.Abs(adjustment.RotationX) < 0.0001f &&
                Math.Abs(adjustment.RotationY) < 0.0001f &&
                Math.Abs(adjustment.RotationZ) < 0.0001f)
            {
                continue;
            }

            // A new instance with the trimmed bone name is stored. Duplicate bone names are not
            // merged, and entries keep their input order.
            _poseBoneAdjustments.Add(new PoseBoneAdjustment(
                adjustment.BoneName.Trim(),
                adjustment.RotationX,
                adjustment.RotationY,
                adjustment.RotationZ));
        }
    }
}
