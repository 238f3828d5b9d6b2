/*
 * Immutable records carrying text-to-speech requests and replies, a launch command and a scene
 * inspector query; the preview and render commands share the same text, voice, rate, pitch and
 * optional language fields.
 */
namespace MeldeTro.Shared.Messages;

public sealed record TtsVoicesResponseDto(IReadOnlyList<TtsVoiceOptionDto> Voices);

public sealed record TtsPreviewCommandDto(string Text, string VoiceName, float Rate, float Pitch, string? Language = null);

public sealed record TtsStopCommandDto();

public sealed record VroidLaunchCommandDto();

public sealed record TtsAudioRenderCommandDto(string Text, string VoiceName, float Rate, float Pitch, string? Language = null);

public sealed record TtsMouthCueDto(float StartSeconds, float EndSeconds, string Value);

/// <summary>
/// The audio comes back as optional Base64 text with its content type and file name, together with
/// its duration and timed mouth cues.
/// </summary>
public sealed record TtsAudioRenderResponseDto(bool Success, string? Base64Content, string? ContentType, string? FileName, float DurationSeconds, IReadOnlyList<TtsMouthCueDto> MouthCues, string? Message = null);

public sealed record SceneInspectorQueryDto(string? ProjectId, string? PageId, string? PanelId, IReadOnlyList<string> NodeIds);
