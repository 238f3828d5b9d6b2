/*
 * Command record carrying a sensor list for one scene node, located by four ids.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeProximitySensorsUpdateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string NodeId,
    IReadOnlyList<ProximitySensorDto> Sensors);
