/*
 * Immutable material record whose CustomTextureDataUrl is optional and is null when omitted.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeMaterialDto(
    string TexturePreset,
    string TextureAssetId,
    string ColorHex,
    string? CustomTextureDataUrl = null);
