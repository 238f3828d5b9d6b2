/*
 * Tests asset handling at two levels. One level calls the global library directly on a temporary
 * folder: it checks refused imports, metadata edits, sidecar files and deletion. The other drives
 * the running program through a PageSession with bridge requests: it covers project import,
 * optimization and deletion, global import and add-to-project, and the resources tree. Each class
 * makes a GUID-named temp root and removes it on Dispose. Any request that opens a file dialog is
 * preceded by DialogAnswer.Next and followed by waiting on that answer.
 */
using MeldeTro.Application.Editor;
using MeldeTro.Infrastructure.Assets;

namespace MeldeTro.Tests;

/// <summary>
/// xUnit creates a new instance for each test, so every test gets its own fresh root.
/// </summary>
public sealed class AssetTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-asset-tests-" + Guid.NewGuid().ToString("N"));

    public AssetTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void GlobalLibraryRefusesAFileTypeTheCategoryDoesNotTakeAndKeepsItsCatalog()
    {
        var library = new GlobalModelLibrary(Path.Combine(_root, "library"));
        // A three-byte .txt file is refused under an existing category and under an unknown one,
        // and the catalog stays empty afterwards, so a refused import leaves nothing listed.
        var source = WriteFile("notas.txt", [1, 2, 3]);

        Assert.Throws<InvalidOperationException>(() => library.ImportAsset(source, "Props"));
        Assert.Throws<InvalidOperationException>(() => library.ImportAsset(source, "Desconocida"));

        Assert.Empty(library.GetCatalog());
    }

    [Fact]
    public void GlobalLibraryListsAnImportedImageWithItsSidecarAndEditedMetadata()
    {
        var library = new GlobalModelLibrary(Path.Combine(_root, "library"));

        // The category is given in lower case but the stored path uses "Backgrounds", so the
        // lookup ignores case and the canonical spelling names the folder.
        var imported = library.ImportAsset(WriteFile("cielo.png", Png), "backgrounds");
        // The display name is passed with surrounding spaces and is read back as "Cielo azul", so
        // metadata text is trimmed on update.
        library.UpdateMetadata(imported.AssetId, new AssetMetadataUpdateDocument(" Cielo azul ", "Fondos", "Estudio", true));

        var item = Assert.Single(library.GetCatalog());
        Assert.Equal(imported.AssetId, item.AssetId);
        Assert.Equal("Assets/Backgrounds/cielo.png", item.PrimaryFilePath);
        // The content URL is the library's virtual host followed by the same relative path.
        Assert.Equal("https://global-library.meldetro.local/Assets/Backgrounds/cielo.png", item.ContentUrl);
        Assert.Equal(("Cielo azul", "Fondos", "Estudio", true), (item.DisplayName, item.LibraryType, item.SourceName, item.IsValidated));
        // The sidecar sits beside the asset and is named after it with ".asset.json" appended.
        Assert.True(File.Exists(library.ResolveFilePath("Assets/Backgrounds/cielo.png.asset.json")));
    }

    [Fact]
    public void GlobalLibraryDeletesAnAssetWithItsSidecarAndThenNoLongerFindsIt()
    {
        var library = new GlobalModelLibrary(Path.Combine(_root, "library"));
        // Two images are imported so that deleting one can show the other survives in the catalog.
        var kept = library.ImportAsset(WriteFile("suelo.png", Png), "Backgrounds");
        var deleted = library.ImportAsset(WriteFile("muro.png", Png), "Backgrounds");

        library.DeleteAsset(deleted.AssetId);

        Assert.False(File.Exists(library.ResolveFilePath(deleted.RelativePath)));
        Assert.False(File.Exists(library.ResolveFilePath(deleted.RelativePath + ".asset.json")));
        Assert.Equal([kept.AssetId], library.GetCatalog().Select(item => item.AssetId));
        // Deleting the same id a second time throws, so an unknown id is an error rather than a
        // no-op.
        Assert.Throws<InvalidOperationException>(() => library.DeleteAsset(deleted.AssetId));
    }

    // A 1x1 PNG.
    internal static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    /// <summary>
    /// Sources are written into the test root, outside the library folder, so an import has to copy
    /// them in.
    /// </summary>
    private string WriteFile(string name, byte[] content)
    {
        var path = Path.Combine(_root, name);
        File.WriteAllBytes(path, content);
        return path;
    }
}

