/*
 * Tests exporting. One test calls the packager directly and expects a missing player build to fail
 * without leaving an output folder. The rest go through PageSession bridge requests. They cover
 * dialog-driven paths and file writes, chunked and uploaded video ending as MP4, cancellation,
 * web-player packages in four forms, and avatar export after saving and reopening a project. Test
 * videos are made with ffmpeg's test source, so ffmpeg must be on the PATH.
 */
using MeldeTro.Infrastructure.Exporting;

namespace MeldeTro.Tests;

public sealed class ExportTests
{
    [Fact]
    public async Task MissingPlayerBuildIsReported()
    {
        // The root is never created, so both the build folder and the output folder are missing.
        var root = Path.Combine(Path.GetTempPath(), "meldetro-export-tests-" + Guid.NewGuid().ToString("N"));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => new WebPlayerPackager().PackageFolderAsync(
            Path.Combine(root, "out"), Path.Combine(root, "missing"), "{}", [], new Progress<int>()));

        Assert.Contains("No se encontro la build del webplayer", error.Message);
        // A failed package must not leave a half-made output folder behind.
        Assert.False(Directory.Exists(Path.Combine(root, "out")));
    }
}

[Collection(PageSession.Collection)]
public sealed class ExportJobTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-export-jobs-" + Guid.NewGuid().ToString("N"));

    public ExportJobTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void ExportDialogsReachTheirJobAndWrittenBytesLandInTheFile()
    {
        using var page = PageSession.Start();

        // The folder dialog is answered with the root. The save dialog is then answered with a
        // different file name than the suggested one, and the reply must carry the chosen path.
        var answered = DialogAnswer.Next(_root);
        var picked = page.Request("export.directory.pick", new { description = "Carpeta" });
        answered.Wait(PageSession.Timeout);
        var target = Path.Combine(_root, "escena.glb");
        answered = DialogAnswer.Next(target);
        var saved = page.Request("export.file.save", new { suggestedFileName = "MiEscena.glb" });
        answered.Wait(PageSession.Timeout);
        var written = page.Request("export.file.write", new { filePath = target, base64Content = Convert.ToBase64String([7, 8, 9]) });

        Assert.Equal(_root, picked.Payload.GetProperty("selectedPath").GetString());
        Assert.Equal(target, saved.Payload.GetProperty("selectedPath").GetString());
        Assert.True(written.Payload.GetProperty("success").GetBoolean());
        Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(target));
    }

    [Fact]
    public void ChunkedWebmRecordingBecomesNormalisedMp4AndLateChunkIsRefused()
    {
        // The file is split in two. For a 1001-byte video, half is 500 and the second chunk takes
        // 1001 - 500 = 501 bytes.
        var bytes = File.ReadAllBytes(MakeVideo("clip.webm"));
        var output = Path.Combine(_root, "video.mp4");
        using var page = PageSession.Start();

        var jobId = StartVideoExport(page, output, "video/webm;codecs=vp9");
        var half = bytes.Length / 2;
        page.Request("export.chunk", new { jobId, base64Chunk = Convert.ToBase64String(bytes, 0, half), chunkIndex = 0, totalChunks = 2 });
        page.Request("export.chunk", new { jobId, base64Chunk = Convert.ToBase64String(bytes, half, bytes.Length - half), chunkIndex = 1, totalChunks = 2 });
        // Completion arrives as a separate event once the last chunk is in, not as the reply to
        // that chunk.
        var completed = page.WaitFor("export.completed");
        // A chunk sent after completion is answered with a message named export.failed.
        var late = page.Request("export.chunk", new { jobId, base64Chunk = "AA==", chunkIndex = 2, totalChunks = 2 });

        Assert.Equal(output, completed.Payload.GetProperty("artifactPaths")[0].GetString());
        // An MP4 file starts with a 4-byte box size followed by the box type "ftyp", so bytes 4 to
        // 7 identify the converted output.
        Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(output), 4, 4));
        // The intermediate WebM, named after the output, is removed once conversion is done.
        Assert.False(File.Exists(Path.Combine(_root, "video.source.webm")));
        Assert.Equal("export.failed", late.Name);
    }

    [Fact]
    public void UploadedMp4IsKeptAtTheChosenOutputAndCancelRemovesThePartialFile()
    {
        var upload = MakeVideo("subida.mp4");
        var output = Path.Combine(_root, "final.mp4");
        var cancelled = Path.Combine(_root, "cancelada.mp4");
        using var page = PageSession.Start();

        var answered = DialogAnswer.Next(output);
        // An empty output path makes the export ask for a file in a save dialog, which is answered
        // with the final path.
        var jobId = StartVideoExport(page, string.Empty, "video/mp4");
        answered.Wait(PageSession.Timeout);
        // A raw page line in the form METHOD URI BODY-FILE, which uploads the video's bytes to
        // this job.
        page.SendLine($"PUT https://meldetro.app/bridge-upload/export/{jobId} {upload}");
        // Resource requests are answered with a line starting "HTTP <status>", not with a bridge
        // message.
        var status = page.WaitForLine(line => line.StartsWith("HTTP ", StringComparison.Ordinal));
        page.WaitFor("export.completed");
        var cancelledJobId = StartVideoExport(page, cancelled, "video/mp4");
        // The output file already exists right after the start, before any data is sent, so
        // cancelling has a partial file to remove.
        var partialExisted = File.Exists(cancelled);
        var cancel = page.Request("export.cancel", new { jobId = cancelledJobId });

        Assert.StartsWith("HTTP 200", status);
        Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(output));
        Assert.True(partialExisted);
        Assert.Equal("Exportacion cancelada.", cancel.Payload.GetProperty("message").GetString());
        Assert.False(File.Exists(cancelled));
    }

    [Fact]
    public void WebPlayerIsPackagedInEachFormat()
    {
        using var page = PageSession.Start();
        var projectId = page.Request("project.create.direct", new { name = "Player", destinationDirectory = _root }).Payload.GetProperty("projectId").GetString();
        // A starter asset is picked by display name and packaged under the file name fondo.svg.
        var assetId = CatalogAssetId(page, "Studio Soft");
        var assets = new[] { new { assetId, fileName = "fondo.svg" } };
        var video = page.Request("screensaver.video.save", new { base64Content = Convert.ToBase64String(File.ReadAllBytes(MakeVideo("saver.webm"))), fileExtension = "webm" })
            .Payload.GetProperty("filePath").GetString();

        var folder = ExportWebPlayer(page, _root, new { projectId, sceneJson = "{\"n\":1}", assets, suggestedName = "demo" });
        // The single-file form is answered with a file path, while the other forms are answered
        // with the root folder.
        var single = ExportWebPlayer(page, Path.Combine(_root, "unico.html"), new { projectId, sceneJson = "{\"displayName\":\"</script>\"}", assets, singleFile = true, suggestedName = "unico" });
        var wallpaper = ExportWebPlayer(page, _root, new { projectId, sceneJson = "{}", assets, wallpaper = true, title = "Mi fondo", suggestedName = "demo" });
        var saver = ExportWebPlayer(page, _root, new { projectId, sceneJson = "{}", assets, screenSaver = true, screenSaverVideoPath = video, suggestedName = "nubes" });

        Assert.True(File.Exists(Path.Combine(Output(folder), "player.js")));
        Assert.Equal("{\"n\":1}", File.ReadAllText(Path.Combine(Output(folder), "scene.json")));
        Assert.True(File.Exists(Path.Combine(Output(folder), "assets", "fondo.svg")));
        var html = File.ReadAllText(Output(single));
        // A single file embeds everything, so no src or href attribute is left.
        Assert.DoesNotContain("src=", html);
        Assert.DoesNotContain("href=", html);
        // "</script>" in the scene JSON is written as "<\/script>", so the embedded text cannot
        // close its script block early.
        Assert.Contains("window.__MELDETRO_SCENE__={\"displayName\":\"<\\/script>\"};", html);
        // Assets are inlined as data URIs, keyed by their file names.
        Assert.Contains("\"fondo.svg\":\"data:", html);
        Assert.Contains("<title>Mi fondo</title>", File.ReadAllText(Path.Combine(Output(wallpaper), "index.html")));
        Assert.True(File.Exists(Path.Combine(Output(saver), "nubes.scr")));
        // The screensaver package carries the saved video as an MP4 named after the suggested
        // name.
        Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(Output(saver), "nubes.mp4")), 4, 4));
    }

    [Fact]
    public void AvatarConfigIsKeptAcrossReopenAndExportHoldsConfigModelAndAnimations()
    {
        using var page = PageSession.Start();
        var created = page.Request("project.create.direct", new { name = "Avatar", destinationDirectory = _root }).Payload;
        var projectId = created.GetProperty("projectId").GetString();
        var projectPath = created.GetProperty("projectPath").GetString()!;
        Directory.CreateDirectory(Path.Combine(projectPath, "Assets", "Characters"));
        Directory.CreateDirectory(Path.Combine(projectPath, "Assets", "Animations"));
        // The asset files are written straight into the project folders and hold plain text,
        // because only their bytes are compared after export.
        File.WriteAllText(Path.Combine(projectPath, "Assets", "Characters", "guia.vrm"), "vrm");
        File.WriteAllText(Path.Combine(projectPath, "Assets", "Animations", "saludo.vrma"), "saludo");
        var config = new
        {
            version = 1,
            character = new { vrmAssetId = "guia", name = "Guia", height = 1.6 },
            idle = new { baseAnimation = "idle", microGestures = Array.Empty<object>(), baseEmotion = "neutral", blinkInterval = new[] { 2.0, 5.0 } },
            welcome = new { text = "Hola", animation = "saludo", emotion = "happy", useTts = false, voice = "" },
            sections = Array.Empty<object>(),
        };

        page.Request("project.avatar-config.update", new { projectId, config });
        page.Request("project.save", new { projectId });
        page.Request("project.open", new { projectPath });
        // The config is read back after save and reopen, which shows it is stored with the
        // project.
        var kept = page.Request("project.avatar-config.get", new { projectId }).Payload.GetProperty("config");
        var exportFolder = Path.Combine(_root, "avatar-export");
        Directory.CreateDirectory(exportFolder);
        var answered = DialogAnswer.Next(exportFolder);
        var exported = page.Request("project.avatar-export.start", new
        {
            projectId,
            configJson = "{\"name\":\"Guia\"}",
            vrmAssetId = CatalogAssetId(page, "guia"),
            suggestedName = "guia",
            animationAssetIds = new[] { CatalogAssetId(page, "saludo") },
        });
        answered.Wait(PageSession.Timeout);

        Assert.Equal("Guia", kept.GetProperty("character").GetProperty("name").GetString());
        Assert.Equal(exportFolder, exported.Payload.GetProperty("outputPath").GetString());
        // The config JSON sent with the request is written to the file unchanged.
        Assert.Equal("{\"name\":\"Guia\"}", File.ReadAllText(Path.Combine(exportFolder, "avatar-config.json")));
        Assert.Equal("vrm", File.ReadAllText(Path.Combine(exportFolder, "avatar.vrm")));
        Assert.True(File.Exists(Path.Combine(exportFolder, "comic-avatar.iife.js")));
        // Animation files are named after their asset id, with the .vrma extension.
        Assert.Equal("saludo", File.ReadAllText(Path.Combine(exportFolder, "animations", CatalogAssetId(page, "saludo") + ".vrma")));
    }

    /// <summary>
    /// Uses a fresh GUID as projectId, naming no created project. The 64x48 size matches what
    /// MakeVideo produces.
    /// </summary>
    private static string StartVideoExport(PageSession page, string outputPath, string contentType) =>
        page.Request("export.start", new
        {
            projectId = Guid.NewGuid().ToString(),
            exportFormat = "mp4",
            outputPath,
            width = 64,
            height = 48,
            dpi = 96,
            transparentBackground = false,
            contentType,
        }).Payload.GetProperty("jobId").GetString()!;

    /// <summary>
    /// Starts the dialog answer before the request and waits for it after the reply, so every
    /// web-player export lands where the test chose.
    /// </summary>
    private static PageMessage ExportWebPlayer(PageSession page, string dialogAnswer, object command)
    {
        var answered = DialogAnswer.Next(dialogAnswer);
        var reply = page.Request("webplayer.export.start", command);
        answered.Wait(PageSession.Timeout);
        return reply;
    }

    private static string Output(PageMessage reply) => reply.Payload.GetProperty("outputPath").GetString()!;

    /// <summary>
    /// First throws when no catalog item has that display name.
    /// </summary>
    private static string CatalogAssetId(PageSession page, string displayName) =>
        page.Request("assets.catalog.get", new { searchText = "", assetTypes = Array.Empty<string>(), tags = Array.Empty<string>() })
            .Payload.GetProperty("items").EnumerateArray()
            .First(item => item.GetProperty("displayName").GetString() == displayName)
            .GetProperty("assetId").GetString()!;

    /// <summary>
    /// Creates a 64x48 ffmpeg test pattern at 10 fps for 0.5 s, which is 5 frames. The file name's
    /// extension chooses the container, and -y overwrites an existing file.
    /// </summary>
    private string MakeVideo(string fileName)
    {
        var path = Path.Combine(_root, fileName);
        using var ffmpeg = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
            "ffmpeg", $"-nostdin -v error -y -f lavfi -i testsrc=size=64x48:rate=10 -t 0.5 \"{path}\"") { UseShellExecute = false })!;
        ffmpeg.WaitForExit();
        return path;
    }
}
