/*
 * Holds two immutable message records with value equality: style settings for an interactive
 * choice display, and an error payload of code, message and optional string details.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Sized fields fall back to fixed defaults, such as a title size of 32 and an opacity of 0.85,
/// while optional fields stay null when not supplied.
/// </summary>
public sealed record InteractiveChoiceStyleDto(
    string? TitleFontFamily = null,
    float TitleFontSize = 32,
    string? TitleColor = null,
    string? OptionFontFamily = null,
    float OptionFontSize = 22,
    string? OptionColor = null,
    string? OptionHoverColor = null,
    string? OptionBackgroundColor = null,
    string? OptionHoverBackgroundColor = null,
    string? BackgroundColor = null,
    float BackgroundOpacity = 0.85f,
    float BorderRadius = 12,
    float OptionBorderRadius = 8,
    float Padding = 24,
    float OptionPadding = 14,
    string Layout = "Vertical",
    float Gap = 12,
    string? Presentation = null,
    string? Animation = null,
    float? BackdropBlurPx = null,
    bool? BackdropEnabled = null,
    string? HeaderImageUrl = null,
    float? HeaderImageHeight = null,
    string? HeaderImageFit = null,
    string? BorderColor = null,
    float? BorderWidth = null,
    string? ShadowColor = null,
    float? ShadowBlurPx = null);

/// <summary>
/// Details defaults to null rather than an empty dictionary when omitted.
/// </summary>
public sealed record BridgeErrorDto(
    string Code,
    string Message,
    IReadOnlyDictionary<string, string>? Details = null);
