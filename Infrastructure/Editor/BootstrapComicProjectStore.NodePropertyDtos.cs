/*
 * Declares private immutable record shapes nested in the store for scene node data: tile
 * properties, a named expression with float weights, a material's texture and colour, and light
 * settings whose optional values may be absent.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeTro.Domain.Projects;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed record RalbetixNodePropsDto(
        string Tipo,
        bool? Colision,
        string? Notas);

    /// <summary>
    /// Weights are exposed only through a read-only dictionary interface, keyed by string.
    /// </summary>
    private sealed record CustomExpressionDto(
        string Name,
        IReadOnlyDictionary<string, float> MorphTargetWeights);

    /// <summary>
    /// CustomTextureDataUrl defaults to null, so callers may omit it.
    /// </summary>
    private sealed record SceneNodeMaterialDto(
        string TexturePreset,
        string TextureAssetId,
        string ColorHex,
        string? CustomTextureDataUrl = null);

    private sealed partial record SceneLightSettingsDto(
        string ColorHex,
        float? Intensity,
        float? Range,
        bool? CastShadows,
        string EffectPreset,
        string? AnimationPreset = null,
        float? AnimationSpeed = null,
        bool? ShowBeam = null,
        float? BeamOpacity = null);
}
