namespace MeldeTro.Shared.Messages;

/// <summary>One micro gesture in an idle block.</summary>
public sealed record AvatarMicroGestureDto(
    string Animation,
    float Probability,
    float MinInterval
);

/// <summary>Server → client: character metadata.</summary>
public sealed record AvatarCharacterDto(
    string VrmAssetId,
    string Name,
    float Height
);

/// <summary>
/// Server → client: idle behaviour of the character.
/// </summary>
public sealed record AvatarIdleDto(
    string BaseAnimation,
    IReadOnlyList<AvatarMicroGestureDto> MicroGestures,
    string BaseEmotion,
    float[] BlinkInterval
);

/// <summary>
/// Server → client: welcome panel after connect.
/// </summary>
public sealed record AvatarWelcomeDto(
    string Text,
    string Animation,
    string Emotion,
    bool UseTts,
    string Voice,
    IReadOnlyList<AvatarChoiceDto>? Choices = null
);

/// <summary>
/// Server → client: conversation state from a manifest section.
/// </summary>
public sealed record AvatarSectionDto(
    string Id,
    string MatchType,
    string MatchValue,
    string Dialogue,
    string Animation,
    string Emotion,
    IReadOnlyList<AvatarChoiceDto>? Choices = null
);

/// <summary>
/// One emotion button. Animation defaults to null when left out, so code reading it must handle
/// buttons that carry only a preset, emoji and label. Being a record, buttons with equal fields
/// compare equal.
/// </summary>
public sealed record AvatarEmotionButtonDto(
    string Preset,
    string Emoji,
    string Label,
    string? Animation = null
);
