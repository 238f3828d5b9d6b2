/*
 * Keeps a named group of distinct scene node ids with a fixed pivot point and an optional object
 * path. The constructor requires at least two distinct members. RemoveMember can later take the
 * group below that, and HasEnoughMembers lets code in the same assembly check for it.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public sealed class SceneNodeGroup
{
    /// <summary>
    /// Holds each id once, in the order it first appears in the constructor input.
    /// </summary>
    private readonly List<SceneNodeId> _memberNodeIds;

    public SceneNodeGroup(SceneNodeGroupId id, string name, IEnumerable<SceneNodeId> memberNodeIds, Vector3Value pivot)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Group name is required.", nameof(name));
        }

        ArgumentNullException.ThrowIfNull(memberNodeIds);

        Id = id;
        Name = name.Trim();
        Pivot = pivot;
        // Duplicates are removed before the size check, so [a, a, b] gives two members while [a,
        // a] throws.
        _memberNodeIds = memberNodeIds.Distinct().ToList();

        if (_memberNodeIds.Count < 2)
        {
            throw new ArgumentException("A group requires at least two member nodes.", nameof(memberNodeIds));
        }
    }

    public SceneNodeGroupId Id { get; }
    public string Name { get; private set; }
    public Vector3Value Pivot { get; }
    public ObjectPath? ObjectPath { get; private set; }
    public IReadOnlyList<SceneNodeId> MemberNodeIds => _memberNodeIds;

    public bool Contains(SceneNodeId nodeId)
    {
        return _memberNodeIds.Contains(nodeId);
    }

    public void Rename(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Group name is required.", nameof(name));
        }

        Name = name.Trim();
    }

    public void SetObjectPath(ObjectPath? objectPath)
    {
        ObjectPath = objectPath;
    }

    internal void RemoveMember(SceneNodeId nodeId)
    {
        // Removing an id that is not a member does nothing.
        _memberNodeIds.Remove(nodeId);
    }

    internal bool HasEnoughMembers => _memberNodeIds.Count >= 2;
}
