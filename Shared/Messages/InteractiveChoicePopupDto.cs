namespace MeldeTro.Shared.Messages;

/// <summary>
/// One branch button shown on an interactive choice popup hotspot.
/// <para>
/// <b>TargetPageId</b>: optional. When set, names the page to go to before
/// seeking to <see cref="TargetTimeSeconds"/> on the chosen panel.
/// </para>
/// </summary>
public sealed record InteractiveChoiceOptionDto(
    string OptionId,
    string Label,
    string TargetPanelId,
    string? TargetPageId = null,
    string? Icon = null,
    float? TargetTimeSeconds = null);
