/*
 * Pairs a template asset id with the id of the page to load it into.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneTemplateLoadCommandDto(
    string AssetId,
    string TargetPageId);
