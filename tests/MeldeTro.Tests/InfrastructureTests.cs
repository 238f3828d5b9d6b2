/*
 * Exercises the editor facade and the project store directly, without the page host. A project is
 * created and edited through BootstrapEditorSessionFacade, saved, and reopened with a second
 * facade instance, so what comes back was read from the folder on disk. Asset import is checked
 * for the optimized copy and for renamed buffers. The tests also cover the trimmed project name,
 * refusal of a folder without a manifest, and fallbacks for bad values in a scene file. The
 * constructor points MELDETRO_APP_DATA_DIRECTORY at a folder under the per-test temp root, and
 * Dispose deletes the root and everything under it.
 */
using MeldeTro.Application.Editor;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Scenes;
using MeldeTro.Infrastructure.Editor;

namespace MeldeTro.Tests;

/// <summary>
/// Unlike the page tests, this class has no collection attribute, so xUnit may run it alongside
/// other classes.
/// </summary>
public sealed class InfrastructureTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-infra-tests-" + Guid.NewGuid().ToString("N"));

    public InfrastructureTests()
    {
        Directory.CreateDirectory(_root);
        // The variable is set for the whole process, before any facade in the test is created.
        Environment.SetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY", Path.Combine(_root, "appdata"));
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// The test expects a new project to start with one page titled Pagina 1. The page added here
    /// comes second. The project folder takes the project name, so it opens from _root/Comic Uno.
    /// </summary>
    [Fact]
    public async Task ProjectSavedInAFolderOpensWithItsPagesPanelAndMovedNode()
    {
        IEditorSessionFacade facade = new BootstrapEditorSessionFacade();
        var project = await facade.CreateProjectAsync("Comic Uno", "Ana", _root);
        var pageId = await facade.AddPageAsync(project.ProjectId, "Segunda");
        var panelId = await facade.AddPanelAsync(project.ProjectId, pageId, "Puerto");
        var nodeId = await facade.InsertNodeAsync(project.ProjectId, pageId, panelId,
            new SceneNodeInsertDocument("Light", "Farol", Transform(0f, 0f, 0f)));
        // The node is inserted at the origin and then moved to (1.5, 2, -3). The reopened
        // inspector must return the moved position, not the inserted one.
        await facade.UpdateNodeTransformAsync(project.ProjectId, pageId, panelId, nodeId, Transform(1.5f, 2f, -3f));
        await facade.UpdateAvatarConfigJsonAsync(project.ProjectId, "{\"version\":2,\"sections\":[]}");
        await facade.SaveProjectAsync(project.ProjectId);

        // A separate facade instance holds no state from the first one, so every value checked
        // after this line was read back from the saved files.
        IEditorSessionFacade reopened = new BootstrapEditorSessionFacade();
        var opened = await reopened.OpenProjectAsync(Path.Combine(_root, "Comic Uno"));
        Assert.Equal(project.ProjectId, opened.ProjectId);
        Assert.Equal(["Pagina 1", "Segunda"], opened.Pages.Select(page => page.Title));
        Assert.Equal("Puerto", Assert.Single(opened.Pages[1].Panels).Title);
        var inspector = await reopened.GetSceneInspectorAsync(project.ProjectId, pageId, panelId, [nodeId]);
        var node = Assert.Single(inspector.Nodes, candidate => candidate.NodeId == nodeId);
        Assert.Equal("Farol", node.Name);
        Assert.Equal((1.5f, 2f, -3f), (node.Transform.Position.X, node.Transform.Position.Y, node.Transform.Position.Z));
        // The config was written compactly as {"version":2,...}. After the round trip it is
        // expected with a space after the colon, so the stored JSON is written reformatted.
        Assert.Contains("\"version\": 2", await reopened.GetAvatarConfigJsonAsync(project.ProjectId));

        // Opening the project records it among the recent projects under its name, and
        // RemoveRecentProjectAsync takes it out again.
        Assert.Contains(await reopened.GetRecentProjectsAsync(), entry => entry.ProjectId == project.ProjectId && entry.Name == "Comic Uno");
        await reopened.RemoveRecentProjectAsync(project.ProjectId);
        Assert.DoesNotContain(await reopened.GetRecentProjectsAsync(), entry => entry.ProjectId == project.ProjectId);
    }

    [Fact]
    public async Task ImportedGltfPropIsOptimizedByGltfpackAndListedInTheCatalog()
    {
        IEditorSessionFacade facade = new BootstrapEditorSessionFacade();
        var project = await facade.CreateProjectAsync("Props", "Ana", _root);
        var source = Path.Combine(_root, "tri.gltf");
        // A minimal glTF with one mesh whose POSITION accessor reads three VEC3 floats from an
        // external tri.bin. Three points of three floats at four bytes each give the 36 bytes
        // declared for the buffer and buffer view.
        var gltf = "{\"asset\":{\"version\":\"2.0\"},\"scenes\":[{\"nodes\":[0]}],\"scene\":0,\"nodes\":[{\"mesh\":0}],"
            + "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0}}]}],\"buffers\":[{\"byteLength\":36,\"uri\":\"tri.bin\"}],"
            + "\"bufferViews\":[{\"buffer\":0,\"byteLength\":36}],\"accessors\":[{\"bufferView\":0,\"componentType\":5126,"
            + "\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]}]}";
        File.WriteAllText(source, gltf);
        // Nine floats, converted to bytes one after another, give exactly the 36 bytes the glTF
        // declares. They are the triangle (0,0,0), (1,0,0), (0,1,0).
        var firstBuffer = new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }.SelectMany(BitConverter.GetBytes).ToArray();
        File.WriteAllBytes(Path.Combine(_root, "tri.bin"), firstBuffer);

        // The category is given in lower case as props. The catalog paths below show it stored
        // under Assets/Props, next to an optimized copy named with .optimized before the
        // extension.
        var imported = await facade.ImportAssetAsync(project.ProjectId, source, "props");

        var item = Assert.Single(await facade.GetAssetsCatalogAsync(null!, null!, null!), asset => asset.AssetId == imported.AssetId);
        Assert.Equal("Assets/Props/tri.gltf", item.PrimaryFilePath);
        Assert.Equal("Assets/Props/tri.optimized.gltf", item.OptimizedFilePath);
        Assert.True(File.Exists(Path.Combine(project.RootDirectory, "Assets", "Props", "tri.optimized.gltf")));

        // Another model (a GLB) whose buffer file has the same name gets its own copy; the first one keeps its buffer.
        var other = Path.Combine(_root, "otro");
        Directory.CreateDirectory(Path.Combine(other, "textures"));
        // The same three points in a different order, so the two tri.bin files can be told apart
        // by their bytes.
        var secondBuffer = new float[] { 0, 0, 0, 0, 1, 0, 1, 0, 0 }.SelectMany(BitConverter.GetBytes).ToArray();
        File.WriteAllBytes(Path.Combine(other, "tri.bin"), secondBuffer);
        // The GLB uses the same JSON, so it still points at an external tri.bin, which now sits
        // beside the GLB.
        TemplateTests.WriteGlb(Path.Combine(other, "tri.glb"), gltf);

        await facade.ImportAssetAsync(project.ProjectId, Path.Combine(other, "tri.glb"), "props");

        var props = Path.Combine(project.RootDirectory, "Assets", "Props");
        Assert.Equal(firstBuffer, File.ReadAllBytes(Path.Combine(props, "tri.bin")));
        // The second buffer arrives under the free name tri-2.bin, and the imported GLB's resource
        // list is rewritten to point at it.
        Assert.Equal(secondBuffer, File.ReadAllBytes(Path.Combine(props, "tri-2.bin")));
        Assert.Equal(["tri-2.bin"], BootstrapAssetImportService.EnumerateGltfResourcePathsForTesting(Path.Combine(props, "tri.glb")));
        Assert.True(File.Exists(Path.Combine(props, "tri.optimized.glb")));

        // An FBX with a texture of the same name as an earlier one leaves the earlier texture as it was.
        Directory.CreateDirectory(Path.Combine(_root, "textures"));
        // Each FBX has a textures/madera.png beside it with different content. After both imports
        // the project copy must still hold the first file's text.
        File.WriteAllText(Path.Combine(_root, "textures", "madera.png"), "primera");
        File.WriteAllText(Path.Combine(other, "textures", "madera.png"), "segunda");
        File.WriteAllText(Path.Combine(_root, "mesa.fbx"), "fbx");
        File.WriteAllText(Path.Combine(other, "silla.fbx"), "fbx");
        await facade.ImportAssetAsync(project.ProjectId, Path.Combine(_root, "mesa.fbx"), "props");
        await facade.ImportAssetAsync(project.ProjectId, Path.Combine(other, "silla.fbx"), "props");
        Assert.Equal("primera", File.ReadAllText(Path.Combine(props, "textures", "madera.png")));
    }

    [Fact]
    public void RenameWritesTheTrimmedNameIntoTheManifest()
    {
        var created = BootstrapComicProjectStore.Create("Viejo", "Ana", _root);

        // The name given as "  Nuevo " is saved trimmed to "Nuevo", and reopening the folder
        // returns the trimmed name.
        Assert.Equal("Nuevo", BootstrapComicProjectStore.Rename(created.RootDirectory, "  Nuevo "));
        Assert.Equal("Nuevo", BootstrapComicProjectStore.Open(created.RootDirectory).Name);
    }

    [Fact]
    public void FolderWithoutManifestIsRefused()
    {
        // The bare temp root has no meldetro.json, so Open throws FileNotFoundException with the
        // Spanish message checked below.
        var error = Assert.Throws<FileNotFoundException>(() => BootstrapComicProjectStore.Open(_root));
        Assert.Contains("no contiene un proyecto MeldeTro (meldetro.json)", error.Message);
    }

    [Fact]
    public void UnknownNodeKindAndInvalidOptionalIdsFallBackWhenReadingAScene()
    {
        // Each field here has an unusable value: a blank displayName, an unknown kind Dragon, a
        // poseAssetId that is no GUID, and an asset type Nave. The asset reference also has no
        // source package.
        var scene = BootstrapComicProjectStore.DeserializeSceneDefinition(
            "{\"sceneId\":\"" + Guid.NewGuid() + "\",\"displayName\":\" \",\"nodes\":[{\"nodeId\":\"" + Guid.NewGuid()
            + "\",\"name\":\"X\",\"kind\":\"Dragon\",\"poseAssetId\":\"no-guid\",\"assetReference\":{\"assetId\":\"" + Guid.NewGuid()
            + "\",\"assetType\":\"Nave\"}}]}",
            "Titulo");

        // A blank display name is replaced by the fallback title passed as the second argument.
        Assert.Equal("Titulo", scene.DisplayName);
        var node = Assert.Single(scene.Nodes);
        Assert.Equal(SceneNodeKind.Generic, node.Kind);
        Assert.Null(node.PoseAssetId);
        Assert.Equal(MeldeTro.Domain.Assets.AssetType.Unknown, node.AssetReference!.AssetType);
        // An asset reference without a source package gets project.local.
        Assert.Equal("project.local", node.AssetReference.SourcePackageId);
    }

    /// <summary>
    /// Builds a transform at the given position, with the identity rotation (0,0,0,1) and unit
    /// scale.
    /// </summary>
    private static TransformSnapshot Transform(float x, float y, float z) =>
        new(new Vector3Value(x, y, z), new QuaternionValue(0f, 0f, 0f, 1f), new Vector3Value(1f, 1f, 1f));
}
