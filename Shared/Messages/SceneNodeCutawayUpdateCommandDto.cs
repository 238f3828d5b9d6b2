/*
 * Command message that names one scene node through its project, page, panel and node ids and
 * carries cutaway settings for it.
 */
using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeCutawayUpdateCommandDto(
    [property: JsonPropertyName("project_id")] string ProjectId,
    [property: JsonPropertyName("page_id")] string PageId,
    [property: JsonPropertyName("panel_id")] string PanelId,
    [property: JsonPropertyName("node_id")] string NodeId,
    [property: JsonPropertyName("cutaway")] CutawaySettingsDto Cutaway);
