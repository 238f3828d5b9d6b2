/*
 * Same fields as the node selection command; record equality checks NodeIds through the list's own
 * Equals, usually by reference.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SceneSelectionChangedEventDto(
    string ProjectId,
    string PageId,
    string PanelId,
    IReadOnlyList<string> NodeIds);
