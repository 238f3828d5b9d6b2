namespace MeldeTro.Application.Editor;

using System.Collections.Generic;
using MeldeTro.Application.Assets;

/// <summary>
/// 水面组件编辑文档。
/// </summary>
public sealed record SceneWaterSurfaceSettingsDocument(
    string ColorHex,
    float Opacity,
    float Width,
    float Depth,
    float WaveHeight,
    float WaveSpeed,
    float FoamAmount,
    bool DebugDrawBounds);

/// <summary>
/// 音频发射器组件编辑文档。
/// </summary>
public sealed record SceneAudioEmitterSettingsDocument(
    bool Enabled,
    string AudioAssetId,
    string AudioAssetName,
    float Volume,
    bool Loop,
    float MinDistance,
    float MaxDistance,
    string RolloffMode,
    string TargetMode,
    bool AutoPlay,
    bool DebugDrawRange);

/// <summary>
/// 精灵动画组件编辑文档。
/// </summary>
public sealed record SceneSprite2DSettingsDocument(
    string InitialAnimation,
    bool Billboard3D,
    bool FlipX,
    bool AutoFlipByDirection,
    bool StateMachineEnabled,
    string StateMachineInitialState,
    IReadOnlyDictionary<string, SpriteStateValueDocument> StateMachineParams);
