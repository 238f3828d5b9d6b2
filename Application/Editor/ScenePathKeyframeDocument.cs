namespace MeldeTro.Application.Editor;

using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;

/// <summary>
/// 游戏内 3D 视角路径中的单个关键帧数据。
/// </summary>
/// <param name="KeyframeId">关键帧 ID。</param>
/// <param name="Name">关键帧名称。</param>
/// <param name="Zoom">镜头拉远程度。</param>
/// <param name="Rotation">水平环绕角。</param>
/// <param name="Height">垂直高度。</param>
/// <param name="Distance">镜头距目标距离。</param>
/// <param name="Perspective">画面广角/透视程度。</param>
/// <param name="TargetX">目标点 X。</param>
/// <param name="TargetY">目标点 Y。</param>
/// <param name="TargetZ">目标点 Z。</param>
/// <param name="HoldDurationSeconds">保持原姿态的时长（秒）。</param>
/// <param name="CaptionTitle">旁白文字栏标题。</param>
/// <param name="CaptionText">旁白文字栏正文。</param>
/// <param name="CaptionStyle">文字栏样式。</param>
/// <param name="CaptionTargetNodeId">旁白绑定的 Live2D 模型节点。</param>
/// <param name="CaptionSpeechEnabled">旁白关键帧显示时是否同步启动 TTS 朗读。</param>
/// <param name="CaptionSpeechRate">旁白朗读语速倍率。</param>
/// <param name="CaptionSpeechPitch">旁白朗读音调倍率。</param>
/// <param name="CaptionSpeechVoiceName">旁白朗读使用的本地 TTS 音色。</param>
public sealed record ScenePathKeyframeDocument(
    string KeyframeId,
    string Name,
    float Zoom,
    float Rotation,
    float Height,
    float Distance,
    float Perspective,
    float TargetX,
    float TargetY,
    float TargetZ,
    float HoldDurationSeconds,
    string CaptionTitle,
    string CaptionText,
    ScenePathTextStyle CaptionStyle,
    SceneNodeId? CaptionTargetNodeId,
    bool CaptionSpeechEnabled,
    float CaptionSpeechRate,
    float CaptionSpeechPitch,
    string CaptionSpeechVoiceName);
