/*
 * Immutable record pairing a panel's project, page and panel ids with a read-only list of node
 * ids.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SceneNodeSelectCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    IReadOnlyList<string> NodeIds);
