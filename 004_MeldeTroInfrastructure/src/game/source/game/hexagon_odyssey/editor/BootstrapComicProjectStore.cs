#nullable enable
using System.Text.Json;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Editor;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Shared.Editor;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private sealed partial record SceneEmitterSettingsDto
    {
        public string? Pattern { get; init; }
        public string? PayloadType { get; init; }
        public string? PayloadSourceId { get; init; }
        public string? PayloadSourceName { get; init; }
        public float? EmissionRate { get; init; }
        public int? BurstCount { get; init; }
        public int? MaxAliveCount { get; init; }
        public float? SpeedMin { get; init; }
        public float? SpeedMax { get; init; }
        public float? SpreadAngleDeg { get; init; }
        public float? LifetimeMinSeconds { get; init; }
        public float? LifetimeMaxSeconds { get; init; }
        public string? GravityMode { get; init; }
        public float? GravityScale { get; init; }
        public string? CollisionMode { get; init; }
        public bool? DebugDrawShape { get; init; }
    }

    private sealed record SceneWaterSurfaceSettingsDto(
        string? ColorHex,
        float? Opacity,
        float? Width,
        float? Depth,
        float? WaveHeight,
        float? WaveSpeed,
        float? FoamAmount,
        bool? DebugDrawBounds);

    private sealed partial record SceneAudioEmitterSettingsDto(
        bool? Enabled,
        string? AudioAssetId,
        string? AudioAssetName,
        float? Volume,
        bool? Loop,
        float? MinDistance,
        float? MaxDistance,
        string? RolloffMode,
        string? TargetMode,
        bool? AutoPlay,
        bool? DebugDrawRange);
}
