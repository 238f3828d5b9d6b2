/*
 * Highlight settings: a mode string, a colour string keyed color_hex, and a float intensity.
 */
using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeHighlightDto(
    [property: JsonPropertyName("mode")] string Mode,
    [property: JsonPropertyName("color_hex")] string ColorHex,
    [property: JsonPropertyName("intensity")] float Intensity);
