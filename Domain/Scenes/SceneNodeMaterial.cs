/*
 * Describes an optional texture preset, texture asset, color and custom texture data for a node.
 * Normalize turns empty input into null and tidies the text fields before storage.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Domain.Scenes;

public sealed record SceneNodeMaterial(
    string? TexturePreset,
    AssetId? TextureAssetId,
    string? ColorHex,
    string? CustomTextureDataUrl = null)
{
    /// <summary>
    /// True when none of the four fields carries a value; blank strings count as missing.
    /// </summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(TexturePreset) &&
        TextureAssetId is null &&
        string.IsNullOrWhiteSpace(ColorHex) &&
        string.IsNullOrWhiteSpace(CustomTextureDataUrl);

    public static SceneNodeMaterial? Normalize(SceneNodeMaterial? material)
    {
        if (material is null || material.IsEmpty)
        {
            return null;
        }

        // The preset is trimmed and lowercased, e.g. " Wood " becomes "wood". The color is only
        // trimmed, and the custom texture data is kept unchanged unless it is blank.
        return new SceneNodeMaterial(
            string.IsNullOrWhiteSpace(material.TexturePreset) ? null : material.TexturePreset.Trim().ToLowerInvariant(),
            material.TextureAssetId,
            string.IsNullOrWhiteSpace(material.ColorHex) ? null : material.ColorHex.Trim(),
            string.IsNullOrWhiteSpace(material.CustomTextureDataUrl) ? null : material.CustomTextureDataUrl);
    }
}
