/*
 * An immutable choice entry with a required id and label, plus an optional panel, page, icon and
 * time target, all normalised in the constructor.
 */
using System;
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Domain.Scenes;

public sealed record InteractiveChoiceOption
{
    public InteractiveChoiceOption(
        string optionId,
        string label,
        PanelId? targetPanelId = null,
        PageId? targetPageId = null,
        string? icon = null,
        float? targetTimeSeconds = null)
    {
        if (string.IsNullOrWhiteSpace(optionId))
        {
            throw new ArgumentException("Option id is required.", nameof(optionId));
        }

        if (string.IsNullOrWhiteSpace(label))
        {
            throw new ArgumentException("Option label is required.", nameof(label));
        }

        OptionId = optionId.Trim();
        Label = label.Trim();
        TargetPanelId = targetPanelId;
        TargetPageId = targetPageId;
        Icon = string.IsNullOrWhiteSpace(icon) ? null : icon.Trim();
        // Only a finite, non-negative time is kept. For example, -1, NaN or infinity becomes null,
        // while 0 stays 0.
        TargetTimeSeconds = targetTimeSeconds is { } t && float.IsFinite(t) && t >= 0f ? t : null;
    }

    public string OptionId { get; }

    public string Label { get; }

    public PanelId? TargetPanelId { get; }

    public PageId? TargetPageId { get; }

    public string? Icon { get; }

    public float? TargetTimeSeconds { get; }
}
