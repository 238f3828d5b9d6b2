namespace MeldeTro.Shared.Messages;

/// <summary>Remove a <see cref="FormSlotDto"/>. Desktop removes it from the page's <c>FormSlots</c>; remove is idempotent (missing Id acks ok with no change).</summary>
public sealed record SceneFormSlotRemoveCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string SlotId);

/// <summary>Response body when a <see cref="FormSlotDto"/> is created by the desktop backend.</summary>
public sealed record SceneFormSlotCreateResponseDto(FormSlotDto Slot);
