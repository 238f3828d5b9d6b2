/*
 * Converts interactive-choice options and styles between transport DTOs, which carry string ids,
 * string enum tokens and nullable numbers, and domain objects. The domain direction is lenient:
 * options without an id or label are dropped, target ids that are not GUIDs become null, unknown
 * enum tokens fall back to fixed defaults and null style numbers get fixed values. The DTO
 * direction keeps every option and writes enums by member name and ids as text, which the domain
 * direction can parse back. Each list and style mapper returns null for null input rather than an
 * empty result.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;
using MeldeTro.Shared.Messages;

namespace MeldeTro.Infrastructure.Editor;

/// <summary>
/// Bridges the transport <see cref="InteractiveChoiceOptionDto"/> records and the
/// Domain <see cref="InteractiveChoiceOption"/> value objects.
/// </summary>
public static class InteractiveChoiceDtoMapping
{
    /// <summary>
    /// Input order is kept, but the result can be shorter: for [("a","Go"), ("","Skip")] only the
    /// first option is mapped.
    /// </summary>
    public static IReadOnlyList<InteractiveChoiceOption>? ToDomainOptions(
        IReadOnlyList<InteractiveChoiceOptionDto>? dtos)
    {
        if (dtos is null)
            return null;

        var result = new List<InteractiveChoiceOption>(dtos.Count);
        foreach (var dto in dtos)
        {
            if (string.IsNullOrWhiteSpace(dto.OptionId) || string.IsNullOrWhiteSpace(dto.Label))
                continue;

            // A target panel or page id that is absent or not a valid GUID becomes null instead of
            // raising an error; icon and target time pass through unchanged.
            result.Add(new InteractiveChoiceOption(
                optionId: dto.OptionId,
                label: dto.Label,
                targetPanelId: TryParsePanelId(dto.TargetPanelId),
                targetPageId: TryParsePageId(dto.TargetPageId),
                icon: dto.Icon,
                targetTimeSeconds: dto.TargetTimeSeconds));
        }

        return result;
    }

    public static IReadOnlyList<InteractiveChoiceOptionDto>? ToDto(
        IReadOnlyList<InteractiveChoiceOption>? options)
    {
        if (options is null)
            return null;

        var result = new List<InteractiveChoiceOptionDto>(options.Count);
        foreach (var option in options)
        {
            result.Add(new InteractiveChoiceOptionDto(
                OptionId: option.OptionId,
                Label: option.Label,
                TargetPanelId: option.TargetPanelId?.Value.ToString(),
                TargetPageId: option.TargetPageId?.Value.ToString(),
                Icon: option.Icon,
                TargetTimeSeconds: option.TargetTimeSeconds));
        }

        return result;
    }

    /// <summary>
    /// Layout tokens that do not parse become default(InteractiveChoiceLayout), the member with
    /// value zero; null blur, backdrop flag, header height, border width and shadow blur become 8,
    /// true, 120, 0 and 0.
    /// </summary>
    public static InteractiveChoiceStyle? ToDomainStyle(InteractiveChoiceStyleDto? dto)
    {
        if (dto is null)
            return null;

        return new InteractiveChoiceStyle(
            titleFontFamily: dto.TitleFontFamily,
            titleFontSize: dto.TitleFontSize,
            titleColor: dto.TitleColor,
            optionFontFamily: dto.OptionFontFamily,
            optionFontSize: dto.OptionFontSize,
            optionColor: dto.OptionColor,
            optionHoverColor: dto.OptionHoverColor,
            optionBackgroundColor: dto.OptionBackgroundColor,
            optionHoverBackgroundColor: dto.OptionHoverBackgroundColor,
            backgroundColor: dto.BackgroundColor,
            backgroundOpacity: dto.BackgroundOpacity,
            borderRadius: dto.BorderRadius,
            optionBorderRadius: dto.OptionBorderRadius,
            padding: dto.Padding,
            optionPadding: dto.OptionPadding,
            layout: Enum.TryParse<InteractiveChoiceLayout>(dto.Layout, ignoreCase: true, out var parsed)
                ? parsed
                : default,
            gap: dto.Gap,
            presentation: ToDomainPresentation(dto.Presentation),
            animation: ToDomainAnimation(dto.Animation),
            backdropBlurPx: dto.BackdropBlurPx ?? 8f,
            backdropEnabled: dto.BackdropEnabled ?? true,
            headerImageUrl: dto.HeaderImageUrl,
            headerImageHeight: dto.HeaderImageHeight ?? 120f,
            headerImageFit: dto.HeaderImageFit,
            borderColor: dto.BorderColor,
            borderWidth: dto.BorderWidth ?? 0f,
            shadowColor: dto.ShadowColor,
            shadowBlurPx: dto.ShadowBlurPx ?? 0f);
    }

    /// <summary>
    /// Enums are written as member names, which the case-insensitive TryParse calls accept again;
    /// the defaulted numbers are written explicitly, so a round trip keeps them.
    /// </summary>
    public static InteractiveChoiceStyleDto? ToDto(InteractiveChoiceStyle? style)
    {
        if (style is null)
            return null;

        return new InteractiveChoiceStyleDto(
            TitleFontFamily: style.TitleFontFamily,
            TitleFontSize: style.TitleFontSize,
            TitleColor: style.TitleColor,
            OptionFontFamily: style.OptionFontFamily,
            OptionFontSize: style.OptionFontSize,
            OptionColor: style.OptionColor,
            OptionHoverColor: style.OptionHoverColor,
            OptionBackgroundColor: style.OptionBackgroundColor,
            OptionHoverBackgroundColor: style.OptionHoverBackgroundColor,
            BackgroundColor: style.BackgroundColor,
            BackgroundOpacity: style.BackgroundOpacity,
            BorderRadius: style.BorderRadius,
            OptionBorderRadius: style.OptionBorderRadius,
            Padding: style.Padding,
            OptionPadding: style.OptionPadding,
            Layout: style.Layout.ToString(),
            Gap: style.Gap,
            Presentation: style.Presentation.ToString(),
            Animation: style.Animation.ToString(),
            BackdropBlurPx: style.BackdropBlurPx,
            BackdropEnabled: style.BackdropEnabled,
            HeaderImageUrl: style.HeaderImageUrl,
            HeaderImageHeight: style.HeaderImageHeight,
            HeaderImageFit: style.HeaderImageFit,
            BorderColor: style.BorderColor,
            BorderWidth: style.BorderWidth,
            ShadowColor: style.ShadowColor,
            ShadowBlurPx: style.ShadowBlurPx);
    }

    /// <summary>
    /// Guid.TryParse returns false for null, empty or malformed text, so each of these cases gives
    /// a null id.
    /// </summary>
    private static PanelId? TryParsePanelId(string? raw)
    {
        if (!Guid.TryParse(raw, out var guid))
            return null;
        return new PanelId(guid);
    }

    /// <summary>
    /// Same rules as TryParsePanelId, applied to page ids.
    /// </summary>
    private static PageId? TryParsePageId(string? raw)
    {
        if (!Guid.TryParse(raw, out var guid))
            return null;
        return new PageId(guid);
    }

    /// <summary>
    /// Accepts an input-mode token from the wire layer and returns the strongly
    /// typed value. Unknown values fall back to <see
    /// cref="InteractiveChoiceInputMode.Both"/>.
    /// </summary>
    public static InteractiveChoiceInputMode ToDomainInputMode(string? raw) =>
        Enum.TryParse<InteractiveChoiceInputMode>(raw, ignoreCase: true, out var parsed)
            ? parsed
            : InteractiveChoiceInputMode.Both;

    public static InteractiveChoicePresentation ToDomainPresentation(string? raw) =>
        Enum.TryParse<InteractiveChoicePresentation>(raw, ignoreCase: true, out var parsed)
            ? parsed
            : InteractiveChoicePresentation.Inline;

    public static InteractiveChoiceAnimation ToDomainAnimation(string? raw) =>
        Enum.TryParse<InteractiveChoiceAnimation>(raw, ignoreCase: true, out var parsed)
            ? parsed
            : InteractiveChoiceAnimation.Spring;
}
