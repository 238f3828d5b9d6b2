/*
 * Checks domain rules without the running program. A node id's text parses back to an equal id.
 * Cloning a scene gives fresh ids and rewrites every reference to them. Tower expansion sizes the
 * roof and ignores unknown structure types.
 */
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;
using MeldeTro.McpSceneArchitect.Catalog;
using MeldeTro.McpSceneArchitect.Procedural;

namespace MeldeTro.Tests;

public sealed class DomainRulesTests
{
    [Fact]
    public void IdTextRoundTripsThroughGuidParse()
    {
        var id = SceneNodeId.New();

        // The id's text must be a form that Guid.Parse accepts, and wrapping the parsed value
        // again must give an equal id.
        var parsed = new SceneNodeId(Guid.Parse(id.ToString()));

        Assert.Equal(id, parsed);
    }

    [Fact]
    public void CloneGivesNewNodeIdsAndRemapsSelectionPathScriptAndPlayerTargets()
    {
        var scene = PanelScene.CreateDefault(PanelId.New(), SceneId.New(), "Escena");
        var target = new SceneNode(SceneNodeId.New(), "Objetivo", SceneNodeKind.Prop, Transform3D.Identity);
        var path = new ObjectPath("path-1", "Ruta", [Vector3Value.Zero, Vector3Value.One], alignTargetNodeId: target.Id.ToString());
        var mover = new SceneNode(SceneNodeId.New(), "Movil", SceneNodeKind.Prop, Transform3D.Identity, objectPath: path);
        scene.AddNode(target);
        scene.AddNode(mover);
        scene.SelectNodes([target.Id]);
        var targetId = target.Id.ToString();
        // The target is referenced from five places here: the script owner, the action target, the
        // action parent, the player spawn and the player visual. It is also the path's align
        // target and the current selection, so the clone has to remap every one of them.
        scene.UpdateComposition(new SceneComposition(1, 0, 1.6f, 5, 50,
            runtimeScripts: [new RuntimeScriptDefinition("s1", "Guion", true, default, actions: [new RuntimeScriptAction(default, targetNodeId: targetId, parentNodeId: targetId)], ownerNodeId: targetId)],
            explorationSettings: new ExplorationSettings(player: new PlayerDefinition(spawnNodeId: targetId, visualNodeId: targetId))));

        var clone = scene.CloneWithNewIds(displayName: "Copia");

        var clonedTarget = clone.Nodes.Single(n => n.Name == "Objetivo");
        var clonedMover = clone.Nodes.Single(n => n.Name == "Movil");
        Assert.Equal("Copia", clone.DisplayName);
        // The clone gets a new panel id as well as new node ids.
        Assert.NotEqual(scene.PanelId, clone.PanelId);
        Assert.DoesNotContain(clone.Nodes, n => n.Id == target.Id || n.Id == mover.Id);
        // The selection is carried over to the new id, not cleared.
        Assert.Equal([clonedTarget.Id], clone.SelectedNodeIds);
        Assert.Equal(clonedTarget.Id.ToString(), clonedMover.ObjectPath!.AlignTargetNodeId);
        var script = Assert.Single(clone.Composition.RuntimeScripts);
        var action = Assert.Single(script.Actions);
        var player = clone.Composition.ExplorationSettings.Player;
        Assert.All(new[] { script.OwnerNodeId, action.TargetNodeId, action.ParentNodeId, player.SpawnNodeId, player.VisualNodeId }, id => Assert.Equal(clonedTarget.Id.ToString(), id));
    }

    [Fact]
    public void TowerExpansionSizesTheRoofFromTheRadius()
    {
        // The scanner points at the temp folder, and its contents do not matter for these
        // structure types.
        var engine = new ProceduralEngine(new AssetCatalogCache(new GlobalLibraryScanner(Path.GetTempPath())));

        var nodes = engine.ExpandStructures(
        [
            new StructureDefinition("tower", "Torre", 0, 0, 0, 0, Height: 2, Radius: 3),
            new StructureDefinition("unknown", "Nada", 0, 0, 1, 1),
        ]);

        var roof = Assert.Single(nodes, n => n.Name == "Torre_Roof");
        // With Height 2 and Radius 3, the roof's ScaleX comes out as 1.0, compared to three
        // decimals.
        Assert.Equal(1.0, roof.ScaleX, 3);
        // Every node name starts with "Torre", so the unknown structure type produces no nodes.
        Assert.All(nodes, n => Assert.StartsWith("Torre", n.Name));
    }
}
