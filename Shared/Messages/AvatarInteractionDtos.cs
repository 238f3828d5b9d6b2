/*
 * Immutable records carrying avatar interaction settings, a project avatar export request and its
 * result. Any optional member left out stays null.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record AvatarChoiceDto(string Label, string? Value = null, string? Url = null);

public sealed record AvatarNavItemDto(string Icon, string Label, string? Url = null, string? Value = null);

/// <summary>
/// Size is an unchecked int, and Emotions and NavItems are null rather than empty when omitted, so
/// readers must check for null.
/// </summary>
public sealed record AvatarInteractionDto(
    bool ShowEmotionButtons,
    bool ShowTextInput,
    bool Draggable,
    int Size,
    IReadOnlyList<AvatarEmotionButtonDto>? Emotions = null,
    string? TextInputPlaceholder = null,
    IReadOnlyList<AvatarNavItemDto>? NavItems = null);

public sealed record ProjectAvatarExportCommandDto(
    string ProjectId,
    string ConfigJson,
    string VrmAssetId,
    string SuggestedName,
    string[]? AnimationAssetIds = null);

/// <summary>
/// OutputPath and Message are both optional, whether Success is true or false.
/// </summary>
public sealed record ProjectAvatarExportResponseDto(
    bool Success,
    string? OutputPath = null,
    string? Message = null);
