/*
 * Converts between the project's serialized DTO records and the domain scene types, in both
 * directions, through private static helpers that share no state. Reading tolerates gaps and bad
 * input: a null DTO becomes null or a default object, an unrecognized enum string becomes a fixed
 * member, and a missing nullable number or flag gets a default. Writing turns each enum back into
 * its member name with ToString, which the case-insensitive parsers accept on the next read. A few
 * optional objects whose mode is None are dropped both when read and when written.
 */
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// A missing transform is read as Transform3D.Identity, not null, so every mapped node gets a
    /// usable transform; MapTransformDto, by contrast, keeps null as null.
    /// </summary>
    private static Transform3D MapTransform(TransformDto? transform)
    {
        if (transform is null)
        {
            return Transform3D.Identity;
        }

        return new Transform3D(
            new Vector3Value(transform.Position.X, transform.Position.Y, transform.Position.Z),
            new QuaternionValue(transform.Rotation.X, transform.Rotation.Y, transform.Rotation.Z, transform.Rotation.W),
            new Vector3Value(transform.Scale.X, transform.Scale.Y, transform.Scale.Z));
    }

    /// <summary>
    /// Transform3D is a value type here, so the nullable parameter is unwrapped through .Value
    /// after the null check.
    /// </summary>
    private static TransformDto? MapTransformDto(Transform3D? transform)
    {
        if (transform is null)
        {
            return null;
        }

        return new TransformDto(
            new Vector3Dto(transform.Value.Position.X, transform.Value.Position.Y, transform.Value.Position.Z),
            new QuaternionDto(transform.Value.Rotation.X, transform.Value.Rotation.Y, transform.Value.Rotation.Z, transform.Value.Rotation.W),
            new Vector3Dto(transform.Value.Scale.X, transform.Value.Scale.Y, transform.Value.Scale.Z));
    }

    /// <summary>
    /// An asset counts as absent when the DTO is null or its id is blank. A non-blank id that is
    /// not a GUID reaches Guid.Parse, which throws FormatException, unlike the TryParse helpers
    /// below, which return null.
    /// </summary>
    private static AssetReference? MapAssetReference(AssetReferenceDto? asset)
    {
        if (asset is null || string.IsNullOrWhiteSpace(asset.AssetId))
        {
            return null;
        }

        // An unrecognized or missing type name maps to AssetType.Unknown rather than failing the
        // asset.
        var type = Enum.TryParse<AssetType>(asset.AssetType, ignoreCase: true, out var parsedType)
            ? parsedType
            : AssetType.Unknown;

        // Each blank optional text gets a default ("project.local", "1.0.0", or null for the
        // variant), and each non-blank one is trimmed, so " 2.0 " is stored as "2.0".
        return new AssetReference(
            new AssetId(Guid.Parse(asset.AssetId)),
            type,
            string.IsNullOrWhiteSpace(asset.SourcePackageId) ? "project.local" : asset.SourcePackageId.Trim(),
            string.IsNullOrWhiteSpace(asset.Version) ? "1.0.0" : asset.Version.Trim(),
            string.IsNullOrWhiteSpace(asset.Variant) ? null : asset.Variant.Trim());
    }

    /// <summary>
    /// Returns null for null, empty or malformed input instead of throwing, so callers can treat a
    /// bad id as no id.
    /// </summary>
    private static AssetId? TryParseAssetId(string? value)
    {
        return Guid.TryParse(value, out var guid) ? new AssetId(guid) : null;
    }

    private static SceneNodeId? TryParseSceneNodeId(string? value)
    {
        return Guid.TryParse(value, out var guid) ? new SceneNodeId(guid) : null;
    }

    /// <summary>
    /// Every Parse* helper in this file works the same way: a case-insensitive name match,
    /// otherwise a fixed fallback. For example, "light" would map to a member named Light, and ""
    /// or null maps to Generic. Enum.TryParse also accepts numeric text, so "7" gives the value 7
    /// even if no member defines it.
    /// </summary>
    private static SceneNodeKind ParseNodeKind(string value)
    {
        return Enum.TryParse<SceneNodeKind>(value, ignoreCase: true, out var parsedKind)
            ? parsedKind
            : SceneNodeKind.Generic;
    }

    private static PanelPresentationMode ParsePresentationMode(string value)
    {
        return Enum.TryParse<PanelPresentationMode>(value, ignoreCase: true, out var parsedMode)
            ? parsedMode
            : PanelPresentationMode.Spatial3D;
    }

    private static SceneProjectionMode ParseProjectionMode(string value)
    {
        return Enum.TryParse<SceneProjectionMode>(value, ignoreCase: true, out var parsedMode)
            ? parsedMode
            : SceneProjectionMode.Perspective;
    }

    private static SceneBackgroundFitMode ParseBackgroundFitMode(string value)
    {
        return Enum.TryParse<SceneBackgroundFitMode>(value, ignoreCase: true, out var parsedMode)
            ? parsedMode
            : SceneBackgroundFitMode.Fill;
    }

    private static FormSlotInteractionMode ParseFormSlotInteractionMode(string value)
    {
        return Enum.TryParse<FormSlotInteractionMode>(value, ignoreCase: true, out var parsedMode)
            ? parsedMode
            : FormSlotInteractionMode.AssetPickerAndDirectUpload;
    }

    /// <summary>
    /// A null DTO yields ExplorationSettings.CreateDefault(). When the DTO exists, each missing
    /// field gets its own default instead: Enabled false, the other three flags true.
    /// </summary>
    private static ExplorationSettings MapExplorationSettings(ExplorationSettingsDto? dto)
    {
        if (dto is null)
        {
            return ExplorationSettings.CreateDefault();
        }

        return new ExplorationSettings(
            enabled: dto.Enabled ?? false,
            loopTimeline: dto.LoopTimeline ?? true,
            allowMouseLook: dto.AllowMouseLook ?? true,
            allowArrowMovement: dto.AllowArrowMovement ?? true,
            allowPointerLock: dto.AllowPointerLock ?? true,
            player: MapPlayerDefinition(dto.Player));
    }

    /// <summary>
    /// With a DTO present, missing values default to enabled, speed 5, turn speed 2.5 and look
    /// sensitivity 0.002, with gravity and jumping off. The spawn and visual ids are passed through
    /// unparsed.
    /// </summary>
    private static PlayerDefinition MapPlayerDefinition(PlayerDefinitionDto? dto)
    {
        if (dto is null)
        {
            return PlayerDefinition.CreateDefault();
        }

        return new PlayerDefinition(
            enabled: dto.Enabled ?? true,
            controllerMode: ParseExplorationControllerMode(dto.ControllerMode),
            spawnMode: ParsePlayerSpawnMode(dto.SpawnMode),
            spawnNodeId: dto.SpawnNodeId,
            moveSpeed: dto.MoveSpeed ?? 5f,
            turnSpeed: dto.TurnSpeed ?? 2.5f,
            lookSensitivity: dto.LookSensitivity ?? 0.002f,
            gravityEnabled: dto.GravityEnabled ?? false,
            jumpEnabled: dto.JumpEnabled ?? false,
            visualAssetId: dto.VisualAssetId,
            visualNodeId: dto.VisualNodeId);
    }

    private static ExplorationControllerMode ParseExplorationControllerMode(string value)
    {
        return Enum.TryParse<ExplorationControllerMode>(value, ignoreCase: true, out var mode)
            ? mode
            : ExplorationControllerMode.FreeLook;
    }

    private static PlayerSpawnMode ParsePlayerSpawnMode(string value)
    {
        return Enum.TryParse<PlayerSpawnMode>(value, ignoreCase: true, out var mode)
            ? mode
            : PlayerSpawnMode.SceneSpawn;
    }

    /// <summary>
    /// Every field is written explicitly, including the player, so reading this DTO back never
    /// falls into the ?? defaults of MapExplorationSettings; both modes are stored as member names.
    /// </summary>
    private static ExplorationSettingsDto MapExplorationSettingsDto(ExplorationSettings settings)
    {
        return new ExplorationSettingsDto(
            Enabled: settings.Enabled,
            LoopTimeline: settings.LoopTimeline,
            AllowMouseLook: settings.AllowMouseLook,
            AllowArrowMovement: settings.AllowArrowMovement,
            AllowPointerLock: settings.AllowPointerLock,
            Player: new PlayerDefinitionDto(
                Enabled: settings.Player.Enabled,
                ControllerMode: settings.Player.ControllerMode.ToString(),
                SpawnMode: settings.Player.SpawnMode.ToString(),
                SpawnNodeId: settings.Player.SpawnNodeId,
                MoveSpeed: settings.Player.MoveSpeed,
                TurnSpeed: settings.Player.TurnSpeed,
                LookSensitivity: settings.Player.LookSensitivity,
                GravityEnabled: settings.Player.GravityEnabled,
                JumpEnabled: settings.Player.JumpEnabled,
                VisualAssetId: settings.Player.VisualAssetId,
                VisualNodeId: settings.Player.VisualNodeId));
    }

    private static CameraMotionPreset ParseCameraMotionPreset(string value)
    {
        return Enum.TryParse<CameraMotionPreset>(value, ignoreCase: true, out var mode)
            ? mode
            : CameraMotionPreset.None;
    }

    private static SceneLightEffectPreset ParseSceneLightEffectPreset(string value)
    {
        return Enum.TryParse<SceneLightEffectPreset>(value, ignoreCase: true, out var mode)
            ? mode
            : SceneLightEffectPreset.None;
    }

    private static ScenePathTextStyle ParseScenePathTextStyle(string value)
    {
        return Enum.TryParse<ScenePathTextStyle>(value, ignoreCase: true, out var style)
            ? style
            : ScenePathTextStyle.Balloon;
    }

    private static SceneTimelineClipType ParseSceneTimelineClipType(string value)
    {
        return Enum.TryParse<SceneTimelineClipType>(value, ignoreCase: true, out var type)
            ? type
            : SceneTimelineClipType.Narration;
    }

    private static SceneTimelineEasing ParseSceneTimelineEasing(string value)
    {
        return Enum.TryParse<SceneTimelineEasing>(value, ignoreCase: true, out var easing)
            ? easing
            : SceneTimelineEasing.Linear;
    }

    private static SceneTimelineCameraCutMode ParseSceneTimelineCameraCutMode(string value)
    {
        return Enum.TryParse<SceneTimelineCameraCutMode>(value, ignoreCase: true, out var mode)
            ? mode
            : SceneTimelineCameraCutMode.Cut;
    }

    /// <summary>
    /// Returns null when the DTO is null, the mode is blank, the mode does not parse, or it parses
    /// to None, so a stored highlight never has mode None.
    /// </summary>
    private static SceneNodeHighlight? MapHighlight(SceneNodeHighlightDto? highlight)
    {
        if (highlight is null || string.IsNullOrWhiteSpace(highlight.Mode))
        {
            return null;
        }

        if (!Enum.TryParse<SceneNodeHighlightMode>(highlight.Mode, ignoreCase: true, out var mode) ||
            mode == SceneNodeHighlightMode.None)
        {
            return null;
        }

        // A missing color becomes "#ffaa00" and a missing intensity becomes 0.
        return new SceneNodeHighlight(mode, highlight.ColorHex ?? "#ffaa00", highlight.Intensity ?? 0f);
    }

    /// <summary>
    /// Mirrors the reader: a highlight with mode None is written as null, not as a DTO with "None".
    /// </summary>
    private static SceneNodeHighlightDto? MapHighlightDto(SceneNodeHighlight? highlight)
    {
        if (highlight is null || highlight.Mode == SceneNodeHighlightMode.None)
        {
            return null;
        }

        return new SceneNodeHighlightDto(
            highlight.Mode.ToString(),
            highlight.ColorHex,
            highlight.Intensity);
    }

    /// <summary>
    /// A malformed texture asset id becomes null through TryParseAssetId instead of throwing. The
    /// constructed material is passed through SceneNodeMaterial.Normalize before it is returned.
    /// </summary>
    private static SceneNodeMaterial? MapNodeMaterial(SceneNodeMaterialDto? material)
    {
        if (material is null)
        {
            return null;
        }

        return SceneNodeMaterial.Normalize(new SceneNodeMaterial(
            material.TexturePreset,
            TryParseAssetId(material.TextureAssetId),
            material.ColorHex,
            material.CustomTextureDataUrl));
    }

    private static SceneNodeMaterialDto? MapNodeMaterialDto(SceneNodeMaterial? material)
    {
        if (material is null)
        {
            return null;
        }

        return new SceneNodeMaterialDto(
            material.TexturePreset,
            material.TextureAssetId?.ToString(),
            material.ColorHex,
            material.CustomTextureDataUrl);
    }

    /// <summary>
    /// A missing Colision flag is read as false, and the result goes through
    /// RalbetixNodeProps.Normalize.
    /// </summary>
    private static RalbetixNodeProps? MapRalbetixProps(RalbetixNodePropsDto? props)
    {
        if (props is null)
        {
            return null;
        }

        return RalbetixNodeProps.Normalize(new RalbetixNodeProps(
            props.Tipo,
            props.Colision ?? false,
            props.Notas));
    }

    private static RalbetixNodePropsDto? MapRalbetixPropsDto(RalbetixNodeProps? props)
    {
        if (props is null)
        {
            return null;
        }

        return new RalbetixNodePropsDto(
            props.Tipo,
            props.Colision,
            props.Notas);
    }

    /// <summary>
    /// Each missing value gets its own default: mass 1, restitution 0.3, friction 0.5, both
    /// dampings 0.1, rotation unlocked, collider scale 1 and offset 0 on each axis. The collider
    /// shape stays a string with default "Auto" and is not parsed as an enum.
    /// </summary>
    private static PhysicsConfig? MapPhysicsConfig(PhysicsConfigDto? config)
    {
        if (config is null)
        {
            return null;
        }

        return new PhysicsConfig(
            config.Mass ?? 1f,
            config.Restitution ?? 0.3f,
            config.Friction ?? 0.5f,
            config.LinearDamping ?? 0.1f,
            config.AngularDamping ?? 0.1f,
            config.LockRotation ?? false,
            config.ColliderScaleX ?? 1f,
            config.ColliderScaleY ?? 1f,
            config.ColliderScaleZ ?? 1f,
            config.ColliderOffsetX ?? 0f,
            config.ColliderOffsetY ?? 0f,
            config.ColliderOffsetZ ?? 0f,
            config.ColliderShape ?? "Auto");
    }

    private static PhysicsConfigDto? MapPhysicsConfigDto(PhysicsConfig? config)
    {
        if (config is null)
        {
            return null;
        }

        return new PhysicsConfigDto(
            config.Mass,
            config.Restitution,
            config.Friction,
            config.LinearDamping,
            config.AngularDamping,
            config.LockRotation,
            config.ColliderScaleX,
            config.ColliderScaleY,
            config.ColliderScaleZ,
            config.ColliderOffsetX,
            config.ColliderOffsetY,
            config.ColliderOffsetZ,
            config.ColliderShape);
    }

    /// <summary>
    /// As with highlights, a null DTO, blank or unparseable mode, or mode None all yield null. A
    /// missing clip plane normal is passed on as null, position defaults to 0 and opacity to 0.2.
    /// </summary>
    private static CutawaySettings? MapCutaway(CutawaySettingsDto? cutaway)
    {
        if (cutaway is null || string.IsNullOrWhiteSpace(cutaway.Mode))
        {
            return null;
        }

        if (!Enum.TryParse<CutawayMode>(cutaway.Mode, ignoreCase: true, out var mode) ||
            mode == CutawayMode.None)
        {
            return null;
        }

        return new CutawaySettings(
            mode,
            cutaway.ClipPlaneNormal is null ? null : new Vector3Value(cutaway.ClipPlaneNormal.X, cutaway.ClipPlaneNormal.Y, cutaway.ClipPlaneNormal.Z),
            cutaway.ClipPlanePosition ?? 0f,
            cutaway.Opacity ?? 0.2f);
    }

    /// <summary>
    /// The normal is read directly from the domain object, so the written DTO always carries a
    /// normal vector even when the DTO originally read had none.
    /// </summary>
    private static CutawaySettingsDto? MapCutawayDto(CutawaySettings? cutaway)
    {
        if (cutaway is null || cutaway.Mode == CutawayMode.None)
        {
            return null;
        }

        return new CutawaySettingsDto(
            cutaway.Mode.ToString(),
            new Vector3Dto(cutaway.ClipPlaneNormal.X, cutaway.ClipPlaneNormal.Y, cutaway.ClipPlaneNormal.Z),
            cutaway.ClipPlanePosition,
            cutaway.Opacity);
    }

    /// <summary>
    /// A path needs at least two waypoints; null waypoints or a single point drop the whole path
    /// and return null.
    /// </summary>
    private static ObjectPath? MapObjectPath(ObjectPathDto? path)
    {
        if (path is null || path.Waypoints is null || path.Waypoints.Count < 2)
        {
            return null;
        }

        // These parses ignore the success flag, so an unrecognized or missing name leaves the
        // enum's zero value rather than a named fallback as in the Parse* helpers.
        Enum.TryParse<ObjectPathInterpolation>(path.Interpolation, ignoreCase: true, out var interpolation);
        Enum.TryParse<ObjectPathAlignMode>(path.AlignMode, ignoreCase: true, out var alignMode);
        Enum.TryParse<ObjectPathSurfaceFollowMode>(path.SurfaceFollowMode, ignoreCase: true, out var surfaceFollowMode);
        // A null orientation list stays null rather than empty; each entry's mode uses the same
        // zero-value fallback, and its optional vectors stay null when absent.
        var waypointOrientations = path.WaypointOrientations is null
            ? null
            : path.WaypointOrientations.Select(o =>
            {
                Enum.TryParse<WaypointOrientationMode>(o.Mode, ignoreCase: true, out var mode);
                return new WaypointOrientation(
                    mode,
                    o.FreeRotationEuler is null ? null : new Vector3Value(o.FreeRotationEuler.X, o.FreeRotationEuler.Y, o.FreeRotationEuler.Z),
                    o.LookAtTargetNodeId,
                    o.LookAtOffset is null ? null : new Vector3Value(o.LookAtOffset.X, o.LookAtOffset.Y, o.LookAtOffset.Z));
            }).ToList();

        // A missing id becomes "path-unknown" and a missing name "Path"; waypoints are copied in
        // order into a new list.
        return new ObjectPath(
            path.PathId ?? "path-unknown",
            path.Name ?? "Path",
            path.Waypoints.Select(w => new Vector3Value(w.X, w.Y, w.Z)).ToList(),
            path.IsClosed,
            interpolation,
            alignMode,
            path.AlignTargetNodeId,
            path.HeightOffset,
            surfaceFollowMode,
            waypointOrientations);
    }

    /// <summary>
    /// No waypoint count check is made here, so any path in the domain is written out, and the
    /// reader then drops paths with fewer than two points.
    /// </summary>
    private static ObjectPathDto? MapObjectPathDto(ObjectPath? path)
    {
        if (path is null)
        {
            return null;
        }

        return new ObjectPathDto(
            path.PathId,
            path.Name,
            path.Waypoints.Select(w => new Vector3Dto(w.X, w.Y, w.Z)).ToList(),
            path.IsClosed,
            path.Interpolation.ToString(),
            path.AlignMode.ToString(),
            path.AlignTargetNodeId,
            path.HeightOffset,
            path.SurfaceFollowMode.ToString(),
            path.WaypointOrientations?.Select(o => new WaypointOrientationDto(
                o.Mode.ToString(),
                o.FreeRotationEuler is { } r ? new Vector3Dto(r.X, r.Y, r.Z) : null,
                o.LookAtTargetNodeId,
                o.LookAtOffset is { } off ? new Vector3Dto(off.X, off.Y, off.Z) : null)).ToList());
    }

    /// <summary>
    /// A null or empty list yields null. A non-empty list whose entries are all skipped still
    /// yields an empty list, not null.
    /// </summary>
    private static IReadOnlyList<ProximitySensor>? MapProximitySensors(IReadOnlyList<ProximitySensorDto>? sensors)
    {
        if (sensors is null || sensors.Count == 0)
        {
            return null;
        }

        var result = new List<ProximitySensor>();
        foreach (var dto in sensors)
        {
            // Null sensors and sensors with a blank id are skipped, while the rest of the list is
            // still mapped.
            if (dto is null || string.IsNullOrWhiteSpace(dto.SensorId))
            {
                continue;
            }

            // As with paths, a failed parse leaves each enum at its zero value.
            Enum.TryParse<ProximityTargetType>(dto.TargetType, ignoreCase: true, out var targetType);
            Enum.TryParse<ProximityZoneShape>(dto.ZoneShape, ignoreCase: true, out var zoneShape);
            Enum.TryParse<ProximityTriggerMode>(dto.TriggerMode, ignoreCase: true, out var triggerMode);

            // A null action list is treated as empty. Actions whose type is "RevealAnnotation", in
            // any letter case, are removed by a string comparison before parsing, so they never
            // reach the sensor; other types that fail to parse fall back to the zero value.
            var actions = (dto.Actions ?? [])
                .Where(a => a is not null && !string.Equals(a.Type, "RevealAnnotation", StringComparison.OrdinalIgnoreCase))
                .Select(a =>
                {
                    Enum.TryParse<ProximityActionType>(a.Type, ignoreCase: true, out var actionType);
                    return new ProximitySensorAction(actionType, a.ScriptId);
                }).ToList();

            // A missing name becomes "Sensor"; radius, hysteresis factor and enabled are copied as
            // they stand, and missing half-extents stay null.
            result.Add(new ProximitySensor(
                dto.SensorId,
                dto.Name ?? "Sensor",
                dto.Enabled,
                targetType,
                dto.TargetNodeId,
                zoneShape,
                dto.Radius,
                dto.HalfExtents is null ? null : new Vector3Value(dto.HalfExtents.X, dto.HalfExtents.Y, dto.HalfExtents.Z),
                triggerMode,
                dto.HysteresisFactor,
                actions));
        }

        return result;
    }
}
