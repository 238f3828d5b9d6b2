using MeldeTro.Application.Editor;
using MeldeTro.Infrastructure.Assets;

namespace MeldeTro.Tests;

public sealed class AssetTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-asset-tests-" + Guid.NewGuid().ToString("N"));

    public AssetTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void GlobalLibraryRefusesAFileTypeTheCategoryDoesNotTakeAndKeepsItsCatalog()
    {
        var library = new GlobalModelLibrary(Path.Combine(_root, "library"));
        var source = WriteFile("notas.txt", [1, 2, 3]);

        Assert.Throws<InvalidOperationException>(() => library.ImportAsset(source, "Props"));
        Assert.Throws<InvalidOperationException>(() => library.ImportAsset(source, "Desconocida"));

        Assert.Empty(library.GetCatalog());
    }

    [Fact]
    public void GlobalLibraryListsAnImportedImageWithItsSidecarAndEditedMetadata()
    {
        var library = new GlobalModelLibrary(Path.Combine(_root, "library"));

        var imported = library.ImportAsset(WriteFile("cielo.png", Png), "backgrounds");
        library.UpdateMetadata(imported.AssetId, new AssetMetadataUpdateDocument(" Cielo azul ", "Fondos", "Estudio", true));

        var item = Assert.Single(library.GetCatalog());
        Assert.Equal(imported.AssetId, item.AssetId);
        Assert.Equal("Assets/Backgrounds/cielo.png", item.PrimaryFilePath);
        Assert.Equal("https://global-library.meldetro.local/Assets/Backgrounds/cielo.png", item.ContentUrl);
        Assert.Equal(("Cielo azul", "Fondos", "Estudio", true), (item.DisplayName, item.LibraryType, item.SourceName, item.IsValidated));
        Assert.True(File.Exists(library.ResolveFilePath("Assets/Backgrounds/cielo.png.asset.json")));
    }

    [Fact]
    public void GlobalLibraryDeletesAnAssetWithItsSidecarAndThenNoLongerFindsIt()
    {
        var library = new GlobalModelLibrary(Path.Combine(_root, "library"));
        var kept = library.ImportAsset(WriteFile("suelo.png", Png), "Backgrounds");
        var deleted = library.ImportAsset(WriteFile("muro.png", Png), "Backgrounds");

        library.DeleteAsset(deleted.AssetId);

        Assert.False(File.Exists(library.ResolveFilePath(deleted.RelativePath)));
        Assert.False(File.Exists(library.ResolveFilePath(deleted.RelativePath + ".asset.json")));
        Assert.Equal([kept.AssetId], library.GetCatalog().Select(item => item.AssetId));
        Assert.Throws<InvalidOperationException>(() => library.DeleteAsset(deleted.AssetId));
    }

    // A 1x1 PNG.
    internal static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    private string WriteFile(string name, byte[] content)
    {
        var path = Path.Combine(_root, name);
        File.WriteAllBytes(path, content);
        return path;
    }
}
