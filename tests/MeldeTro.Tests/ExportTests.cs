using MeldeTro.Infrastructure.Exporting;

namespace MeldeTro.Tests;

public sealed class ExportTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-export-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string _player;
    private readonly List<WebPlayerAssetFile> _assets;

    public ExportTests()
    {
        _player = Path.Combine(_root, "dist-player");
        Directory.CreateDirectory(Path.Combine(_player, "js"));
        File.WriteAllText(Path.Combine(_player, "index.html"),
            "<html><head><title>Player</title><link rel=\"stylesheet\" href=\"./style.css\"></head>"
            + "<body><script type=\"module\" src=\"/js/player.js\"></script></body></html>");
        File.WriteAllText(Path.Combine(_player, "style.css"), "body{margin:0}");
        File.WriteAllText(Path.Combine(_player, "js", "player.js"), "console.log('</script>')");
        var asset = Path.Combine(_root, "source.png");
        File.WriteAllBytes(asset, [1, 2, 3]);
        _assets = [new WebPlayerAssetFile(Guid.NewGuid().ToString(), "cover.png", asset, "image/png")];
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task FolderHoldsPlayerSceneAndAssets()
    {
        var output = await new WebPlayerPackager().PackageFolderAsync(
            Path.Combine(_root, "out"), _player, "{\"nodes\":[]}", _assets, new Progress<int>());

        Assert.True(File.Exists(Path.Combine(output, "js", "player.js")));
        Assert.Equal("{\"nodes\":[]}", File.ReadAllText(Path.Combine(output, "scene.json")));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(output, "assets", "cover.png")));
    }

    [Fact]
    public async Task MissingPlayerBuildIsReported()
    {
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => new WebPlayerPackager().PackageFolderAsync(
            Path.Combine(_root, "out"), Path.Combine(_root, "missing"), "{}", _assets, new Progress<int>()));

        Assert.Contains("No se encontro la build del webplayer", error.Message);
        Assert.False(Directory.Exists(Path.Combine(_root, "out")));
    }

    [Fact]
    public async Task SingleFileInlinesScriptsStylesSceneAndAssets()
    {
        var output = await new WebPlayerPackager().PackageSingleFileAsync(
            Path.Combine(_root, "out", "player.html"), _player, "{\"title\":\"</script>\"}", _assets, new Progress<int>());

        var html = File.ReadAllText(output);
        Assert.DoesNotContain("src=", html);
        Assert.DoesNotContain("href=", html);
        Assert.Contains("<style>body{margin:0}</style>", html);
        Assert.Contains("console.log('<\\/script>')", html);
        Assert.Contains("window.__MELDETRO_SCENE__={\"title\":\"<\\/script>\"};", html);
        Assert.Contains("\"cover.png\":\"data:image/png;base64,AQID\"", html);
    }

    [Fact]
    public async Task WallpaperTakesTheTitle()
    {
        var output = await new WebPlayerPackager().PackageWallpaperAsync(
            Path.Combine(_root, "wall"), _player, "{}", _assets, "Mi <fondo>", new Progress<int>());

        Assert.Contains("<title>Mi &lt;fondo&gt;</title>", File.ReadAllText(Path.Combine(output, "index.html")));
        Assert.True(File.Exists(Path.Combine(output, "assets", "cover.png")));
    }

    [Fact]
    public async Task ScreenSaverCopiesHostAsScrBesideTheVideo()
    {
        var host = Path.Combine(_root, "screensaver-host");
        Directory.CreateDirectory(host);
        File.WriteAllText(Path.Combine(host, "MeldeTro.ScreenSaver.exe"), "host");
        var video = Path.Combine(_root, "clip.mp4");
        File.WriteAllText(video, "video");

        var output = await new WebPlayerPackager().PackageScreenSaverAsync(
            Path.Combine(_root, "saver"), host, "Nubes", video, new Progress<int>());

        Assert.Equal("host", File.ReadAllText(Path.Combine(output, "Nubes.scr")));
        Assert.Equal("video", File.ReadAllText(Path.Combine(output, "Nubes.mp4")));
    }

    [Fact]
    public async Task AvatarPackageHoldsConfigModelScriptAndAnimations()
    {
        var vrm = Path.Combine(_root, "model.vrm");
        File.WriteAllText(vrm, "vrm");
        var script = Path.Combine(_root, "comic-avatar.iife.js");
        File.WriteAllText(script, "avatar()");
        var animation = Path.Combine(_root, "wave.vrma");
        File.WriteAllText(animation, "wave");

        var output = await new AvatarPackager().PackageAsync(
            Path.Combine(_root, "avatar"), "{\"size\":200}", vrm, script, [new AnimationFileEntry(animation, "abc.vrma")]);

        Assert.Equal("{\"size\":200}", File.ReadAllText(Path.Combine(output, "avatar-config.json")));
        Assert.Equal("vrm", File.ReadAllText(Path.Combine(output, "avatar.vrm")));
        Assert.True(File.Exists(Path.Combine(output, "comic-avatar.iife.js")));
        Assert.Equal("wave", File.ReadAllText(Path.Combine(output, "animations", "abc.vrma")));
    }
}