/// <summary>
/// Tests in the same xUnit collection never run in parallel. That matters here because the app-data
/// environment variable is process-wide.
/// </summary>
[Collection(PageSession.Collection)]
public sealed class AssetPageTests : IDisposable
{
    // A GLB holding one quad (4 float positions, 6 indices).
    private static readonly byte[] Glb = Convert.FromBase64String(
        "Z2xURgIAAAAsAgAAyAEAAEpTT057ImFzc2V0Ijp7InZlcnNpb24iOiIyLjAifSwic2NlbmUiOjAsInNjZW5lcyI6W3sibm9kZXMiOlswXX1dLCJub2RlcyI6W3sibWVzaCI6MH1dLCJtZXNoZXMiOlt7InByaW1pdGl2ZXMiOlt7ImF0dHJpYnV0ZXMiOnsiUE9TSVRJT04iOjB9LCJpbmRpY2VzIjoxfV19XSwiYnVmZmVycyI6W3siYnl0ZUxlbmd0aCI6NzJ9XSwiYnVmZmVyVmlld3MiOlt7ImJ1ZmZlciI6MCwiYnl0ZU9mZnNldCI6MCwiYnl0ZUxlbmd0aCI6NDh9LHsiYnVmZmVyIjowLCJieXRlT2Zmc2V0Ijo0OCwiYnl0ZUxlbmd0aCI6MjR9XSwiYWNjZXNzb3JzIjpbeyJidWZmZXJWaWV3IjowLCJjb21wb25lbnRUeXBlIjo1MTI2LCJjb3VudCI6NCwidHlwZSI6IlZFQzMiLCJtaW4iOlswLDAsMF0sIm1heCI6WzEsMCwxXX0seyJidWZmZXJWaWV3IjoxLCJjb21wb25lbnRUeXBlIjo1MTI1LCJjb3VudCI6NiwidHlwZSI6IlNDQUxBUiJ9XX1IAAAAQklOAAAAAAAAAAAAAAAAAAAAgD8AAAAAAAAAAAAAAAAAAAAAAACAPwAAgD8AAAAAAACAPwAAAAACAAAAAQAAAAEAAAACAAAAAwAAAA==");

    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-asset-page-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read before the constructor overwrites it, so Dispose can put the old value back. A null
    /// value removes the variable again.
    /// </summary>
    private readonly string? _appData = Environment.GetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY");

    public AssetPageTests()
    {
        Directory.CreateDirectory(_root);
        // The global library then lives under appdata/GlobalLibrary, where the global-import test
        // looks for the file.
        Environment.SetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY", Path.Combine(_root, "appdata"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY", _appData);
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public void ProjectAssetIsPickedConfirmedListedOptimizedAndDeleted()
    {
        using var page = PageSession.Start();
        var created = page.Request("project.create.direct", new { name = "Assets", destinationDirectory = _root });
        var projectId = created.Payload.GetProperty("projectId").GetString();
        var projectPath = created.Payload.GetProperty("projectPath").GetString()!;
        // The catalog of the new project is kept so that, once the imported asset is deleted, it
        // can be shown to match exactly.
        var starters = CatalogIds(page, "assets.catalog.get", projectId);
        var source = Path.Combine(_root, "cubo.glb");
        File.WriteAllBytes(source, Glb);

        // The answer is started before the request, because it polls for the dialog that the
        // request opens. Waiting after the reply rethrows any failure of the answering task, such
        // as its TimeoutException.
        var answered = DialogAnswer.Next(source);
        var picked = page.Request("asset.import.pick", new { projectId, importCategory = "Props" });
        answered.Wait(PageSession.Timeout);
        // Import takes two steps: the pick returns a pendingImportId, and only confirming that id
        // adds the asset to the project.
        var confirmed = page.Request("asset.import.confirm", new { projectId, pendingImportId = picked.Payload.GetProperty("pendingImportId").GetString() });

        var assetId = confirmed.Payload.GetProperty("assetId").GetString();
        Assert.Equal("Assets/Props/cubo.glb", confirmed.Payload.GetProperty("relativePath").GetString());
        Assert.True(File.Exists(Path.Combine(projectPath, "Assets", "Props", "cubo.glb.asset.json")));
        Assert.Contains(assetId, CatalogIds(page, "assets.catalog.get", projectId));

        // Optimization only starts here, so its completion is checked by polling the status.
        Assert.True(page.Request("asset.optimize", new { projectId, assetId }).Payload.GetProperty("success").GetBoolean());
        var status = WaitUntilStopped(page, "project.optimization.status", new { projectId });
        Assert.True(status.GetProperty("isCompleted").GetBoolean());
        Assert.Equal(1, status.GetProperty("optimizedCount").GetInt32());
        Assert.True(File.Exists(Path.Combine(projectPath, "Assets", "Props", "cubo.optimized.glb")));

        // An unknown asset id is answered with an Error message, while the real id gets a
        // Response.
        Assert.Equal("Error", page.Request("asset.delete", new { projectId, assetId = Guid.NewGuid().ToString() }).Kind);
        Assert.Equal("Response", page.Request("asset.delete", new { projectId, assetId }).Kind);
        // Assert.Equal compares sequences in order, so the catalog must match the starter list
        // item for item.
        Assert.Equal(starters, CatalogIds(page, "assets.catalog.get", projectId));
        Assert.False(File.Exists(Path.Combine(projectPath, "Assets", "Props", "cubo.glb")));
        // Deleting the asset also removes the optimized copy made beside it.
        Assert.False(File.Exists(Path.Combine(projectPath, "Assets", "Props", "cubo.optimized.glb")));
    }

