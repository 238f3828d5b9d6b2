namespace MeldeTro.Shared.Messages;

/// <summary>One user-defined group of scene member nodes; shared between the desktop backend and the web page. Collapse state, focus, and selection do not travel with this type.</summary>
public sealed record SceneGroupDto(
    string GroupId,
    string Name,
    IReadOnlyList<string> MemberNodeIds,
    Vector3Dto? Pivot = null,
    ObjectPathDto? ObjectPath = null);

/// <summary>Create a new scene group from a user selection.</summary>
public sealed record SceneGroupCreateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string Name,
    IReadOnlyList<string> NodeIds);

/// <summary>Response body when a <see cref="SceneGroupDto"/> is created by the desktop backend.</summary>
public sealed record SceneGroupCreateResponseDto(SceneGroupDto Group);

/// <summary>Dissolve an existing scene group (remove the group record only; members stay as top-level nodes). Missing Id acks ok with no change.</summary>
public sealed record SceneGroupDissolveCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string GroupId);

/// <summary>Rename an existing scene group.</summary>
public sealed record SceneGroupRenameCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string GroupId,
    string Name);
