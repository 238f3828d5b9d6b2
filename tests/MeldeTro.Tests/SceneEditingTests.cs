/*
 * These tests edit a project only through page requests and then check the results in two ways.
 * They read the JSON files written under the project folder (meldetro.json,
 * Pages/pageNNN/page.json and scene001.scene.json), and they query the program again after
 * project.open. CreateProject returns the project id, the first page, that page's first panel and
 * the folder path as one tuple, which every later helper takes. Ok, Changed and Created wrap a
 * request with the replies and events it must produce. SaveAndReopen must come before any read of
 * the saved files.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeTro.Tests;

// Pages, panels and scene editing requests sent by the page to MainForm (WebView2 stand-in), checked in the saved
// project files after project.save and in what the program gives back after project.open.
[Collection(PageSession.Collection)]
public sealed class SceneEditingTests : IDisposable
{
    /// <summary>
    /// The default transform for new nodes: origin, identity rotation (w = 1) and unit scale,
    /// written as an anonymous object so it serializes with camelCase keys.
    /// </summary>
    private static readonly object Identity = new { position = new { x = 0, y = 0, z = 0 }, rotation = new { x = 0, y = 0, z = 0, w = 1 }, scale = new { x = 1, y = 1, z = 1 } };
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-scene-tests-" + Guid.NewGuid().ToString("N"));

    public SceneEditingTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void PagesAndPanelsAreEditedSavedAndReopened()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page);

        // The second page is cloned into a third and renamed Tercera. A fourth page, Sobra, is
        // added and removed, so the manifest ends with exactly three titles.
        var second = Ok(page.Request("project.page.add", new { p.projectId, title = "Segunda" })).GetProperty("pageId").GetString();
        var third = Ok(page.Request("project.page.clone", new { p.projectId, sourcePageId = second })).GetProperty("pageId").GetString();
        Ok(page.Request("project.page.rename", new { p.projectId, pageId = third, title = "Tercera" }));
        var extra = Ok(page.Request("project.page.add", new { p.projectId, title = "Sobra" })).GetProperty("pageId").GetString();
        Ok(page.Request("project.page.remove", new { p.projectId, pageId = extra }));
        Ok(page.Request("page.layout.apply", new { p.projectId, pageId = second, layoutKey = "four-equal" }));
        // A new panel is renamed and then cloned, and the copy is moved to the third page.
        // Removing the default panel then leaves Vineta final as the only panel on the first page.
        var panel = Ok(page.Request("page.panel.add", new { p.projectId, p.pageId, title = "Vineta" })).GetProperty("panelId").GetString();
        Ok(page.Request("page.panel.rename", new { p.projectId, p.pageId, panelId = panel, title = "Vineta final" }));
        var copy = Ok(page.Request("page.panel.clone", new { p.projectId, p.pageId, sourcePanelId = panel })).GetProperty("panelId").GetString();
        Ok(page.Request("page.panel.move", new { p.projectId, sourcePageId = p.pageId, targetPageId = third, panelId = copy }));
        Ok(page.Request("page.panel.remove", new { p.projectId, p.pageId, p.panelId }));
        // Bounds and framing are plain fractions and factors. 0.5 and 1.5 are exact as floats, so
        // GetSingle can be compared exactly.
        Ok(page.Request("page.panel.bounds.update", new { p.projectId, p.pageId, panelId = panel, x = 0.1, y = 0.2, width = 0.5, height = 0.4 }));
        Ok(page.Request("page.panel.framing.update", new { p.projectId, p.pageId, panelId = panel, zoom = 1.5, focusX = 0.3, focusY = 0.6 }));
        // The response's thumbnailPath must equal the relativePath of the thumbnail.generated
        // event. That path is relative to the project folder, where the file must exist.
        var thumbnail = Ok(page.Request("page.panel.thumbnail.generate", new { p.projectId, p.pageId, panelId = panel, snapshotBase64Png = OnePixelPng, snapshotWidth = 1, snapshotHeight = 1 }));
        var generated = page.WaitFor("thumbnail.generated");
        Assert.Equal(thumbnail.GetProperty("thumbnailPath").GetString(), generated.Payload.GetProperty("relativePath").GetString());
        Assert.True(File.Exists(Path.Combine(p.path, generated.Payload.GetProperty("relativePath").GetString()!)));
        SaveAndReopen(page, p);

        var manifest = ReadJson(p.path, "meldetro.json");
        Assert.Equal(new[] { "Pagina 1", "Segunda", "Tercera" }, manifest.GetProperty("pages").EnumerateArray().Select(x => x.GetProperty("title").GetString()));
        var firstPanels = ReadJson(p.path, "Pages", "page001", "page.json").GetProperty("panels");
        var saved = Assert.Single(firstPanels.EnumerateArray());
        Assert.Equal("Vineta final", saved.GetProperty("title").GetString());
        Assert.Equal(0.5f, saved.GetProperty("bounds").GetProperty("width").GetSingle());
        Assert.Equal(1.5f, saved.GetProperty("framing").GetProperty("zoom").GetSingle());
        // page002 is the second page's folder, so the folder number follows the page's position in
        // the manifest.
        Assert.Equal(4, ReadJson(p.path, "Pages", "page002", "page.json").GetProperty("panels").GetArrayLength());
        var pages = page.Request("project.structure.get", new { p.projectId }).Payload.GetProperty("pages");
        // The clone was taken after the rename, so the moved copy on the third page is titled
        // Vineta final (copia).
        Assert.Equal("Vineta final (copia)", pages[2].GetProperty("panels")[0].GetProperty("title").GetString());
    }

    [Fact]
    public void SceneNodesAreCreatedEditedRemovedAndKeptAfterReopen()
    {
        using var page = PageSession.Start();
        // CreateProject writes placeholder files under Assets, and Catalog keys them by display
        // name, so caja and barril are the file names without their extension.
        var p = CreateProject(page, "Props/caja.glb", "Props/barril.glb");
        var assets = Catalog(page, p);

        var light = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "Luz", transform = Identity });
        var box = Created(page, "asset.insert", new { p.projectId, p.pageId, p.panelId, assetId = assets["caja"], assetType = "Prop", transform = Identity });
        // The clone starts as a copy of the box. Replace-model later points it at the barril
        // asset, which the reopened inspector must report.
        var barrel = Created(page, "scene.node.clone", new { p.projectId, p.pageId, p.panelId, nodeId = box });
        var source = Ok(page.Request("page.panel.add", new { p.projectId, p.pageId, title = "Origen" })).GetProperty("panelId").GetString();
        // The whole composition of the new Origen panel is read from the inspector and sent back
        // with isReusableTemplate set. That panel is then used as the source of a sub-scene.
        var reusable = JsonSerializer.Deserialize<Dictionary<string, object?>>(page.Request("scene.inspector.get", new { p.projectId, p.pageId, panelId = source, nodeIds = Array.Empty<string>() }).Payload.GetProperty("composition").GetRawText())!;
        reusable["isReusableTemplate"] = true;
        Changed(page, "scene.composition.update", new { p.projectId, p.pageId, panelId = source, composition = reusable });
        // Origen is the second panel of the first page, so its sceneId is found at panels[1].
        var sourceScene = page.Request("project.structure.get", new { p.projectId }).Payload.GetProperty("pages")[0].GetProperty("panels")[1].GetProperty("sceneId").GetString();
        var sub = Created(page, "scene.subscene.insert", new { p.projectId, p.pageId, p.panelId, sourceSceneId = sourceScene, sourcePanelId = source, sourceName = "Origen", transform = Identity });
        Changed(page, "scene.node.replace-model", new { p.projectId, p.pageId, p.panelId, nodeId = barrel, assetId = assets["barril"] });
        Changed(page, "scene.node.rename", new { p.projectId, p.pageId, p.panelId, nodeId = box, name = "Caja roja" });
        Changed(page, "scene.node.transform.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, transform = new { position = new { x = 3, y = 1, z = -2 }, rotation = new { x = 0, y = 0, z = 0, w = 1 }, scale = new { x = 2, y = 2, z = 2 } } });
        // Send is used because the selection comes back as a scene.selection.changed event with
        // the same id, listing the node ids in the order sent.
        var select = page.Send("scene.node.select", new { p.projectId, p.pageId, p.panelId, nodeIds = new[] { box, barrel } });
        Assert.Equal(new[] { box, barrel }, page.WaitFor("scene.selection.changed", select).Payload.GetProperty("nodeIds").EnumerateArray().Select(x => x.GetString()));
        Changed(page, "scene.node.lock.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, isLocked = true });
        Changed(page, "scene.node.visibility.update", new { p.projectId, p.pageId, p.panelId, nodeId = light, isVisible = false });
        Changed(page, "scene.node.wireframe.update", new { p.projectId, p.pageId, p.panelId, nodeId = barrel, isWireframe = true });
        // The sub-scene node is removed before saving, so it must be absent from the saved nodes.
        Changed(page, "scene.node.remove", new { p.projectId, p.pageId, p.panelId, nodeId = sub });
        SaveAndReopen(page, p);

        // Saved nodes are keyed by nodeId, so each edit can be checked on the node it targeted.
        var nodes = ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("nodes").EnumerateArray().ToDictionary(n => n.GetProperty("nodeId").GetString()!);
        Assert.False(nodes.ContainsKey(sub));
        Assert.Equal("Caja roja", nodes[box].GetProperty("name").GetString());
        Assert.True(nodes[box].GetProperty("isLocked").GetBoolean());
        Assert.Equal(3f, nodes[box].GetProperty("transform").GetProperty("position").GetProperty("x").GetSingle());
        Assert.False(nodes[light].GetProperty("isVisible").GetBoolean());
        Assert.True(nodes[barrel].GetProperty("isWireframe").GetBoolean());
        var inspected = Inspect(page, p, box, barrel);
        Assert.Equal(3f, inspected[box].GetProperty("transform").GetProperty("position").GetProperty("x").GetSingle());
        Assert.Equal(assets["barril"], inspected[barrel].GetProperty("assetId").GetString());
    }

    [Fact]
    public void SceneGroupsAreCreatedRenamedGivenAPathAndDissolved()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page);
        var a = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "A", transform = Identity });
        var b = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Emitter", name = "B", transform = Identity });
        var c = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "C", transform = Identity });
        var d = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "D", transform = Identity });

        // Two groups are made, of nodes a and b and of nodes c and d. The first is renamed and
        // given a path, and the second is dissolved, so exactly one group is saved.
        var kept = Changed(page, "scene.group.create", new { p.projectId, p.pageId, p.panelId, name = "Grupo", nodeIds = new[] { a, b } }).GetProperty("group").GetProperty("groupId").GetString();
        var gone = Changed(page, "scene.group.create", new { p.projectId, p.pageId, p.panelId, name = "Otro", nodeIds = new[] { c, d } }).GetProperty("group").GetProperty("groupId").GetString();
        Changed(page, "scene.group.rename", new { p.projectId, p.pageId, p.panelId, groupId = kept, name = "Pareja" });
        Changed(page, "scene.group.object-path.update", new { p.projectId, p.pageId, p.panelId, groupId = kept, objectPath = TwoPointPath });
        Changed(page, "scene.group.dissolve", new { p.projectId, p.pageId, p.panelId, groupId = gone });
        SaveAndReopen(page, p);

        var group = Assert.Single(ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("groups").EnumerateArray());
        Assert.Equal("Pareja", group.GetProperty("name").GetString());
        // TwoPointPath has an empty pathId. The saved group path is expected as "path-" followed
        // by the group id.
        Assert.Equal("path-" + kept, group.GetProperty("objectPath").GetProperty("pathId").GetString());
        Assert.Equal("Pareja", Assert.Single(page.Request("scene.inspector.get", new { p.projectId, p.pageId, p.panelId, nodeIds = Array.Empty<string>() }).Payload.GetProperty("groups").EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public void ObjectPathWithFewerThanTwoWaypointsClearsTheNodePath()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page);
        var node = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "Viajera", transform = Identity });

        Changed(page, "scene.node.object-path.update", new { p.projectId, p.pageId, p.panelId, nodeId = node, objectPath = TwoPointPath });
        Assert.Equal(JsonValueKind.Object, Inspect(page, p, node)[node].GetProperty("objectPath").ValueKind);
        // A path with a single waypoint replaces the two-point path set earlier. The inspector
        // must then report objectPath as JSON null.
        Changed(page, "scene.node.object-path.update", new { p.projectId, p.pageId, p.panelId, nodeId = node, objectPath = new { pathId = "", name = "", waypoints = new[] { new { x = 1, y = 0, z = 0 } }, isClosed = false, interpolation = "Linear", alignMode = "None", alignTargetNodeId = "" } });

        Assert.Equal(JsonValueKind.Null, Inspect(page, p, node)[node].GetProperty("objectPath").ValueKind);
    }

    [Fact]
    public void ProjectSaveAppliesThePagesObjectPathAndSensorOverrides()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page);
        var node = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "Ronda", transform = Identity });

        // project.save carries per-node overrides for the object path and the proximity sensors,
        // and they must be in the scene file it writes.
        Ok(page.Request("project.save", new
        {
            p.projectId,
            objectPathOverrides = new[] { new { p.pageId, p.panelId, nodeId = node, objectPath = TwoPointPath } },
            sensorOverrides = new[] { new { p.pageId, p.panelId, nodeId = node, sensors = new[] { new { sensorId = "z1", name = "Zona", enabled = true, targetType = "Player", targetNodeId = "", zoneShape = "Sphere", radius = 3, halfExtents = new { x = 1, y = 1, z = 1 }, triggerMode = "WhileInside", hysteresisFactor = 1, actions = new[] { new { type = "RevealAnnotation", scriptId = "" } } } } } },
        }));

        var saved = ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("nodes").EnumerateArray().Single(n => n.GetProperty("nodeId").GetString() == node);
        // As with groups, the empty pathId in TwoPointPath is saved as "path-" followed by the
        // node id.
        Assert.Equal("path-" + node, saved.GetProperty("objectPath").GetProperty("pathId").GetString());
        var sensor = Assert.Single(saved.GetProperty("proximitySensors").EnumerateArray());
        Assert.Equal("z1", sensor.GetProperty("sensorId").GetString());
        // The sensor is kept with its id, but the test expects its RevealAnnotation action not to
        // appear in the saved actions.
        Assert.Empty(sensor.GetProperty("actions").EnumerateArray());
    }

    [Fact]
    public void NodeComponentsAreSavedAndReopened()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page, "Props/caja.glb", "Audio/mar.wav");
        var assets = Catalog(page, p);
        var box = Created(page, "asset.insert", new { p.projectId, p.pageId, p.panelId, assetId = assets["caja"], assetType = "Prop", transform = Identity });
        var light = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Light", name = "Luz", transform = Identity });
        var camera = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "VirtualCamera", name = "Camara", transform = Identity });
        var emitter = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Emitter", name = "Chispas", transform = Identity });
        var water = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "WaterSurface", name = "Agua", transform = Identity });
        var sound = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Sound", name = "Olas", transform = Identity });
        var sprite = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Sprite", name = "Duende", transform = Identity });
        // Created as a Group, then renamed to StarterPoint in the saved file, because
        // scene.node.create is not given starter points.
        var start = Created(page, "scene.node.create", new { p.projectId, p.pageId, p.panelId, nodeType = "Group", name = "Inicio", transform = Identity });
        page.Request("project.save", new { p.projectId });
        // Starter points are not inserted by the page: they come with scene files.
        var scenePath = Path.Combine(p.path, "Pages", "page001", "scene001.scene.json");
        var scene = JsonNode.Parse(File.ReadAllText(scenePath))!;
        // The node is found by the id returned from Created, and only its kind is overwritten.
        // Reopening the project then loads the edited file.
        scene["nodes"]!.AsArray().First(node => (string?)node!["nodeId"] == start)!["kind"] = "StarterPoint";
        File.WriteAllText(scenePath, scene.ToJsonString());
        Ok(page.Request("project.open", new { projectPath = p.path }));

        // The physics config, highlight and cutaway requests are sent with snake_case keys,
        // including nested keys such as color_hex and clip_plane_normal. Each payload copies this
        // dictionary before adding its own key, so snake itself is never changed.
        var snake = new Dictionary<string, object> { ["project_id"] = p.projectId, ["page_id"] = p.pageId, ["panel_id"] = p.panelId, ["node_id"] = box };
        Changed(page, "scene.node.material.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, material = new { texturePreset = "wood", textureAssetId = "", colorHex = "#ff0000" } });
        Changed(page, "scene.node.ralbetixprops.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, ralbetixProps = new { tipo = "mueble", colision = true, notas = "pesada" } });
        Changed(page, "scene.node.physics.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, isPhysicsEnabled = true });
        Changed(page, "scene.node.physics.config.update", new Dictionary<string, object>(snake) { ["physics_config"] = new { mass = 3, restitution = 0.2, friction = 0.6, linearDamping = 0.1, angularDamping = 0.1, lockRotation = true } });
        Changed(page, "scene.node.highlight.update", new Dictionary<string, object>(snake) { ["highlight"] = new { mode = "Glow", color_hex = "#00ff00", intensity = 0.8 } });
        Changed(page, "scene.node.cutaway.update", new Dictionary<string, object>(snake) { ["cutaway"] = new { mode = "XRay", clip_plane_normal = new { x = 0, y = 1, z = 0 }, clip_plane_position = 0.5, opacity = 0.3 } });
        Changed(page, "scene.node.object-path.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, objectPath = TwoPointPath });
        Changed(page, "scene.node.proximity-sensors.update", new { p.projectId, p.pageId, p.panelId, nodeId = box, sensors = new[] { new { sensorId = "s1", name = "Cerca", enabled = true, targetType = "Player", targetNodeId = "", zoneShape = "Sphere", radius = 2, halfExtents = new { x = 1, y = 1, z = 1 }, triggerMode = "WhileInside", hysteresisFactor = 1, actions = new[] { new { type = "RunScript", scriptId = "sc1" } } } } });
        Changed(page, "scene.light-settings.update", new { p.projectId, p.pageId, p.panelId, nodeId = light, lightSettings = new { colorHex = "#ffaa00", intensity = 2, range = 8, castShadows = true, effectPreset = "Soft" } });
        Changed(page, "scene.node.virtual-camera.update", new { p.projectId, p.pageId, p.panelId, nodeId = camera, virtualCameraSettings = new { fieldOfView = 40, nearClipPlane = 0.1, farClipPlane = 100, depthOfFieldEnabled = true, focusDistance = 3, aperture = 2.8 } });
        Changed(page, "scene.node.emitter.update", new { p.projectId, p.pageId, p.panelId, nodeId = emitter, emitterSettings = new { enabled = true, mode = "Continuous", shape = "Cone", pattern = "Random", payloadType = "Particle", emissionRate = 12, burstCount = 3, maxAliveCount = 50, speedMin = 1, speedMax = 2, spreadAngleDeg = 30, lifetimeMinSeconds = 1, lifetimeMaxSeconds = 2, gravityMode = "World", gravityScale = 1, collisionMode = "None", debugDrawShape = false } });
        Changed(page, "scene.node.water-surface.update", new { p.projectId, p.pageId, p.panelId, nodeId = water, waterSurfaceSettings = new { colorHex = "#0044aa", opacity = 0.7, width = 10, depth = 8, waveHeight = 0.3, waveSpeed = 1.2, foamAmount = 0.1, debugDrawBounds = false } });
        Changed(page, "scene.node.audio-emitter.update", new { p.projectId, p.pageId, p.panelId, nodeId = sound, audioEmitterSettings = new { enabled = true, audioAssetId = assets["mar"], audioAssetName = "mar", volume = 0.5, loop = true, minDistance = 1, maxDistance = 20, rolloffMode = "Linear", targetMode = "Camera", autoPlay = true, debugDrawRange = false } });
        Changed(page, "scene.node.sprite2d.update", new { p.projectId, p.pageId, p.panelId, nodeId = sprite, sprite2DSettings = new { initialAnimation = "caminar", billboard3D = true, flipX = true, autoFlipByDirection = false } });
        Changed(page, "scene.node.exploration-starter-point.update", new { p.projectId, p.pageId, p.panelId, nodeId = start, explorationStarterPointSettings = new { controllerMode = "FreeLook", moveSpeed = 4, turnSpeed = 2, lookSensitivity = 0.002, gravityEnabled = true, jumpEnabled = true, allowMouseLook = true, allowArrowMovement = true, allowPointerLock = false, moveForwardKey = "W", moveBackwardKey = "S", moveLeftKey = "A", moveRightKey = "D" } });
        SaveAndReopen(page, p);

        // Some values are checked in the saved scene file, and the rest in the inspector after
        // reopening.
        var saved = ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("nodes").EnumerateArray().ToDictionary(n => n.GetProperty("nodeId").GetString()!);
        Assert.Equal("#ff0000", saved[box].GetProperty("material").GetProperty("colorHex").GetString());
        Assert.Equal("Glow", saved[box].GetProperty("highlight").GetProperty("mode").GetString());
        Assert.Equal(40f, saved[camera].GetProperty("virtualCameraSettings").GetProperty("fieldOfView").GetSingle());
        Assert.Equal("FreeLook", saved[start].GetProperty("explorationStarterPointSettings").GetProperty("controllerMode").GetString());
        var nodes = Inspect(page, p, box, light, emitter, water, sound, sprite);
        Assert.Equal("mueble", nodes[box].GetProperty("ralbetixProps").GetProperty("tipo").GetString());
        Assert.True(nodes[box].GetProperty("isPhysicsEnabled").GetBoolean());
        Assert.Equal(3f, nodes[box].GetProperty("physicsConfig").GetProperty("mass").GetSingle());
        Assert.Equal("XRay", nodes[box].GetProperty("cutaway").GetProperty("mode").GetString());
        // Ruta is the name in TwoPointPath, set on the box by the object-path update above.
        Assert.Equal("Ruta", nodes[box].GetProperty("objectPath").GetProperty("name").GetString());
        Assert.Equal("s1", nodes[box].GetProperty("proximitySensors")[0].GetProperty("sensorId").GetString());
        Assert.Equal("#ffaa00", nodes[light].GetProperty("lightSettings").GetProperty("colorHex").GetString());
        Assert.Equal(12f, nodes[emitter].GetProperty("emitterSettings").GetProperty("emissionRate").GetSingle());
        Assert.Equal(10f, nodes[water].GetProperty("waterSurfaceSettings").GetProperty("width").GetSingle());
        Assert.Equal(assets["mar"], nodes[sound].GetProperty("audioEmitterSettings").GetProperty("audioAssetId").GetString());
        Assert.Equal("caminar", nodes[sprite].GetProperty("sprite2DSettings").GetProperty("initialAnimation").GetString());
    }

    [Fact]
    public void FormSlotsAreCreatedUpdatedAndRemoved()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page);

        // The first slot has full bounds, a 640 by 480 size and an unknown interaction mode. The
        // second has only a mesh and a name and is removed, so one slot is saved.
        var slot = Changed(page, "scene.form-slot.create", new { p.projectId, p.pageId, p.panelId, meshName = "Pantalla", name = "Monitor", boundsMinX = 0, boundsMinY = 0, boundsMinZ = 0, boundsMaxX = 1, boundsMaxY = 1, boundsMaxZ = 0.1, width = 640, height = 480, interactionMode = "desconocido" }).GetProperty("slot");
        var other = Changed(page, "scene.form-slot.create", new { p.projectId, p.pageId, p.panelId, meshName = "Otra", name = "Sobra" }).GetProperty("slot").GetProperty("id").GetString();
        // The update sends only name and width, so the height of 480 must survive both the update
        // and the reopen.
        Changed(page, "scene.form-slot.update", new { p.projectId, p.pageId, p.panelId, slotId = slot.GetProperty("id").GetString(), name = "Monitor grande", width = 1280 });
        Changed(page, "scene.form-slot.remove", new { p.projectId, p.pageId, p.panelId, slotId = other });
        SaveAndReopen(page, p);

        var saved = Assert.Single(ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("formSlots").EnumerateArray());
        Assert.Equal("Monitor grande", saved.GetProperty("name").GetString());
        Assert.Equal(1280, saved.GetProperty("width").GetInt32());
        // The unknown interactionMode desconocido is saved as Billboard.
        Assert.Equal("Billboard", saved.GetProperty("interactionMode").GetString());
        var reopened = page.Request("scene.inspector.get", new { p.projectId, p.pageId, p.panelId, nodeIds = Array.Empty<string>() }).Payload.GetProperty("formSlots");
        Assert.Equal(480, Assert.Single(reopened.EnumerateArray()).GetProperty("height").GetInt32());
    }

    [Fact]
    public void SceneCompositionSurvivesSaveAndReopen()
    {
        using var page = PageSession.Start();
        var p = CreateProject(page);
        // The current composition is read as a dictionary and only the listed keys are replaced,
        // so every other field goes back unchanged.
        var composition = JsonSerializer.Deserialize<Dictionary<string, object?>>(page.Request("scene.inspector.get", new { p.projectId, p.pageId, p.panelId, nodeIds = Array.Empty<string>() }).Payload.GetProperty("composition").GetRawText())!;

        composition["zoom"] = 1.4;
        // The test expects this unknown projection mode to come back as Perspective, and the empty
        // backgroundAssetId to come back as JSON null.
        composition["projectionMode"] = "desconocido";
        composition["backgroundAssetId"] = "";
        composition["pathKeyframes"] = new[] { new { keyframeId = "k1", name = "Inicio", zoom = 1, rotation = 10, height = 2, distance = 5, perspective = 45, targetX = 0, targetY = 1, targetZ = 0, holdDurationSeconds = 1, captionTitle = "T", captionText = "Hola", captionStyle = "Caption", captionTargetNodeId = "", captionSpeechEnabled = false, captionSpeechRate = 1, captionSpeechPitch = 1, captionSpeechVoiceName = "" } };
        composition["timeline"] = new { durationSeconds = 12, clips = new[] { new { clipId = "c1", name = "Texto", clipType = "Narration", startTimeSeconds = 1, durationSeconds = 3, easing = "Linear", poseBoneAdjustments = Array.Empty<object>(), animationSpeed = 1, animationRepeatCount = 1, audioVolume = 0.5, imageOpacity = 1, lightIntensity = 1, lightEffectSpeed = 1, textTitle = "Titulo", textBody = "Érase una vez", textStyle = "Balloon", textSpeechRate = 1, textSpeechMouthCues = Array.Empty<object>(), textSpeechPitch = 1, cameraStart = new { zoom = 1, rotation = 0, height = 2, distance = 4, perspective = 50, targetX = 0, targetY = 1, targetZ = 0 } } }, editorPixelsPerSecond = 80 };
        composition["skySettings"] = new { enabled = true, preset = "Sunset", topColorHex = "#3d7ac9", horizonColorHex = "#bfe0f5", sunEnabled = true, sunElevationDeg = 35, sunAzimuthDeg = 140, sunColorHex = "#fff4d6", cloudsEnabled = true, cloudCoverage = 0.8, cloudSpeed = 0.5, starsEnabled = false, starDensity = 0.5, affectLighting = true };
        composition["lightingSettings"] = new { ambientIntensity = 0.4, hemisphereIntensity = 0.6, directionalIntensity = 1.2, exposure = 1.1 };
        composition["runtimeVariables"] = new[] { new { key = "puntos", type = "Number", numberValue = 3 } };
        composition["runtimeScripts"] = new[] { new { scriptId = "s1", name = "Sumar", isEnabled = true, trigger = "", targetSensorId = "sensor", actions = new[] { new { type = "", variableKey = "puntos", numberValue = 4 } } } };
        // The whole composition is sent at once, and scene.changed must follow before saving.
        Changed(page, "scene.composition.update", new { p.projectId, p.pageId, p.panelId, composition });
        SaveAndReopen(page, p);

        var saved = ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("composition");
        Assert.Equal(1.1f, saved.GetProperty("lightingSettings").GetProperty("exposure").GetSingle());
        Assert.Equal("Sumar", saved.GetProperty("runtimeScripts")[0].GetProperty("name").GetString());
        var back = page.Request("scene.inspector.get", new { p.projectId, p.pageId, p.panelId, nodeIds = Array.Empty<string>() }).Payload.GetProperty("composition");
        // 1.4 is not exact as a float. It is compared as the float 1.4f after reading the JSON
        // number with GetSingle.
        Assert.Equal(1.4f, back.GetProperty("zoom").GetSingle());
        Assert.Equal("Perspective", back.GetProperty("projectionMode").GetString());
        Assert.Equal(JsonValueKind.Null, back.GetProperty("backgroundAssetId").ValueKind);
        Assert.Equal("Caption", back.GetProperty("pathKeyframes")[0].GetProperty("captionStyle").GetString());
        var clip = Assert.Single(back.GetProperty("timeline").GetProperty("clips").EnumerateArray());
        Assert.Equal("Érase una vez", clip.GetProperty("textBody").GetString());
        Assert.Equal(4f, clip.GetProperty("cameraStart").GetProperty("distance").GetSingle());
        Assert.Equal(0.8f, back.GetProperty("skySettings").GetProperty("cloudCoverage").GetSingle());
        Assert.Equal(0.4f, back.GetProperty("lightingSettings").GetProperty("ambientIntensity").GetSingle());
        Assert.Equal(3, back.GetProperty("runtimeVariables")[0].GetProperty("numberValue").GetDouble());
    }

    [Fact]
    public void CharacterPoseExpressionAnimationAndCustomExpressionsAreKept()
    {
        using var page = PageSession.Start();
        // The three placeholder files give the catalog a character, a pose and an animation, keyed
        // heroe, saludo and baile.
        var p = CreateProject(page, "Characters/heroe.vrm", "Poses/saludo.json", "Animations/baile.vrma");
        var assets = Catalog(page, p);
        var hero = Created(page, "asset.insert", new { p.projectId, p.pageId, p.panelId, assetId = assets["heroe"], assetType = "Model3D", transform = Identity });

        Changed(page, "scene.character.pose.apply", new { p.projectId, p.pageId, p.panelId, characterNodeId = hero, poseId = assets["saludo"] });
        Changed(page, "scene.character.pose-adjustments.update", new { p.projectId, p.pageId, p.panelId, characterNodeId = hero, adjustments = new[] { new { boneName = "head", rotationX = 10, rotationY = 0, rotationZ = 5 } } });
        Changed(page, "scene.character.expression.apply", new { p.projectId, p.pageId, p.panelId, characterNodeId = hero, expressionKey = "happy", blendWeight = 0.7 });
        // Unlike the other edits, the animation request is checked with Ok only and does not wait
        // for scene.changed.
        Ok(page.Request("scene.character.animation.apply", new { p.projectId, p.pageId, p.panelId, characterNodeId = hero, animationAssetId = assets["baile"], normalizedTime = 0.25, animationRepeatCount = 2, isPlaying = true }));
        // Saving a pose creates a new asset. Its id must appear in the catalog after the project
        // is reopened.
        var pose = Ok(page.Request("scene.character.pose-asset.save", new { p.projectId, displayName = "Pose nueva", poseJson = "{\"bones\":[]}" })).GetProperty("assetId").GetString();
        Changed(page, "scene.node.custom-expressions.update", new { p.projectId, p.pageId, p.panelId, nodeId = hero, customExpressions = new[] { new { name = "guiño", morphTargetWeights = new Dictionary<string, float> { ["blink_L"] = 1 } } } });
        // Global custom expressions belong to the project, not a node. They are read back through
        // project.global-custom-expressions.get.
        Ok(page.Request("project.global-custom-expressions.update", new { p.projectId, customExpressions = new[] { new { name = "sorpresa", morphTargetWeights = new Dictionary<string, float> { ["mouth_O"] = 0.8f } } } }));
        SaveAndReopen(page, p);

        Assert.Contains(pose, Catalog(page, p).Values);
        var saved = ReadJson(p.path, "Pages", "page001", "scene001.scene.json").GetProperty("nodes").EnumerateArray().Single(n => n.GetProperty("nodeId").GetString() == hero);
        Assert.Equal(assets["saludo"], saved.GetProperty("poseAssetId").GetString());
        var node = Inspect(page, p, hero)[hero];
        Assert.Equal("happy", node.GetProperty("expressionKey").GetString());
        Assert.Equal(assets["baile"], node.GetProperty("animationAssetId").GetString());
        Assert.Equal(0.25f, node.GetProperty("animationNormalizedTime").GetSingle());
        Assert.Equal("head", node.GetProperty("poseBoneAdjustments")[0].GetProperty("boneName").GetString());
        Assert.Equal("guiño", node.GetProperty("customExpressions")[0].GetProperty("name").GetString());
        var global = page.Request("project.global-custom-expressions.get", new { p.projectId }).Payload.GetProperty("customExpressions");
        Assert.Equal(0.8f, global[0].GetProperty("morphTargetWeights").GetProperty("mouth_O").GetSingle());
    }

    /// <summary>
    /// Base64 PNG data sent as the panel snapshot, with snapshotWidth and snapshotHeight of 1.
    /// </summary>
    private const string OnePixelPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

    /// <summary>
    /// A two-waypoint path with an empty pathId. The program saves it as "path-" followed by the
    /// owner's id, and the name Ruta is checked after reopening.
    /// </summary>
    private static readonly object TwoPointPath = new { pathId = "", name = "Ruta", waypoints = new[] { new { x = 0, y = 0, z = 0 }, new { x = 5, y = 0, z = 0 } }, isClosed = false, interpolation = "Linear", alignMode = "Tangent", alignTargetNodeId = "" };

    /// <summary>
    /// The projectId is taken from the project.opened event matched to the create request. Each
    /// asset file is written as "{}" under Assets in its subfolder, which is created first. The
    /// first page and that page's first panel are read from project.structure.get after the files
    /// are in place.
    /// </summary>
    private (string projectId, string pageId, string panelId, string path) CreateProject(PageSession page, params string[] assetFiles)
    {
        var created = page.Request("project.create.direct", new { name = "Escena", destinationDirectory = _root });
        var projectId = page.WaitFor("project.opened", created.CorrelationId).Payload.GetProperty("projectId").GetString()!;
        var path = created.Payload.GetProperty("projectPath").GetString()!;
        foreach (var file in assetFiles)
        {
            Directory.CreateDirectory(Path.Combine(path, "Assets", Path.GetDirectoryName(file)!));
            File.WriteAllText(Path.Combine(path, "Assets", file), "{}");
        }

        var first = page.Request("project.structure.get", new { projectId }).Payload.GetProperty("pages")[0];
        return (projectId, first.GetProperty("pageId").GetString()!, first.GetProperty("panels")[0].GetProperty("panelId").GetString()!, path);
    }

    /// <summary>
    /// Maps each catalog item's display name to its asset id. Two assets with the same display name
    /// would make ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> Catalog(PageSession page, (string projectId, string pageId, string panelId, string path) p) =>
        page.Request("assets.catalog.get", new { p.projectId }).Payload.GetProperty("items").EnumerateArray()
            .ToDictionary(item => item.GetProperty("displayName").GetString()!, item => item.GetProperty("assetId").GetString()!);

    /// <summary>
    /// The raw reply line is the assertion message, so a failed request shows what the program
    /// answered.
    /// </summary>
    private static JsonElement Ok(PageMessage reply)
    {
        Assert.True(reply.Kind == "Response", reply.Line);
        return reply.Payload;
    }

    // A request answered with a response and followed by scene.changed.
    private static JsonElement Changed(PageSession page, string name, object payload)
    {
        // Ok is checked before waiting, so an error reply fails at once instead of waiting out the
        // timeout for a scene.changed that never comes.
        var reply = page.Request(name, payload);
        Ok(reply);
        page.WaitFor("scene.changed", reply.CorrelationId);
        return reply.Payload;
    }

    // A request that adds a node: the page learns the node id from scene.selection.changed.
    private static string Created(PageSession page, string name, object payload)
    {
        // The direct reply is not read. Both events are matched by the sent id, scene.changed
        // first, and the new node is the first id in the selection.
        var id = page.Send(name, payload);
        page.WaitFor("scene.changed", id);
        return page.WaitFor("scene.selection.changed", id).Payload.GetProperty("nodeIds")[0].GetString()!;
    }

    private static void SaveAndReopen(PageSession page, (string projectId, string pageId, string panelId, string path) p)
    {
        // Reopening reloads the project from the files just written, so later inspector reads show
        // saved state rather than memory.
        Ok(page.Request("project.save", new { p.projectId }));
        Ok(page.Request("project.open", new { projectPath = p.path }));
    }

    /// <summary>
    /// Asks the inspector with an empty nodeIds list, keeps only the nodes whose ids were passed
    /// here, and keys them by nodeId.
    /// </summary>
    private static Dictionary<string, JsonElement> Inspect(PageSession page, (string projectId, string pageId, string panelId, string path) p, params string[] nodeIds) =>
        page.Request("scene.inspector.get", new { p.projectId, p.pageId, p.panelId, nodeIds = Array.Empty<string>() }).Payload.GetProperty("nodes").EnumerateArray()
            .Where(node => nodeIds.Contains(node.GetProperty("nodeId").GetString()))
            .ToDictionary(node => node.GetProperty("nodeId").GetString()!);

    /// <summary>
    /// The path segments are joined with Path.Combine, and the file's root element is returned.
    /// </summary>
    private static JsonElement ReadJson(params string[] path) => JsonDocument.Parse(File.ReadAllText(Path.Combine(path))).RootElement;
}
