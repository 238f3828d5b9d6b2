/*
 * Holds the editable state of one panel's scene: its camera, composition, nodes, current
 * selection, node groups and form slots. Most node operations look the node up by id through
 * GetRequiredNode, which throws if it is absent, and then hand the change to the node itself.
 * Removing or locking a node also cleans up the selection, and removing a node cleans up group
 * membership, so neither refers to a removed node. CreateGroup takes nodes out of any earlier
 * group, and RestoreGroup skips nodes that are already grouped. Dropping a node from a group can
 * dissolve that group.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Assets;

namespace MeldeTro.Domain.Scenes;

public sealed class PanelScene
{
    /// <summary>
    /// Ordered by insertion; AddNode rejects a second node with the same id, so ids here are
    /// unique.
    /// </summary>
    private readonly List<SceneNode> _nodes = [];
    /// <summary>
    /// Filled only by SelectNodes, which skips locked nodes; SetNodeLocked and RemoveNode take ids
    /// out again.
    /// </summary>
    private readonly HashSet<SceneNodeId> _selectedNodeIds = [];
    /// <summary>
    /// Groups whose members are node ids from _nodes; RemoveGroupMembership drops a group once it
    /// no longer has enough members.
    /// </summary>
    private readonly List<SceneNodeGroup> _groups = [];
    /// <summary>
    /// Slot ids are unique, enforced by AddFormSlot; UpdateFormSlot swaps a slot while keeping its
    /// position in the list.
    /// </summary>
    private readonly List<FormSlotDefinition> _formSlots = [];

    /// <summary>
    /// The name is stored trimmed. Unlike UpdateComposition, this does not push the composition's
    /// perspective into the camera, so both arrive as given.
    /// </summary>
    public PanelScene(PanelId panelId, SceneId sceneId, string displayName, CameraState camera, SceneComposition composition)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("Scene display name is required.", nameof(displayName));
        }

        PanelId = panelId;
        SceneId = sceneId;
        DisplayName = displayName.Trim();
        Camera = camera ?? throw new ArgumentNullException(nameof(camera));
        Composition = composition ?? throw new ArgumentNullException(nameof(composition));
    }

    public PanelId PanelId { get; }
    public SceneId SceneId { get; }
    public string DisplayName { get; private set; }
    public CameraState Camera { get; private set; }
    public SceneComposition Composition { get; private set; }
    /// <summary>
    /// Read-only views over the live collections, so callers see later changes without asking
    /// again.
    /// </summary>
    public IReadOnlyList<SceneNode> Nodes => _nodes;
    public IReadOnlyCollection<SceneNodeId> SelectedNodeIds => _selectedNodeIds;
    public IReadOnlyList<SceneNodeGroup> Groups => _groups;
    public IReadOnlyList<FormSlotDefinition> FormSlots => _formSlots;

    public static PanelScene CreateDefault(PanelId panelId, SceneId sceneId, string displayName)
    {
        return new PanelScene(panelId, sceneId, displayName, CameraState.CreateDefault(), SceneComposition.CreateDefault());
    }

    /// <summary>
    /// Same rule as the constructor: a blank or whitespace name throws, otherwise " Shot 1 " is
    /// stored as "Shot 1".
    /// </summary>
    public void Rename(string displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("Scene display name is required.", nameof(displayName));
        }

        DisplayName = displayName.Trim();
    }

    public void SetCamera(CameraState camera)
    {
        Camera = camera ?? throw new ArgumentNullException(nameof(camera));
    }

    /// <summary>
    /// Changes the current camera object in place instead of replacing it, so anything holding that
    /// camera sees the new transform.
    /// </summary>
    public void UpdateCameraTransform(Common.Mathematics.Transform3D transform)
    {
        Camera.UpdateTransform(transform);
    }

    /// <summary>
    /// The composition is assigned first, then the camera takes its perspective while keeping its
    /// current near and far clip planes.
    /// </summary>
    public void UpdateComposition(SceneComposition composition)
    {
        Composition = composition ?? throw new ArgumentNullException(nameof(composition));
        Camera.UpdateProjection(composition.Perspective, Camera.NearClipPlane, Camera.FarClipPlane);
    }

    /// <summary>
    /// Duplicate check is a linear scan over all nodes; a repeated id throws and leaves the list
    /// unchanged.
    /// </summary>
    public void AddNode(SceneNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        if (_nodes.Any(existing => existing.Id == node.Id))
        {
            throw new InvalidOperationException($"A node with id '{node.Id}' already exists.");
        }

        _nodes.Add(node);
    }

    /// <summary>
    /// A missing node throws, but a locked node is ignored silently, so callers get no signal that
    /// the transform was not applied.
    /// </summary>
    public void UpdateNodeTransform(SceneNodeId nodeId, Common.Mathematics.Transform3D transform)
    {
        var node = _nodes.FirstOrDefault(candidate => candidate.Id == nodeId)
                   ?? throw new InvalidOperationException($"Node '{nodeId}' does not exist in the scene.");
        if (node.IsLocked)
        {
            return;
        }

        node.UpdateTransform(transform);
    }

    /// <summary>
    /// Renaming does not check IsLocked; only transform and model replacement are gated by the
    /// lock.
    /// </summary>
    public void RenameNode(SceneNodeId nodeId, string name)
    {
        GetRequiredNode(nodeId).Rename(name);
    }

    /// <summary>
    /// Like UpdateNodeTransform, a locked node keeps its model and no exception is raised.
    /// </summary>
    public void ReplaceNodeModel(SceneNodeId nodeId, AssetReference assetReference, SceneNodeKind kind)
    {
        var node = GetRequiredNode(nodeId);
        if (node.IsLocked)
        {
            return;
        }

        node.ReplaceModel(assetReference, kind);
    }

    /// <summary>
    /// RemoveAll reports how many nodes matched; zero means an unknown id and throws before any
    /// cleanup. After removal the id is taken out of the selection and of every group, which may
    /// dissolve a group left with too few members.
    /// </summary>
    public void RemoveNode(SceneNodeId nodeId)
    {
        if (_nodes.RemoveAll(node => node.Id == nodeId) == 0)
        {
            throw new InvalidOperationException($"Node '{nodeId}' does not exist in the scene.");
        }

        _selectedNodeIds.Remove(nodeId);
        RemoveGroupMembership(nodeId);
    }

    /// <summary>
    /// This and the per-node setters that follow only resolve the node and pass the value on; none
    /// of them checks IsLocked, so locked nodes still accept these changes.
    /// </summary>
    public void ApplyPose(SceneNodeId nodeId, AssetId? poseAssetId)
    {
        GetRequiredNode(nodeId).ApplyPose(poseAssetId);
    }

    public void ApplyExpression(SceneNodeId nodeId, string? expressionKey, float expressionBlendWeight = 1.0f)
    {
        GetRequiredNode(nodeId).ApplyExpression(expressionKey, expressionBlendWeight);
    }

    public void ApplyAnimation(
        SceneNodeId nodeId,
        AssetId? animationAssetId,
        float animationNormalizedTime,
        int animationRepeatCount,
        bool isPlaying)
    {
        GetRequiredNode(nodeId).ApplyAnimation(animationAssetId, animationNormalizedTime, animationRepeatCount, isPlaying);
    }

    public void UpdatePoseBoneAdjustments(SceneNodeId nodeId, IEnumerable<PoseBoneAdjustment> poseBoneAdjustments)
    {
        GetRequiredNode(nodeId).UpdatePoseBoneAdjustments(poseBoneAdjustments);
    }

    public void UpdateLightSettings(SceneNodeId nodeId, SceneLightSettings? lightSettings)
    {
        GetRequiredNode(nodeId).UpdateLightSettings(lightSettings);
    }

    public void UpdateVirtualCameraSettings(SceneNodeId nodeId, SceneVirtualCameraSettings? virtualCameraSettings)
    {
        GetRequiredNode(nodeId).UpdateVirtualCameraSettings(virtualCameraSettings);
    }

    public void UpdateEmitterSettings(SceneNodeId nodeId, SceneEmitterSettings? emitterSettings)
    {
        GetRequiredNode(nodeId).UpdateEmitterSettings(emitterSettings);
    }

    public void UpdateWaterSurfaceSettings(SceneNodeId nodeId, SceneWaterSurfaceSettings? waterSurfaceSettings)
    {
        GetRequiredNode(nodeId).UpdateWaterSurfaceSettings(waterSurfaceSettings);
    }

    public void UpdateAudioEmitterSettings(SceneNodeId nodeId, SceneAudioEmitterSettings? audioEmitterSettings)
    {
        GetRequiredNode(nodeId).UpdateAudioEmitterSettings(audioEmitterSettings);
    }

    public void UpdateSprite2DSettings(SceneNodeId nodeId, Sprite2DSettings? sprite2DSettings)
    {
        GetRequiredNode(nodeId).UpdateSprite2DSettings(sprite2DSettings);
    }

    public void UpdateExplorationStarterPointSettings(SceneNodeId nodeId, ExplorationStarterPointSettings? settings)
    {
        GetRequiredNode(nodeId).UpdateExplorationStarterPointSettings(settings);
    }

    /// <summary>
    /// Locking drops the node from the selection so locked nodes are never selected; unlocking does
    /// not add it back.
    /// </summary>
    public void SetNodeLocked(SceneNodeId nodeId, bool isLocked)
    {
        GetRequiredNode(nodeId).SetLocked(isLocked);
        if (isLocked)
        {
            _selectedNodeIds.Remove(nodeId);
        }
    }

    public void SetNodeVisibility(SceneNodeId nodeId, bool isVisible)
    {
        GetRequiredNode(nodeId).SetVisibility(isVisible);
    }

    public void SetNodeWireframe(SceneNodeId nodeId, bool isWireframe)
    {
        GetRequiredNode(nodeId).SetWireframe(isWireframe);
    }

    public void SetNodeMaterial(SceneNodeId nodeId, SceneNodeMaterial? material)
    {
        GetRequiredNode(nodeId).SetMaterial(material);
    }

    public void SetNodeRalbetixProps(SceneNodeId nodeId, RalbetixNodeProps? ralbetixProps)
    {
        GetRequiredNode(nodeId).SetRalbetixProps(ralbetixProps);
    }

    public void SetNodePhysicsEnabled(SceneNodeId nodeId, bool isPhysicsEnabled)
    {
        GetRequiredNode(nodeId).SetPhysicsEnabled(isPhysicsEnabled);
    }

    public void UpdateNodeHighlight(SceneNodeId nodeId, SceneNodeHighlight? highlight)
    {
        GetRequiredNode(nodeId).SetHighlight(highlight);
    }

    public void UpdateNodeCutaway(SceneNodeId nodeId, CutawaySettings? cutaway)
    {
        GetRequiredNode(nodeId).SetCutaway(cutaway);
    }

    public void UpdateNodePhysicsConfig(SceneNodeId nodeId, PhysicsConfig? physicsConfig)
    {
        GetRequiredNode(nodeId).SetPhysicsConfig(physicsConfig);
    }

    public void UpdateNodeObjectPath(SceneNodeId nodeId, ObjectPath? objectPath)
    {
        GetRequiredNode(nodeId).SetObjectPath(objectPath);
    }

    public void UpdateNodeProximitySensors(SceneNodeId nodeId, IReadOnlyList<ProximitySensor> sensors)
    {
        GetRequiredNode(nodeId).SetProximitySensors(sensors);
    }

    public void UpdateNodeCustomExpressions(SceneNodeId nodeId, IReadOnlyList<CustomExpression>? customExpressions)
    {
        GetRequiredNode(nodeId).SetCustomExpressions(customExpressions);
    }

    /// <summary>
    /// All ids are checked before the selection is cleared, so one unknown id throws and leaves the
    /// old selection intact. Locked ids are skipped without error. Example: [a, a, b] with b locked
    /// yields a selection of just {a}; an empty input clears the selection.
    /// </summary>
    public void SelectNodes(IEnumerable<SceneNodeId> nodeIds)
    {
        ArgumentNullException.ThrowIfNull(nodeIds);

        var targetNodeIds = nodeIds.Distinct().ToList();
        var existingIds = _nodes.Select(node => node.Id).ToHashSet();
        foreach (var nodeId in targetNodeIds)
        {
            if (!existingIds.Contains(nodeId))
            {
                throw new InvalidOperationException($"Node '{nodeId}' does not exist in the scene.");
            }
        }

        _selectedNodeIds.Clear();
        foreach (var nodeId in targetNodeIds)
        {
            if (!GetRequiredNode(nodeId).IsLocked)
            {
                _selectedNodeIds.Add(nodeId);
            }
        }
    }

    /// <summary>
    /// Ids are de-duplicated before counting, so [a, a] fails the two-member rule. Unknown ids are
    /// reported before the count check.
    /// </summary>
    public SceneNodeGroup CreateGroup(string name, IEnumerable<SceneNodeId> memberNodeIds)
    {
        ArgumentNullException.ThrowIfNull(memberNodeIds);

        var members = memberNodeIds.Distinct().ToList();
        foreach (var nodeId in members)
        {
            if (_nodes.All(node => node.Id != nodeId))
            {
                throw new InvalidOperationException($"Node '{nodeId}' does not exist in the scene.");
            }
        }

        if (members.Count < 2)
        {
            throw new InvalidOperationException("A group requires at least two member nodes.");
        }

        // Each member leaves its previous group first; a node taken from a two-member group can
        // dissolve that old group.
        foreach (var nodeId in members)
        {
            RemoveGroupMembership(nodeId);
        }

        // The new group's pivot is the average position of its members.
        var pivot = ComputeCentroid(members);
        var group = new SceneNodeGroup(SceneNodeGroupId.New(), name, members, pivot);
        _groups.Add(group);
        return group;
    }

    /// <summary>
    /// Only the group is removed; its member nodes stay in the scene.
    /// </summary>
    public void DissolveGroup(SceneNodeGroupId groupId)
    {
        if (_groups.RemoveAll(group => group.Id == groupId) == 0)
        {
            throw new InvalidOperationException($"Group '{groupId}' does not exist in the scene.");
        }
    }

    public void RenameGroup(SceneNodeGroupId groupId, string name)
    {
        var group = _groups.FirstOrDefault(candidate => candidate.Id == groupId)
                    ?? throw new InvalidOperationException($"Group '{groupId}' does not exist in the scene.");
        group.Rename(name);
    }

    /// <summary>
    /// Unlike CreateGroup, this never throws for bad data: a blank name, an existing group id or
    /// fewer than two usable members just returns. Unknown and already-grouped ids are filtered out
    /// instead of being moved. Example: [a, b, c] where c is in another group restores a group of
    /// {a, b}. A missing pivot falls back to the members' centroid.
    /// </summary>
    public void RestoreGroup(SceneNodeGroupId groupId, string name, IEnumerable<SceneNodeId> memberNodeIds, Common.Mathematics.Vector3Value? pivot = null, ObjectPath? objectPath = null)
    {
        ArgumentNullException.ThrowIfNull(memberNodeIds);
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        if (_groups.Any(group => group.Id == groupId))
        {
            return;
        }

        var existingIds = _nodes.Select(node => node.Id).ToHashSet();
        var grouped = _groups.SelectMany(group => group.MemberNodeIds).ToHashSet();
        var members = memberNodeIds
            .Distinct()
            .Where(nodeId => existingIds.Contains(nodeId) && !grouped.Contains(nodeId))
            .ToList();
        if (members.Count < 2)
        {
            return;
        }

        var group = new SceneNodeGroup(groupId, name, members, pivot ?? ComputeCentroid(members));
        group.SetObjectPath(objectPath);
        _groups.Add(group);
    }

    public void SetGroupObjectPath(SceneNodeGroupId groupId, ObjectPath? objectPath)
    {
        var group = _groups.FirstOrDefault(candidate => candidate.Id == groupId)
                    ?? throw new InvalidOperationException($"Group '{groupId}' does not exist in the scene.");
        group.SetObjectPath(objectPath);
    }

    /// <summary>
    /// Returns the first group that contains the node, or null if the node is not grouped.
    /// </summary>
    public SceneNodeGroup? FindGroupContaining(SceneNodeId nodeId)
    {
        return _groups.FirstOrDefault(group => group.Contains(nodeId));
    }

    public void AddFormSlot(FormSlotDefinition formSlot)
    {
        ArgumentNullException.ThrowIfNull(formSlot);

        if (_formSlots.Any(existing => existing.Id == formSlot.Id))
        {
            throw new InvalidOperationException($"A form slot with id '{formSlot.Id}' already exists.");
        }

        _formSlots.Add(formSlot);
    }

    /// <summary>
    /// The id is trimmed before comparing, so " s1 " removes slot "s1"; the error message shows the
    /// id as passed.
    /// </summary>
    public void RemoveFormSlot(string slotId)
    {
        if (string.IsNullOrWhiteSpace(slotId))
        {
            throw new ArgumentException("Form slot id is required.", nameof(slotId));
        }

        if (_formSlots.RemoveAll(slot => slot.Id == slotId.Trim()) == 0)
        {
            throw new InvalidOperationException($"Form slot '{slotId}' does not exist in the scene.");
        }
    }

    /// <summary>
    /// Replaces the whole slot object at the same index; the id match is what locates the slot.
    /// </summary>
    public void UpdateFormSlot(FormSlotDefinition updatedSlot)
    {
        ArgumentNullException.ThrowIfNull(updatedSlot);

        var index = _formSlots.FindIndex(slot => slot.Id == updatedSlot.Id);
        if (index < 0)
        {
            throw new InvalidOperationException($"Form slot '{updatedSlot.Id}' does not exist in the scene.");
        }

        _formSlots[index] = updatedSlot;
    }

    /// <summary>
    /// The matching groups are copied with ToList because removing a group from _groups while the
    /// Where query is still enumerating it would throw.
    /// </summary>
    private void RemoveGroupMembership(SceneNodeId nodeId)
    {
        foreach (var group in _groups.Where(group => group.Contains(nodeId)).ToList())
        {
            group.RemoveMember(nodeId);
            if (!group.HasEnoughMembers)
            {
                _groups.Remove(group);
            }
        }
    }

    /// <summary>
    /// Nodes whose ids are not found are ignored; if none match, the result is Vector3Value.Zero.
    /// Example: positions (0, 0, 0) and (2, 4, 0) give (1, 2, 0).
    /// </summary>
    private Common.Mathematics.Vector3Value ComputeCentroid(IReadOnlyList<SceneNodeId> nodeIds)
    {
        var nodes = _nodes.Where(node => nodeIds.Contains(node.Id)).ToList();
        if (nodes.Count == 0)
        {
            return Common.Mathematics.Vector3Value.Zero;
        }

        return new Common.Mathematics.Vector3Value(
            nodes.Average(node => node.Transform.Position.X),
            nodes.Average(node => node.Transform.Position.Y),
            nodes.Average(node => node.Transform.Position.Z));
    }

    /// <summary>
    /// Shared lookup for the per-node operations: a linear search that throws
    /// InvalidOperationException when the id is absent.
    /// </summary>
    private SceneNode GetRequiredNode(SceneNodeId nodeId)
    {
        return _nodes.FirstOrDefault(candidate => candidate.Id == nodeId)
               ?? throw new InvalidOperationException($"Node '{nodeId}' does not exist in the scene.");
    }
}
