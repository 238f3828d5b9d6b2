/*
 * These are end-to-end tests of scene templates, driven through a PageSession request channel and
 * directly through SceneTemplatePackageService and ProceduralEngine. Templates are saved into a
 * per-test global library, loaded onto other pages, exported to and imported from zip files, and
 * rebuilt as packages with their asset files. Each test gets a fresh temporary root, and the
 * app-data environment variable is pointed at a named folder under it before a session starts.
 * Dispose restores that variable and deletes the root. WriteGlb builds the minimal binary glTF
 * files that the asset discovery and packaging code read.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using MeldeTro.Infrastructure.Assets;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.McpSceneArchitect.Catalog;
using MeldeTro.McpSceneArchitect.Procedural;

namespace MeldeTro.Tests;

/// <summary>
/// The environment variable set below is process-wide, so these tests rely on the shared xUnit
/// collection to run one at a time with the other tests that touch it.
/// </summary>
[Collection(PageSession.Collection)]
public sealed class TemplateTests : IDisposable
{
    private const string FloorAsset = "Medieval Floor Brick";
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own GUID-named folder and
    /// no files leak between tests.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-template-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured before any test changes it, so Dispose can put back the value the process started
    /// with, including null.
    /// </summary>
    private readonly string? _appData = Environment.GetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY");

    public TemplateTests() => Directory.CreateDirectory(_root);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY", _appData);
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public void TemplateIsSavedInTheGlobalLibraryAndLoadedIntoAnotherPage()
    {
        // The floor asset is written into the global library before the session starts, so the
        // procedural bridge can place it.
        using var page = StartWithGlobalLibrary("biblioteca", withFloorAsset: true);
        var project = CreateProjectWithGeneratedScene(page);

        // The base64 thumbnail is expected to be stored as a .thumb.png beside the package zip.
        var saved = page.Request("scene.template.save", new { project.ProjectId, project.PageId, project.PanelId, templateName = "Puente", thumbnailBase64Png = "iVBORw0KGgo=" });

        Assert.True(saved.Payload.GetProperty("success").GetBoolean());
        var scenes = Path.Combine(LibraryRoot("biblioteca"), "Assets", "Scenes");
        var package = Assert.Single(Directory.GetFiles(scenes, "*.zip"));
        Assert.Single(Directory.GetFiles(scenes, "*.thumb.png"));
        // The display name is stored in a sidecar file named after the zip plus ".asset.json", not
        // only inside the package.
        Assert.Contains("\"displayName\":\"Puente\"", File.ReadAllText(package + ".asset.json"));

        page.Request("project.page.add", new { project.ProjectId, title = "Pagina 2" });
        // After the add, the new page is the second entry in the project structure.
        var secondPageId = page.Request("project.structure.get", new { project.ProjectId }).Payload.GetProperty("pages")[1].GetProperty("pageId").GetString();
        var loaded = page.Request("scene.template.load", new { assetId = saved.Payload.GetProperty("assetId").GetString(), targetPageId = secondPageId });

        Assert.True(loaded.Payload.GetProperty("success").GetBoolean());
        // Loading creates a new panel on the target page, and its panelId is returned. Equal Prop
        // counts show the whole scene was copied across.
        Assert.Equal(
            PropCount(page, project.ProjectId, project.PageId, project.PanelId),
            PropCount(page, project.ProjectId, secondPageId!, loaded.Payload.GetProperty("panelId").GetString()!));
        // An unknown asset id is answered with a message, and the test only checks that it
        // contains this text.
        Assert.Contains("no existe", page.Request("scene.template.load", new { assetId = Guid.NewGuid().ToString(), targetPageId = secondPageId }).Payload.GetProperty("message").GetString());
    }

    [Fact]
    public void ExportedTemplateZipHoldsSceneAndAssetsAndImportsIntoAFreshLibrary()
    {
        var zipPath = Path.Combine(_root, "puente.zip");
        using (var page = StartWithGlobalLibrary("origen", withFloorAsset: true))
        {
            var project = CreateProjectWithGeneratedScene(page);
            var assetId = page.Request("scene.template.save", new { project.ProjectId, project.PageId, project.PanelId, templateName = "Puente" }).Payload.GetProperty("assetId").GetString();

            // The answer is set up before the request so that the file prompt raised by the export
            // receives zipPath. The filePath assertion confirms it was used.
            var answered = DialogAnswer.Next(zipPath);
            var exported = page.Request("scene.template.export.zip", new { assetId });
            answered.Wait(PageSession.Timeout);

            Assert.Equal(zipPath, exported.Payload.GetProperty("filePath").GetString());
        }

        using (var archive = ZipFile.OpenRead(zipPath))
        {
            var entries = archive.Entries.Select(entry => entry.FullName).ToList();
            Assert.Contains("scene.json", entries);
            Assert.Contains("manifest.json", entries);
            // Asset files are stored under "assets/project/" followed by their path relative to
            // the project.
            Assert.Contains($"assets/project/Assets/Props/{FloorAsset}.glb", entries);
        }

        // This library has no floor asset, so any .glb found in the project later can only have
        // come from the imported zip.
        using (var page = StartWithGlobalLibrary("destino", withFloorAsset: false))
        {
            var answered = DialogAnswer.Next(zipPath);
            var imported = page.Request("scene.template.import.zip", new { });
            answered.Wait(PageSession.Timeout);

            Assert.Equal("Puente", imported.Payload.GetProperty("displayName").GetString());
            Assert.Single(Directory.GetFiles(Path.Combine(LibraryRoot("destino"), "Assets", "Scenes"), "*.zip"));
            var project = CreateProject(page, "Destino");
            var loaded = page.Request("scene.template.load", new { assetId = imported.Payload.GetProperty("assetId").GetString(), targetPageId = project.PageId });

            Assert.True(PropCount(page, project.ProjectId, project.PageId, loaded.Payload.GetProperty("panelId").GetString()!) > 0);
            // Loading the template copies the referenced asset into the target project's Props
            // folder.
            Assert.True(File.Exists(Path.Combine(project.ProjectPath, "Assets", "Props", FloorAsset + ".glb")));
        }
    }

    [Fact]
    public void PrefabsSurviveReopeningAndInvalidJsonIsRefused()
    {
        using var page = StartWithGlobalLibrary("biblioteca", withFloorAsset: false);
        var project = CreateProject(page, "Prefabs");
        var json = "{\"prefabs\":[{\"name\":\"Torre\"}]}";

        Assert.True(page.Request("project.prefabs.save", new { project.ProjectId, json }).Payload.GetProperty("ok").GetBoolean());
        // Malformed JSON is rejected with an Error reply and must not overwrite the valid prefabs
        // saved just before.
        Assert.Equal("Error", page.Request("project.prefabs.save", new { project.ProjectId, json = "{torre" }).Kind);
        var opened = page.Request("project.open", new { project.ProjectPath });
        // Reopening gives the project a new id, which is read from the project.opened event that
        // matches the request's correlation id.
        var projectId = page.WaitFor("project.opened", opened.CorrelationId).Payload.GetProperty("projectId").GetString();

        // The stored text comes back exactly, so the prefabs survive reopening unchanged.
        Assert.Equal(json, page.Request("project.prefabs.load", new { projectId }).Payload.GetProperty("json").GetString());
    }

    [Fact]
    public void ProceduralTemplatesAreListedPreviewedAndGeneratedFromTheGlobalLibrary()
    {
        using var page = StartWithGlobalLibrary("biblioteca", withFloorAsset: true);
        var project = CreateProject(page, "Procedural");
        // A texture is placed in the library beside the prop to show that the catalog lists only
        // the .glb below.
        var textures = Directory.CreateDirectory(Path.Combine(LibraryRoot("biblioteca"), "Assets", "Backgrounds", "QuaterniusMedieval")).FullName;
        File.WriteAllBytes(Path.Combine(textures, "T_Brick_Normal.png"), AssetTests.Png);
        var global = page.Request("global.assets.catalog.get", new { }).Payload.GetProperty("items").EnumerateArray().Select(item => item.GetProperty("primaryFilePath").GetString());
        Assert.Equal(new[] { $"Assets/Props/QuaterniusMedieval/{FloorAsset}.glb" }, global);

        var templates = page.Request("scene.procedural.list", new { }).Payload.GetProperty("templates").EnumerateArray().Select(t => t.GetProperty("id").GetString()).ToList();
        var preview = page.Request("scene.procedural.preview", new { templateId = "bridge_crossing" });
        var unknown = page.Request("scene.procedural.preview", new { templateId = "castillo_volador" });

        Assert.Contains("bridge_crossing", templates);
        // The preview reports its own node count, and it must match the length of its node array.
        Assert.Equal(preview.Payload.GetProperty("nodes").GetArrayLength(), preview.Payload.GetProperty("count").GetInt32());
        Assert.Equal(0, PropCount(page, project.ProjectId, project.PageId, project.PanelId));
        // Previewing changes nothing: no props are added to the panel and no Props folder is
        // created in the project.
        Assert.False(Directory.Exists(Path.Combine(project.ProjectPath, "Assets", "Props")));
        Assert.Equal("Error", unknown.Kind);
        Assert.Contains("Unknown template: castillo_volador", unknown.Payload.GetProperty("message").GetString());

        var generated = page.Request("scene.procedural.generate", new { project.ProjectId, project.PageId, project.PanelId, templateId = "bridge_crossing" });
        Assert.Equal("procedural-generated", page.WaitFor("scene.changed", generated.CorrelationId).Payload.GetProperty("changeType").GetString());
        var props = PropCount(page, project.ProjectId, project.PageId, project.PanelId);
        // The generate count exceeds the Prop nodes by two. For example, 10 props would give a
        // count of 12, so two generated nodes are of another type.
        Assert.Equal(props + 2, generated.Payload.GetProperty("count").GetInt32());
        Assert.True(File.Exists(Path.Combine(project.ProjectPath, "Assets", "Props", FloorAsset + ".glb")));

        page.Request("project.save", new { project.ProjectId });
        var opened = page.Request("project.open", new { project.ProjectPath });
        var projectId = page.WaitFor("project.opened", opened.CorrelationId).Payload.GetProperty("projectId").GetString()!;
        // Only projectId changes on reopening. The old page and panel ids are reused, so they must
        // survive the save.
        Assert.Equal(props, PropCount(page, projectId, project.PageId, project.PanelId));
    }

    [Fact]
    public void PackageHoldsSceneManifestAndReferencedAssetsAndListsMissingOnes()
    {
        var projectRoot = Path.Combine(_root, "proyecto");
        WriteGlb(Path.Combine(projectRoot, "Assets", "Props", FloorAsset + ".glb"));
        var asset = Assert.Single(FilesystemAssetCatalogDiscovery.Discover(projectRoot));
        var missingId = Guid.NewGuid().ToString();
        // One node references a real asset through assetId and another references an unknown GUID
        // through poseAssetId. The missing one must be found even under the second field name.
        var sceneJson = $"{{\"nodes\":[{{\"assetId\":\"{asset.AssetId}\"}},{{\"poseAssetId\":\"{missingId}\"}}]}}";
        var zipPath = Path.Combine(_root, "escena.zip");

        // The three bytes become thumbnail.png, the floor asset is supplied as the only project
        // asset, and no global assets are given.
        SceneTemplatePackageService.BuildPackage(sceneJson, "Escena", [1, 2, 3], projectRoot, [asset], Path.Combine(_root, "global"), [], zipPath);

        using (var archive = ZipFile.OpenRead(zipPath))
        {
            // The exact order of entries is checked: scene first, then thumbnail, then asset
            // files, with the manifest written last.
            Assert.Equal(
                new[] { "scene.json", "thumbnail.png", $"assets/project/Assets/Props/{FloorAsset}.glb", "manifest.json" },
                archive.Entries.Select(entry => entry.FullName));
            using var manifest = JsonDocument.Parse(new StreamReader(archive.GetEntry("manifest.json")!.Open(), Encoding.UTF8).ReadToEnd());
            Assert.Equal(missingId, manifest.RootElement.GetProperty("missingAssetIds")[0].GetString());
        }

        Assert.True(SceneTemplatePackageService.IsScenePackage(zipPath));
        var withoutManifest = Path.Combine(_root, "sin-manifest.zip");
        using (var archive = ZipFile.Open(withoutManifest, ZipArchiveMode.Create))
        {
            archive.CreateEntry("scene.json");
        }

        // A zip without manifest.json is not recognised as a package, even when it contains
        // scene.json.
        Assert.False(SceneTemplatePackageService.IsScenePackage(withoutManifest));
    }

    [Fact]
    public void InstallingBesideADifferentFileOfTheSameNameRenamesItAndRemapsTheScene()
    {
        var source = Path.Combine(_root, "origen");
        WriteGlb(Path.Combine(source, "Assets", "Props", FloorAsset + ".glb"));
        var asset = Assert.Single(FilesystemAssetCatalogDiscovery.Discover(source));
        var zipPath = Path.Combine(_root, "escena.zip");
        // The same folder serves as both project and global root, and no thumbnail is passed.
        SceneTemplatePackageService.BuildPackage($"{{\"assetId\":\"{asset.AssetId}\"}}", "Escena", null, source, [asset], source, [], zipPath);
        var target = Path.Combine(_root, "destino");
        Directory.CreateDirectory(Path.Combine(target, "Assets", "Props"));
        // The target already holds a file with the same name but different content, which forces
        // the install to choose a new name.
        File.WriteAllText(Path.Combine(target, "Assets", "Props", FloorAsset + ".glb"), "otro");

        var result = SceneTemplatePackageService.InstallPackage(zipPath, target, Path.Combine(_root, "global"));

        Assert.Equal(1, result.RenamedAssetCount);
        Assert.True(File.Exists(Path.Combine(target, "Assets", "Props", FloorAsset + "-2.glb")));
        // Asset ids are derived from relative paths, so the scene JSON must be rewritten to the id
        // of the renamed "-2" file.
        var remapped = FilesystemAssetCatalogDiscovery.CreateDeterministicAssetId(Path.Combine("Assets", "Props", FloorAsset + "-2.glb")).ToString();
        Assert.Contains(remapped, result.SceneJson);

        // A glTF renamed beside another one gets its own buffer file, and points at it.
        File.WriteAllText(Path.Combine(source, "Assets", "Props", "puente.gltf"), "{\"asset\":{\"version\":\"2.0\"},\"buffers\":[{\"byteLength\":4,\"uri\":\"puente.bin\"}]}");
        File.WriteAllText(Path.Combine(source, "Assets", "Props", "puente.bin"), "nuev");
        var bridge = Assert.Single(FilesystemAssetCatalogDiscovery.Discover(source), item => item.DisplayName == "puente");
        SceneTemplatePackageService.BuildPackage($"{{\"assetId\":\"{bridge.AssetId}\"}}", "Puente", null, source, [bridge], source, [], zipPath);
        // The trailing spaces make the target's glTF differ from the packaged one, and its buffer
        // holds other bytes.
        File.WriteAllText(Path.Combine(target, "Assets", "Props", "puente.gltf"), "{\"asset\":{\"version\":\"2.0\"},\"buffers\":[{\"byteLength\":4,\"uri\":\"puente.bin\"}]}  ");
        File.WriteAllText(Path.Combine(target, "Assets", "Props", "puente.bin"), "viej");

        SceneTemplatePackageService.InstallPackage(zipPath, target, Path.Combine(_root, "global"));

        Assert.Equal("viej", File.ReadAllText(Path.Combine(target, "Assets", "Props", "puente.bin")));
        Assert.Equal("nuev", File.ReadAllText(Path.Combine(target, "Assets", "Props", "puente-2.bin")));
        // The existing buffer is left untouched, the new one is saved as puente-2.bin, and the
        // renamed glTF's buffer uri is rewritten to point at it.
        Assert.Equal(["puente-2.bin"], BootstrapAssetImportService.EnumerateGltfResourcePathsForTesting(Path.Combine(target, "Assets", "Props", "puente-2.gltf")));
    }

    [Fact]
    public void ScatterKeepsExclusionZonesClearAndStopsAtItsCount()
    {
        // The catalog scans the empty test root, so the structure below is expanded without any
        // real library assets.
        var engine = new ProceduralEngine(new AssetCatalogCache(new GlobalLibraryScanner(_root)));

        // Twelve trees are scattered over the square from -10 to 10 with a circular exclusion of
        // radius 4 at the origin. A node at (3, 3) lies about 4.24 from the origin and passes,
        // while one at (2, 3), about 3.61 away, would fail.
        var nodes = engine.ExpandStructures(
        [
            new StructureDefinition("scatter", "Bosque", -10, -10, 10, 10, Count: 12, MinSpacing: 1.5, AssetSet: ["Arbol"], Exclusions: [new ExclusionZone(0, 0, 4)]),
        ]);

        Assert.Equal(12, nodes.Count);
        Assert.All(nodes, node =>
        {
            Assert.True(Math.Sqrt(node.PosX * node.PosX + node.PosZ * node.PosZ) >= 4);
            Assert.InRange(node.ScaleX, 0.8, 1.2);
        });
    }

    private PageSession StartWithGlobalLibrary(string name, bool withFloorAsset)
    {
        // The variable must be set before Start so that the new session uses "<root>/<name>" as
        // its app data. LibraryRoot then finds its GlobalLibrary folder.
        Environment.SetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY", Path.Combine(_root, name));
        if (withFloorAsset)
        {
            WriteGlb(Path.Combine(LibraryRoot(name), "Assets", "Props", "QuaterniusMedieval", FloorAsset + ".glb"));
        }

        return PageSession.Start();
    }

    private string LibraryRoot(string name) => Path.Combine(_root, name, "GlobalLibrary");

    /// <summary>
    /// Returns the new project's id and path, together with the ids of its first page and that
    /// page's first panel.
    /// </summary>
    private (string ProjectId, string ProjectPath, string PageId, string PanelId) CreateProject(PageSession page, string name)
    {
        var created = page.Request("project.create.direct", new { name, destinationDirectory = _root }).Payload;
        var projectId = created.GetProperty("projectId").GetString()!;
        var firstPage = page.Request("project.structure.get", new { projectId }).Payload.GetProperty("pages")[0];
        return (projectId, created.GetProperty("projectPath").GetString()!, firstPage.GetProperty("pageId").GetString()!, firstPage.GetProperty("panels")[0].GetProperty("panelId").GetString()!);
    }

    private (string ProjectId, string ProjectPath, string PageId, string PanelId) CreateProjectWithGeneratedScene(PageSession page)
    {
        var project = CreateProject(page, "Plantillas");
        page.Request("scene.procedural.generate", new { project.ProjectId, project.PageId, project.PanelId, templateId = "bridge_crossing" });
        return project;
    }

    /// <summary>
    /// Counts only the returned nodes whose nodeType is "Prop", so nodes of any other type do not
    /// affect the totals compared above.
    /// </summary>
    private static int PropCount(PageSession page, string projectId, string pageId, string panelId) =>
        page.Request("scene.inspector.get", new { projectId, pageId, panelId, nodeIds = Array.Empty<string>() })
            .Payload.GetProperty("nodes").EnumerateArray().Count(node => node.GetProperty("nodeType").GetString() == "Prop");

    /// <summary>
    /// This helper is internal so that other test classes can also use it. The default text is a
    /// minimal glTF document with one scene containing one node.
    /// </summary>
    internal static void WriteGlb(string path, string text = "{\"asset\":{\"version\":\"2.0\"},\"scenes\":[{\"nodes\":[0]}],\"scene\":0,\"nodes\":[{\"name\":\"n\"}]}")
    {
        // The JSON chunk must be a multiple of four bytes, so it is padded with spaces. For
        // example, a length of 70 becomes (73 / 4) * 4 = 72.
        var json = Encoding.ASCII.GetBytes(text.PadRight((text.Length + 3) / 4 * 4));
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var writer = new BinaryWriter(File.Create(path));
        // The binary glTF header is written as a magic word, version 2, and the total length. The
        // total is the 12-byte header plus the 8-byte chunk header plus the JSON, followed by the
        // chunk's length and type.
        writer.Write(0x46546C67);
        writer.Write(2);
        writer.Write(12 + 8 + json.Length);
        writer.Write(json.Length);
        writer.Write(0x4E4F534A);
        writer.Write(json);
    }
}
