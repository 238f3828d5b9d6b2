/*
 * Defines a proximity zone aimed at the player or at a scene node, holding a list of actions, as
 * an immutable record. The constructor rejects a blank id or name, and a Node target without a
 * node id. It then trims the strings and clamps radius and hysteresis into fixed ranges. A sensor
 * counts as active only when it is enabled and has at least one action.
 */
using System;
using System.Collections.Generic;
using MeldeTro.Domain.Common.Mathematics;

namespace MeldeTro.Domain.Scenes;

public sealed record ProximitySensor
{
    private const float MinimumRadius = 0.001f;
    private const float MaximumRadius = 1000.0f;
    private const float MaximumHysteresis = 1.0f;

    public ProximitySensor(
        string sensorId,
        string name,
        bool enabled,
        ProximityTargetType targetType,
        string? targetNodeId,
        ProximityZoneShape zoneShape,
        float radius,
        Vector3Value? halfExtents = null,
        ProximityTriggerMode triggerMode = ProximityTriggerMode.WhileInside,
        float hysteresisFactor = 0.0f,
        IReadOnlyList<ProximitySensorAction>? actions = null)
    {
        if (string.IsNullOrWhiteSpace(sensorId))
        {
            throw new ArgumentException("Sensor id is required.", nameof(sensorId));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Sensor name is required.", nameof(name));
        }

        // A node id is required only for Node targets. For other target types, a supplied id is
        // still kept after trimming.
        if (targetType == ProximityTargetType.Node && string.IsNullOrWhiteSpace(targetNodeId))
        {
            throw new ArgumentException("Target node id is required when target type is Node.", nameof(targetNodeId));
        }

        SensorId = sensorId.Trim();
        Name = name.Trim();
        Enabled = enabled;
        TargetType = targetType;
        TargetNodeId = string.IsNullOrWhiteSpace(targetNodeId) ? null : targetNodeId.Trim();
        ZoneShape = zoneShape;
        // Radius is clamped to 0.001..1000, so 0 becomes 0.001 and 5000 becomes 1000. Radius and
        // HalfExtents are both stored, whatever ZoneShape is.
        Radius = Math.Clamp(radius, MinimumRadius, MaximumRadius);
        // Missing half extents default to 1 on each axis. Supplied extents are not clamped.
        HalfExtents = halfExtents ?? new Vector3Value(1.0f, 1.0f, 1.0f);
        TriggerMode = triggerMode;
        // Clamped to 0..1, so 1.5 becomes 1.0.
        HysteresisFactor = Math.Clamp(hysteresisFactor, 0.0f, MaximumHysteresis);
        // A null action list becomes an empty array, so Actions and IsActive never see null. A
        // supplied list is stored by reference.
        Actions = actions ?? Array.Empty<ProximitySensorAction>();
    }

    public string SensorId { get; }
    public string Name { get; }
    public bool Enabled { get; }
    public ProximityTargetType TargetType { get; }
    public string? TargetNodeId { get; }
    public ProximityZoneShape ZoneShape { get; }
    public float Radius { get; }
    public Vector3Value HalfExtents { get; }
    public ProximityTriggerMode TriggerMode { get; }
    public float HysteresisFactor { get; }
    public IReadOnlyList<ProximitySensorAction> Actions { get; }

    public bool IsActive => Enabled && Actions.Count > 0;

    /// <summary>
    /// The default sensor targets the player with a sphere of radius 5, a hysteresis of 0.1 and one
    /// RunScript action with no script id, so IsActive is true for it.
    /// </summary>
    public static ProximitySensor CreateDefault(
        string sensorId = "sensor-default",
        string name = "Sensor") =>
        new(
            sensorId: sensorId,
            name: name,
            enabled: true,
            targetType: ProximityTargetType.Player,
            targetNodeId: null,
            zoneShape: ProximityZoneShape.Sphere,
            radius: 5.0f,
            hysteresisFactor: 0.1f,
            actions: [new ProximitySensorAction(ProximityActionType.RunScript)]);
}
