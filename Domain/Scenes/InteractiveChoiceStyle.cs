/*
 * The constructor normalises every input. A blank string takes a fixed fallback value or becomes
 * null, and each size is either clamped to a range or raised to at least zero, so a caller can
 * pass raw user values. Because this is a record, two styles built from equal inputs compare as
 * equal.
 */
using System;

namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Visual styling for interactive choice HTML overlays.
/// All properties are optional — defaults produce a clean dark theme.
/// </summary>
public sealed record InteractiveChoiceStyle
{
    /// <summary>
    /// Any non-blank string is trimmed. Numbers with a range are clamped into it, and numbers
    /// without an upper limit are only raised to zero.
    /// </summary>
    public InteractiveChoiceStyle(
        string? titleFontFamily = null,
        float titleFontSize = 32,
        string? titleColor = null,
        string? optionFontFamily = null,
        float optionFontSize = 22,
        string? optionColor = null,
        string? optionHoverColor = null,
        string? optionBackgroundColor = null,
        string? optionHoverBackgroundColor = null,
        string? backgroundColor = null,
        float backgroundOpacity = 0.85f,
        float borderRadius = 12,
        float optionBorderRadius = 8,
        float padding = 24,
        float optionPadding = 14,
        InteractiveChoiceLayout layout = InteractiveChoiceLayout.Vertical,
        float gap = 12,
        InteractiveChoicePresentation presentation = InteractiveChoicePresentation.FullScreenBackdrop,
        InteractiveChoiceAnimation animation = InteractiveChoiceAnimation.FadeIn,
        float backdropBlurPx = 8,
        bool backdropEnabled = true,
        string? headerImageUrl = null,
        float headerImageHeight = 120,
        string? headerImageFit = null,
        string? borderColor = null,
        float borderWidth = 0,
        string? shadowColor = null,
        float shadowBlurPx = 0)
    {
        // A blank font family falls back to the fixed font stack; any other value is trimmed and
        // stored.
        TitleFontFamily = string.IsNullOrWhiteSpace(titleFontFamily) ? "Segoe UI, Arial, sans-serif" : titleFontFamily.Trim();
        // Limited to the range 12 to 96. For example, 8 becomes 12 and 120 becomes 96.
        TitleFontSize = System.Math.Clamp(titleFontSize, 12, 96);
        TitleColor = string.IsNullOrWhiteSpace(titleColor) ? "#ffffff" : titleColor.Trim();
        OptionFontFamily = string.IsNullOrWhiteSpace(optionFontFamily) ? "Segoe UI, Arial, sans-serif" : optionFontFamily.Trim();
        // Option text is limited to the range 10 to 72.
        OptionFontSize = System.Math.Clamp(optionFontSize, 10, 72);
        OptionColor = string.IsNullOrWhiteSpace(optionColor) ? "#e0e0e0" : optionColor.Trim();
        OptionHoverColor = string.IsNullOrWhiteSpace(optionHoverColor) ? "#ffffff" : optionHoverColor.Trim();
        OptionBackgroundColor = string.IsNullOrWhiteSpace(optionBackgroundColor) ? "rgba(255,255,255,0.08)" : optionBackgroundColor.Trim();
        OptionHoverBackgroundColor = string.IsNullOrWhiteSpace(optionHoverBackgroundColor) ? "rgba(255,255,255,0.18)" : optionHoverBackgroundColor.Trim();
        BackgroundColor = string.IsNullOrWhiteSpace(backgroundColor) ? "#1a1a2e" : backgroundColor.Trim();
        // Opacity is limited to the range 0 to 1. For example, 1.5 becomes 1 and -0.2 becomes 0.
        BackgroundOpacity = System.Math.Clamp(backgroundOpacity, 0, 1);
        // Max only raises a negative value to zero; there is no upper limit. For example, -4
        // becomes 0.
        BorderRadius = System.Math.Max(borderRadius, 0);
        OptionBorderRadius = System.Math.Max(optionBorderRadius, 0);
        Padding = System.Math.Max(padding, 0);
        OptionPadding = System.Math.Max(optionPadding, 0);
        Layout = layout;
        Gap = System.Math.Max(gap, 0);
        Presentation = presentation;
        Animation = animation;
        BackdropBlurPx = System.Math.Max(backdropBlurPx, 0);
        BackdropEnabled = backdropEnabled;
        // Unlike the colour fields, a blank image URL becomes null instead of a default value.
        HeaderImageUrl = string.IsNullOrWhiteSpace(headerImageUrl) ? null : headerImageUrl.Trim();
        // Limited to the range 20 to 600. For example, 5 becomes 20.
        HeaderImageHeight = System.Math.Clamp(headerImageHeight, 20, 600);
        // Although the property is nullable, the constructor never leaves it null; a blank value
        // becomes "cover".
        HeaderImageFit = string.IsNullOrWhiteSpace(headerImageFit) ? "cover" : headerImageFit.Trim();
        // A blank border colour or shadow colour becomes null. The border width and shadow blur
        // default to 0.
        BorderColor = string.IsNullOrWhiteSpace(borderColor) ? null : borderColor.Trim();
        BorderWidth = System.Math.Max(borderWidth, 0);
        ShadowColor = string.IsNullOrWhiteSpace(shadowColor) ? null : shadowColor.Trim();
        ShadowBlurPx = System.Math.Max(shadowBlurPx, 0);
    }

    public string TitleFontFamily { get; }
    public float TitleFontSize { get; }
    public string TitleColor { get; }
    public string OptionFontFamily { get; }
    public float OptionFontSize { get; }
    public string OptionColor { get; }
    public string OptionHoverColor { get; }
    public string OptionBackgroundColor { get; }
    public string OptionHoverBackgroundColor { get; }
    public string BackgroundColor { get; }
    public float BackgroundOpacity { get; }
    public float BorderRadius { get; }
    public float OptionBorderRadius { get; }
    public float Padding { get; }
    public float OptionPadding { get; }
    public InteractiveChoiceLayout Layout { get; }
    public float Gap { get; }
    public InteractiveChoicePresentation Presentation { get; }
    public InteractiveChoiceAnimation Animation { get; }
    public float BackdropBlurPx { get; }
    public bool BackdropEnabled { get; }
    public string? HeaderImageUrl { get; }
    public float HeaderImageHeight { get; }
    public string? HeaderImageFit { get; }
    public string? BorderColor { get; }
    public float BorderWidth { get; }
    public string? ShadowColor { get; }
    public float ShadowBlurPx { get; }

    /// <summary>
    /// Gives the same result as calling the constructor with no arguments.
    /// </summary>
    public static InteractiveChoiceStyle CreateDefault()
    {
        return new InteractiveChoiceStyle();
    }
}
