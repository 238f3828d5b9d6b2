/*
 * Enums for scene nodes, exploration, interactive choices, runtime scripts, proximity zones,
 * object paths and camera rigs. The project store writes them as names with ToString and reads
 * them back with case-insensitive Enum.TryParse. Several enums declare aliases that share a value
 * with an earlier member.
 */
namespace MeldeTro.Domain.Scenes;

public enum SceneNodeKind
{
    Generic,
    Character,
    Prop,
    Background2D,
    Light,
    Camera,
    /// <summary>
    /// Shares Camera's value 5, and implicit numbering continues from it, so Group is 6 rather than
    /// 7; parsing either name yields the same value.
    /// </summary>
    VirtualCamera = Camera,
    Group,
    SubSceneInstance,
    Emitter,
    WaterSurface,
    StarterPoint,
    AudioEmitter,
    /// <summary>
    /// Alias of AudioEmitter (11), so Sprite2D after it is 12 and Sprite is also 12.
    /// </summary>
    Sound = AudioEmitter,
    Sprite2D,
    Sprite = Sprite2D
}

public enum ExplorationControllerMode
{
    FreeCamera,
    FirstPerson,
    FreeLook,
    None,
    WalkerFps,
    /// <summary>
    /// Differs from WalkerFps only in case but is a separate value: WalkerFps is 4 and WalkerFPS is
    /// 5.
    /// </summary>
    WalkerFPS
}

public enum FormSlotInteractionMode
{
    ClickThrough,
    Billboard,
    AssetPickerAndDirectUpload
}

public enum ScenePathTextStyle
{
    Balloon,
    Caption
}

public enum PanelPresentationMode
{
    Static,
    Spatial3D,
    Diorama3D
}

public enum SceneProjectionMode
{
    Perspective
}

public enum SceneLightEffectPreset
{
    Soft,
    None
}

public enum SceneBackgroundFitMode
{
    Cover,
    Fill
}

public enum CameraMotionPreset
{
    None
}

public enum SceneTimelineEasing
{
    Linear
}

public enum SceneTimelineClipType
{
    Narration
}

public enum SceneTimelineCameraCutMode
{
    Cut,
    Hard
}

public enum PlayerSpawnMode
{
    SceneDefault,
    SceneSpawn
}

public enum InteractiveChoiceInputMode
{
    Options,
    Button,
    Both
}

public enum InteractiveChoicePresentation
{
    FullScreenBackdrop,
    Inline
}

public enum InteractiveChoiceAnimation
{
    FadeIn,
    Spring
}

public enum InteractiveChoiceLayout
{
    Vertical
}

public enum RuntimeVariableType
{
    Number,
    String,
    Boolean
}

/// <summary>
/// Has no members: the store's failed parse falls back to default, which is the value 0, and
/// ToString writes that as the digit 0.
/// </summary>
public enum RuntimeScriptTrigger
{

}

public enum RuntimeScriptActionType
{

}

public enum WaypointOrientationMode
{
    Free
}

public enum SceneNodeHighlightMode
{
    None,
    Glow
}

public enum ProximityZoneShape
{
    Sphere
}

public enum ProximityTriggerMode
{
    WhileInside
}

public enum ProximityTargetType
{
    Player,
    Node
}

public enum ProximityActionType
{
    RunScript
}

public enum ObjectPathInterpolation
{
    CatmullRom,
    Linear
}

public enum ObjectPathAlignMode
{
    Tangent,
    TargetObject,
    Orbit
}

public enum ObjectPathSurfaceFollowMode
{
    None
}

public enum CutawayMode
{
    None,
    XRay
}

public enum CameraRigTransitionMode
{
    Cut
}
