/*
 * Cutaway settings for a scene node: a mode string, a clip plane given by a normal vector and a
 * position, and an opacity.
 */
using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;

public sealed record CutawaySettingsDto(
    [property: JsonPropertyName("mode")] string Mode,
    [property: JsonPropertyName("clip_plane_normal")] Vector3Dto ClipPlaneNormal,
    [property: JsonPropertyName("clip_plane_position")] float ClipPlanePosition,
    [property: JsonPropertyName("opacity")] float Opacity);
