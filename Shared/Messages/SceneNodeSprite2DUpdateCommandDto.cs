/*
 * Immutable record that addresses a node by four ids, plus its Sprite2D settings.
 */
namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeSprite2DUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    Sprite2DSettingsDto Sprite2DSettings);
