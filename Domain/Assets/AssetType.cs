/*
 * Kinds of asset; Unknown is zero and so the default value.
 */
namespace MeldeTro.Domain.Assets;

public enum AssetType
{
    Unknown,
    Image,
    Background,
    Prop,
    Pose,
    Animation,
    Audio,
    Video,
    Model3D
}
