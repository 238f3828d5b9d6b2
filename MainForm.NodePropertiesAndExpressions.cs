/*
 * Handles bridge requests that change per-node scene properties, and that read or write
 * project-wide custom expressions and avatar config. Each handler reads a typed payload from the
 * envelope, turns string ids into typed ids with the Parse helpers, maps any nested DTO into a
 * domain value, and awaits the matching _editorSessionFacade call. Only after that call completes
 * does it send a response carrying the envelope's MessageId as correlation id, so a request that
 * throws earlier gets no success reply. The node and group handlers then publish a scene-changed
 * event with a reason string; the project-level handlers do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;
using MeldeTro.Shared.Messages;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Unlike the other setters, this facade call returns a collection of selected node ids, which
    /// the handler forwards as a selection-changed event between the response and the scene-changed
    /// event.
    /// </summary>
    private async Task HandleSceneNodeLockUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeLockUpdateCommandDto>(envelope);
        var selectedIds = await _editorSessionFacade.UpdateNodeLockAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            command.IsLocked);

        // The response goes out before the two events, and all three carry the request's MessageId
        // as correlation id, so the client can tie them to its request.
        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.lock.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        // Project, page and panel ids are echoed as the original strings from the command; only
        // the node ids are rebuilt, by calling ToString on each returned id.
        await _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.selection.changed",
            new SceneSelectionChangedEventDto(
                command.ProjectId,
                command.PageId,
                command.PanelId,
                NodeIds: selectedIds.Select(id => id.ToString()).ToList()),
            correlationId: envelope.MessageId);

        // The reason string names which kind of update changed the scene; each handler in this
        // file passes its own value.
        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-lock-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Follows the same sequence as the lock handler, except that no selection event is sent:
    /// update through the facade, reply with success, then publish scene-changed.
    /// </summary>
    private async Task HandleSceneNodeVisibilityUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeVisibilityUpdateCommandDto>(envelope);
        await _editorSessionFacade.UpdateNodeVisibilityAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            command.IsVisible);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.visibility.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-visibility-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// The wireframe flag is forwarded unchanged, in the same update, respond, publish order.
    /// </summary>
    private async Task HandleSceneNodeWireframeUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeWireframeUpdateCommandDto>(envelope);
        await _editorSessionFacade.UpdateNodeWireframeAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            command.IsWireframe);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.wireframe.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-wireframe-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// A null payload material is forwarded to the facade as null; otherwise the four fields are
    /// wrapped and normalized first.
    /// </summary>
    private async Task HandleSceneNodeMaterialUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeMaterialUpdateCommandDto>(envelope);
        // Normalize runs on every non-null material before the facade call, so the facade receives
        // the normalized form rather than the raw client values. The texture asset id goes through
        // ParseOptionalAssetId, the only optional id parse in this file.
        var material = command.Material is null
            ? null
            : SceneNodeMaterial.Normalize(new SceneNodeMaterial(
                command.Material.TexturePreset,
                ParseOptionalAssetId(command.Material.TextureAssetId),
                command.Material.ColorHex,
                command.Material.CustomTextureDataUrl));

        await _editorSessionFacade.UpdateNodeMaterialAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            material);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.material.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-material-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// The Ralbetix props DTO is copied field by field (Tipo, Colision, Notas) into
    /// RalbetixNodeProps with no parsing; a null DTO is forwarded as null.
    /// </summary>
    private async Task HandleSceneNodeRalbetixPropsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeRalbetixPropsUpdateCommandDto>(envelope);
        var ralbetixProps = command.RalbetixProps is null
            ? null
            : new RalbetixNodeProps(
                command.RalbetixProps.Tipo,
                command.RalbetixProps.Colision,
                command.RalbetixProps.Notas);

        await _editorSessionFacade.UpdateNodeRalbetixPropsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            ralbetixProps);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.ralbetixprops.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-ralbetix-props-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// IsPhysicsEnabled is passed through as sent; the detailed physics settings are handled
    /// separately by the config handler below.
    /// </summary>
    private async Task HandleSceneNodePhysicsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodePhysicsUpdateCommandDto>(envelope);
        await _editorSessionFacade.UpdateNodePhysicsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            command.IsPhysicsEnabled);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.physics.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-physics-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Maps the nested physics config into PhysicsConfig, or forwards null when the payload omits
    /// it.
    /// </summary>
    private async Task HandleSceneNodePhysicsConfigUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodePhysicsConfigUpdateCommandDto>(envelope);
        PhysicsConfig? physicsConfig = null;

        if (command.PhysicsConfig is not null)
        {
            // Thirteen values are copied in constructor order: mass, restitution, friction, both
            // dampings and the rotation lock, then collider scale and offset per axis, then shape.
            // This handler does no range checks on any of them.
            physicsConfig = new PhysicsConfig(
                command.PhysicsConfig.Mass,
                command.PhysicsConfig.Restitution,
                command.PhysicsConfig.Friction,
                command.PhysicsConfig.LinearDamping,
                command.PhysicsConfig.AngularDamping,
                command.PhysicsConfig.LockRotation,
                command.PhysicsConfig.ColliderScaleX,
                command.PhysicsConfig.ColliderScaleY,
                command.PhysicsConfig.ColliderScaleZ,
                command.PhysicsConfig.ColliderOffsetX,
                command.PhysicsConfig.ColliderOffsetY,
                command.PhysicsConfig.ColliderOffsetZ,
                command.PhysicsConfig.ColliderShape);
        }

        await _editorSessionFacade.UpdateNodePhysicsConfigAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            physicsConfig);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.physics.config.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-physics-config-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Turns the highlight payload into a SceneNodeHighlight, or into null.
    /// </summary>
    private async Task HandleSceneNodeHighlightUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeHighlightUpdateCommandDto>(envelope);
        SceneNodeHighlight? highlight = null;

        // Three cases give null: no highlight object, a Mode string that does not parse as
        // SceneNodeHighlightMode, or a mode of None. Parsing ignores case, so "none" and "None"
        // both match None, and the facade receives the same null whether the client cleared the
        // highlight or sent an unknown mode. Enum.TryParse also accepts numeric strings, so "7"
        // parses even if no member has that value.
        if (command.Highlight is not null && Enum.TryParse<SceneNodeHighlightMode>(command.Highlight.Mode, true, out var mode) && mode != SceneNodeHighlightMode.None)
        {
            highlight = new SceneNodeHighlight(
                mode,
                command.Highlight.ColorHex,
                command.Highlight.Intensity);
        }

        await _editorSessionFacade.UpdateNodeHighlightAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            highlight);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.highlight.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-highlight-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Turns the cutaway payload into CutawaySettings, or into null.
    /// </summary>
    private async Task HandleSceneNodeCutawayUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeCutawayUpdateCommandDto>(envelope);
        CutawaySettings? cutaway = null;

        // As with highlights, an absent cutaway, an unparseable Mode or CutawayMode.None all yield
        // null; parsing ignores case.
        if (command.Cutaway is not null && Enum.TryParse<CutawayMode>(command.Cutaway.Mode, true, out var cutawayMode) && cutawayMode != CutawayMode.None)
        {
            // The clip plane normal is optional within an active cutaway. When it is omitted it
            // stays null rather than defaulting to an axis, and the position and opacity pass
            // through untouched.
            Vector3Value? clipPlaneNormal = command.Cutaway.ClipPlaneNormal is not null
                ? new Vector3Value(command.Cutaway.ClipPlaneNormal.X, command.Cutaway.ClipPlaneNormal.Y, command.Cutaway.ClipPlaneNormal.Z)
                : null;

            cutaway = new CutawaySettings(
                cutawayMode,
                clipPlaneNormal,
                command.Cutaway.ClipPlanePosition,
                command.Cutaway.Opacity);
        }

        await _editorSessionFacade.UpdateNodeCutawayAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            cutaway);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.cutaway.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-cutaway-updated",
            envelope.MessageId);
    }

    private async Task HandleSceneNodeObjectPathUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeObjectPathUpdateCommandDto>(envelope);
        // The fallback id is built from the node id: a NodeId of "n1" gives "path-n1", which is
        // used only when the payload has no usable PathId.
        var objectPath = MapObjectPathFromPayload(command.ObjectPath, "path-" + command.NodeId);

        await _editorSessionFacade.UpdateNodeObjectPathAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            objectPath);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.object-path.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-object-path-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Group variant of the node path handler: the mapping is the same, but the fallback id uses
    /// the group id, which is parsed with ParseSceneNodeGroupId, and the response name and reason
    /// string differ.
    /// </summary>
    private async Task HandleSceneGroupObjectPathUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneGroupObjectPathUpdateCommandDto>(envelope);
        var objectPath = MapObjectPathFromPayload(command.ObjectPath, "path-" + command.GroupId);

        await _editorSessionFacade.UpdateSceneGroupObjectPathAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeGroupId(command.GroupId),
            objectPath);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.group.object-path.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "group-object-path-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Shared by the node and group path handlers. It returns null when there is nothing usable,
    /// and those handlers forward that null to the facade.
    /// </summary>
    private static ObjectPath? MapObjectPathFromPayload(ObjectPathDto? payload, string fallbackPathId)
    {
        // A path needs at least two waypoints. A payload with zero or one waypoint, a missing
        // waypoint list, or no payload at all maps to null, so a single point never becomes a
        // path.
        if (payload is null || payload.Waypoints is null || payload.Waypoints.Count < 2)
        {
            return null;
        }

        // The TryParse results are discarded. An unknown or null string leaves the out value at
        // the enum's zero value, so a misspelled AlignMode falls back to that member instead of
        // failing the request; the same applies to interpolation and surface-follow mode.
        Enum.TryParse<ObjectPathInterpolation>(payload.Interpolation, true, out var interpolation);
        Enum.TryParse<ObjectPathAlignMode>(payload.AlignMode, true, out var alignMode);
        Enum.TryParse<ObjectPathSurfaceFollowMode>(payload.SurfaceFollowMode, true, out var surfaceFollowMode);

        // Blank or whitespace values are replaced: a PathId of "  " becomes the caller's fallback,
        // such as "path-n1", and an empty Name becomes "Path".
        var pathId = string.IsNullOrWhiteSpace(payload.PathId) ? fallbackPathId : payload.PathId;
        var name = string.IsNullOrWhiteSpace(payload.Name) ? "Path" : payload.Name;

        // Waypoints are copied in order into new Vector3Value instances. AlignTargetNodeId and
        // HeightOffset pass through unparsed, and the last constructor argument is always null
        // here.
        return new ObjectPath(
            pathId,
            name,
            payload.Waypoints
                .Select(w => new Vector3Value(w.X, w.Y, w.Z))
                .ToList(),
            payload.IsClosed,
            interpolation,
            alignMode,
            payload.AlignTargetNodeId,
            payload.HeightOffset,
            surfaceFollowMode,
            null);
    }

    /// <summary>
    /// Builds the node's list of ProximitySensor values from the payload, or null.
    /// </summary>
    private async Task HandleSceneNodeProximitySensorsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeProximitySensorsUpdateCommandDto>(envelope);
        List<ProximitySensor>? sensors = null;

        // A null or empty sensor list is forwarded as null. Once the list has at least one entry,
        // a non-null list is built even if every entry is skipped below, so three sensors with
        // blank SensorIds produce an empty list rather than null.
        if (command.Sensors is not null && command.Sensors.Count > 0)
        {
            sensors = [];
            foreach (var sensorDto in command.Sensors)
            {
                // Entries without a SensorId are dropped one by one instead of rejecting the whole
                // request.
                if (string.IsNullOrWhiteSpace(sensorDto.SensorId))
                {
                    continue;
                }

                // These enums use the same fallback as the path enums: an unparseable target type,
                // zone shape or trigger mode becomes the zero member of its enum.
                Enum.TryParse<ProximityTargetType>(sensorDto.TargetType, true, out var targetType);
                Enum.TryParse<ProximityZoneShape>(sensorDto.ZoneShape, true, out var zoneShape);
                Enum.TryParse<ProximityTriggerMode>(sensorDto.TriggerMode, true, out var triggerMode);

                // A null Actions array counts as empty. Actions whose Type is "RevealAnnotation",
                // in any letter case, are removed before parsing, so they never reach the facade.
                var actions = (sensorDto.Actions ?? Array.Empty<ProximitySensorActionDto>())
                    .Where(a => !string.Equals(a.Type, "RevealAnnotation", StringComparison.OrdinalIgnoreCase))
                    .Select(a =>
                    {
                        // Any other unknown action type falls back to the zero
                        // ProximityActionType, and ScriptId is carried over without checks.
                        Enum.TryParse<ProximityActionType>(a.Type, true, out var actionType);
                        return new ProximitySensorAction(actionType, a.ScriptId);
                    })
                    .ToList();

                // Radius and HalfExtents are both passed whatever the zone shape; HalfExtents
                // becomes null when the payload omits it. Name, Enabled, TargetNodeId and
                // HysteresisFactor go through unchanged.
                sensors.Add(new ProximitySensor(
                    sensorDto.SensorId,
                    sensorDto.Name,
                    sensorDto.Enabled,
                    targetType,
                    sensorDto.TargetNodeId,
                    zoneShape,
                    sensorDto.Radius,
                    sensorDto.HalfExtents is not null
                        ? new Vector3Value(sensorDto.HalfExtents.X, sensorDto.HalfExtents.Y, sensorDto.HalfExtents.Z)
                        : null,
                    triggerMode,
                    sensorDto.HysteresisFactor,
                    actions));
            }
        }

        await _editorSessionFacade.UpdateNodeProximitySensorsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            sensors);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.proximity-sensors.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-proximity-sensors-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Maps the payload's per-node custom expressions into a CustomExpression list for the facade.
    /// </summary>
    private async Task HandleSceneNodeCustomExpressionsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<SceneNodeCustomExpressionsUpdateCommandDto>(envelope);
        List<CustomExpression>? expressions = null;

        // Null and empty lists both map to null, while a non-empty list whose entries all have
        // blank names maps to an empty list.
        if (command.CustomExpressions is not null && command.CustomExpressions.Count > 0)
        {
            expressions = [];
            foreach (var dto in command.CustomExpressions)
            {
                // Unnamed expressions are skipped. Each kept expression gets its own new
                // dictionary of morph weights, which is empty when the payload has none.
                if (!string.IsNullOrWhiteSpace(dto.Name))
                {
                    expressions.Add(new CustomExpression(
                        dto.Name,
                        dto.MorphTargetWeights is null
                            ? new Dictionary<string, float>()
                            : dto.MorphTargetWeights.ToDictionary(w => w.Key, w => w.Value)));
                }
            }
        }

        await _editorSessionFacade.UpdateNodeCustomExpressionsAsync(
            ParseProjectId(command.ProjectId),
            ParsePageId(command.PageId),
            ParsePanelId(command.PanelId),
            ParseSceneNodeId(command.NodeId),
            expressions);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "scene.node.custom-expressions.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);

        await PublishSceneChangedAsync(
            command.ProjectId,
            command.PageId,
            command.PanelId,
            "node-custom-expressions-updated",
            envelope.MessageId);
    }

    /// <summary>
    /// Reads the project's global expressions and replies with them; no scene-changed event
    /// follows, since this handler makes no update.
    /// </summary>
    private async Task HandleProjectGlobalCustomExpressionsGetAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<ProjectGlobalCustomExpressionsGetQueryDto>(envelope);
        IReadOnlyList<CustomExpression> expressions = await _editorSessionFacade.GetGlobalCustomExpressionsAsync(ParseProjectId(query.ProjectId));

        // An empty result becomes null in the response. Otherwise each expression's weights are
        // copied into a fresh dictionary inside a new DTO.
        var response = new ProjectGlobalCustomExpressionsGetResponseDto(
            query.ProjectId,
            expressions.Count > 0
                ? expressions.Select(e => new CustomExpressionDto(
                    e.Name,
                    e.MorphTargetWeights.ToDictionary(w => w.Key, w => w.Value))).ToList()
                : null);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.global-custom-expressions.get.response",
            response,
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Uses the same name filtering and weight copying as the per-node handler, but scoped to the
    /// project: only the project id is parsed, and no scene-changed event follows the response.
    /// </summary>
    private async Task HandleProjectGlobalCustomExpressionsUpdateAsync(BridgeMessageEnvelope envelope)
    {
        var command = GetRequiredPayload<ProjectGlobalCustomExpressionsUpdateCommandDto>(envelope);
        List<CustomExpression>? expressions = null;

        // Null or empty input is forwarded as null, and a list whose names are all blank is
        // forwarded as an empty list.
        if (command.CustomExpressions is not null && command.CustomExpressions.Count > 0)
        {
            expressions = [];
            foreach (var dto in command.CustomExpressions)
            {
                if (!string.IsNullOrWhiteSpace(dto.Name))
                {
                    expressions.Add(new CustomExpression(
                        dto.Name,
                        dto.MorphTargetWeights is null
                            ? new Dictionary<string, float>()
                            : dto.MorphTargetWeights.ToDictionary(w => w.Key, w => w.Value)));
                }
            }
        }

        await _editorSessionFacade.UpdateGlobalCustomExpressionsAsync(
            ParseProjectId(command.ProjectId),
            expressions);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.global-custom-expressions.update.response",
            new OperationResponseDto(true),
            correlationId: envelope.MessageId);
    }

    /// <summary>
    /// Reads the stored avatar config JSON and returns it as a typed DTO, or as null.
    /// </summary>
    private async Task HandleProjectAvatarConfigGetAsync(BridgeMessageEnvelope envelope)
    {
        var query = GetRequiredPayload<ProjectAvatarConfigGetQueryDto>(envelope);
        var json = await _editorSessionFacade.GetAvatarConfigJsonAsync(ParseProjectId(query.ProjectId));

        AvatarConfigDto? avatarConfig = null;
        // Null, empty or whitespace JSON is not parsed and leaves avatarConfig null.
        if (!string.IsNullOrWhiteSpace(json))
        {
            // Any exception from deserialization, such as one from malformed JSON, is swallowed
            // and leaves avatarConfig null, so the request still gets a response.
            try
            {
                // Property names match case-insensitively, so a camelCase key binds to the same
                // property as its PascalCase form. A new options instance is created on each call.
                avatarConfig = System.Text.Json.JsonSerializer.Deserialize<AvatarConfigDto>(
                    json,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch
            {
            }
        }

        // The response echoes the query's ProjectId string. Its config is null when nothing was
        // stored or the JSON could not be read.
        var response = new ProjectAvatarConfigGetResponseDto(query.ProjectId, avatarConfig);

        await _bridge.SendAsync(
            BridgeMessageKind.Response,
            "project.avatar-config.get.response",
            response,
            correlationId: envelope.MessageId);
    }
}