    [Fact]
    public void GlobalAssetIsImportedListedAddedToTheProjectAndDeleted()
    {
        using var page = PageSession.Start();
        var projectId = page.Request("project.create.direct", new { name = "Global", destinationDirectory = _root }).Payload.GetProperty("projectId").GetString();
        var source = Path.Combine(_root, "nube.png");
        File.WriteAllBytes(source, AssetTests.Png);

        // A generated image aimed at the global library under "Poses" is refused. The later search
        // for "nube" finding exactly one item shows that nothing from this request was stored.
        var refused = page.Request("generated.image.asset.create", new { targetLibrary = "Global", importCategory = "Poses", displayName = "Nube", base64Content = Convert.ToBase64String(AssetTests.Png), contentType = "image/png" });
        Assert.Equal("Error", refused.Kind);
        var answered = DialogAnswer.Next(source);
        var picked = page.Request("global.asset.import.pick", new { importCategory = "Backgrounds" });
        answered.Wait(PageSession.Timeout);

        Assert.Equal(1, picked.Payload.GetProperty("importedCount").GetInt32());
        // The search text matches the imported file, and Single fails if the search finds anything
        // else.
        var item = Assert.Single(page.Request("global.assets.catalog.get", new { searchText = "nube" }).Payload.GetProperty("items").EnumerateArray());
        var assetId = item.GetProperty("assetId").GetString();
        Assert.Equal("https://global-library.meldetro.local/Assets/Backgrounds/nube.png", item.GetProperty("contentUrl").GetString());
        Assert.True(File.Exists(Path.Combine(_root, "appdata", "GlobalLibrary", "Assets", "Backgrounds", "nube.png")));

        // The reply carries the project-side asset id, which must then appear in the project
        // catalog.
        var added = page.Request("global.asset.addToProject", new { projectId, assetId });
        Assert.Contains(added.Payload.GetProperty("assetId").GetString(), CatalogIds(page, "assets.catalog.get", projectId));

        // The reply to the delete is not checked; the empty search that follows is the proof.
        page.Request("global.asset.delete", new { assetId });
        Assert.Empty(page.Request("global.assets.catalog.get", new { searchText = "nube" }).Payload.GetProperty("items").EnumerateArray());
    }

    [Fact]
    public void EditorResourcesTreeListsTheImageFoldersOfRecursosBesideTheProgram()
    {
        // The folder sits beside the test binaries and is removed in the finally block, so no
        // later test sees it.
        var resources = Path.Combine(AppContext.BaseDirectory, "Recursos");
        Directory.CreateDirectory(Path.Combine(resources, "Fondos", "Noche"));
        File.WriteAllBytes(Path.Combine(resources, "Fondos", "Noche", "luna.png"), AssetTests.Png);
        // A text file placed directly in Fondos checks that non-image files are left out: Fondos
        // lists no files of its own.
        File.WriteAllText(Path.Combine(resources, "Fondos", "leeme.txt"), "no es imagen");
        try
        {
            using var page = PageSession.Start();

            var tree = page.Request("editor.resources.tree.get", new { }).Payload;

            Assert.True(tree.GetProperty("available").GetBoolean());
            // Single only holds if Recursos contains nothing but Fondos.
            var fondos = Assert.Single(tree.GetProperty("folders").EnumerateArray());
            Assert.Empty(fondos.GetProperty("files").EnumerateArray());
            var noche = Assert.Single(fondos.GetProperty("subfolders").EnumerateArray());
            // Relative paths are given from Recursos and use forward slashes.
            Assert.Equal("Fondos/Noche/luna.png", Assert.Single(noche.GetProperty("files").EnumerateArray()).GetProperty("relativePath").GetString());
        }
        finally
        {
            Directory.Delete(resources, recursive: true);
        }
    }

    /// <summary>
    /// ToList reads the ids at once, so the result is a fixed list rather than a lazy query over
    /// the reply.
    /// </summary>
    private static IEnumerable<string?> CatalogIds(PageSession page, string name, string? projectId) =>
        page.Request(name, new { projectId }).Payload.GetProperty("items").EnumerateArray().Select(item => item.GetProperty("assetId").GetString()).ToList();

    /// <summary>
    /// Polls the status request every 200 ms until isRunning is false. Once the deadline has
    /// passed, it returns the last status anyway, so the caller's asserts report the failure.
    /// </summary>
    private static System.Text.Json.JsonElement WaitUntilStopped(PageSession page, string name, object payload)
    {
        var deadline = DateTime.UtcNow + PageSession.Timeout;
        while (true)
        {
            var status = page.Request(name, payload).Payload;
            if (!status.GetProperty("isRunning").GetBoolean() || DateTime.UtcNow > deadline)
            {
                return status;
            }

            Thread.Sleep(200);
        }
    }
}
