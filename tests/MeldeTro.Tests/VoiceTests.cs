/*
 * Tests text-to-speech generation at two levels. VoiceTests resolves VoiceManager from a container
 * built by AddVoiceProviders. VoiceJobTests drives the tts.* and edge.tts.validate.* page requests
 * through a PageSession. Both use VoiceStandIns to put the stubs/ powershell script first on PATH
 * and to start the Python Edge TTS server on a free loopback port, or to hand out a port where
 * nothing listens so Edge calls fail. Server processes are collected in each test class's _servers
 * list and killed in Dispose.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MeldeTro.Application.Voice;
using MeldeTro.Infrastructure.Voice;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MeldeTro.Tests;

/// <summary>VoiceManager as AddVoiceProviders registers it, over the powershell.exe and Edge TTS stand-ins in stubs/.</summary>
public sealed class VoiceTests : IDisposable
{
    /// <summary>
    /// Filled by StartEdgeTtsServer. xUnit makes a new instance per test, so Dispose kills only the
    /// servers that one test started.
    /// </summary>
    private readonly List<Process> _servers = [];

    public VoiceTests() => VoiceStandIns.PutPowerShellOnPath();

    public void Dispose() => _servers.ForEach(server => server.Kill());

    /// <summary>
    /// Only two keys are configured: the provider VoiceManager starts with and the Edge base URL.
    /// AddLogging gives the container logging services beside the voice providers.
    /// </summary>
    private static VoiceManager CreateVoiceManager(string defaultProvider, string edgeBaseUrl)
    {
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["VoiceManager:DefaultProvider"] = defaultProvider,
                ["EdgeTts:BaseUrl"] = edgeBaseUrl,
            })
            .Build();
        return new ServiceCollection().AddLogging().AddVoiceProviders(config).BuildServiceProvider().GetRequiredService<VoiceManager>();
    }

    [Fact]
    public async Task WindowsProviderWritesWavThroughPowerShell()
    {
        // Edge's base URL points at a port with nothing listening, so only the Windows path can
        // produce audio.
        var manager = CreateVoiceManager("Windows", VoiceStandIns.UnusedBaseUrl());

        var shortResult = await manager.GenerateAsync(new VoiceRequest { Text = "Hola.", Language = "es-MX" });
        var longResult = await manager.GenerateAsync(new VoiceRequest { Text = "Hola, esta frase es bastante mas larga que la primera.", Language = "es-MX" });

        Assert.True(longResult.Success, longResult.ErrorMessage);
        Assert.Equal(VoiceProviderType.Windows, longResult.Provider);
        // Assumes a 44-byte WAV header and 16-bit mono samples (2 bytes each). For example, a 44 +
        // 88200 byte file at 22050 Hz gives 88200 / 44100 = 2.0 s, and the reported duration must
        // match to 2 decimals.
        Assert.Equal((new FileInfo(longResult.WavPath!).Length - 44) / (2.0 * longResult.SampleRate), longResult.DurationSeconds, 2);
        // The longer sentence must yield more than twice the short one's duration, so the audio
        // has to follow the text rather than have a fixed length.
        Assert.True(longResult.DurationSeconds > 2 * shortResult.DurationSeconds);
    }

    [Fact]
    public async Task DefaultProviderFromConfigurationIsUsed()
    {
        // A running server is needed here because EdgeTts comes from configuration, not from the
        // request.
        var manager = CreateVoiceManager("EdgeTts", VoiceStandIns.StartEdgeTtsServer(_servers));

        var result = await manager.GenerateAsync(new VoiceRequest { Text = "Hola mundo", Speaker = "es-MX-DaliaNeural" });

        Assert.Equal(VoiceProviderType.EdgeTts, manager.ActiveProvider);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(VoiceProviderType.EdgeTts, result.Provider);
        Assert.True(result.DurationSeconds > 0.3);
    }

    [Fact]
    public async Task EdgeFailureFallsBackToWindows()
    {
        var manager = CreateVoiceManager("Windows", VoiceStandIns.UnusedBaseUrl());

        // The task is not awaited yet. The next assert checks that, once the call returns,
        // ActiveProvider still reads Windows (the configured default), not the requested EdgeTts.
        var pending = manager.GenerateWithAsync(VoiceProviderType.EdgeTts, new VoiceRequest { Text = "Hola mundo", Speaker = "es-MX-DaliaNeural" });
        Assert.Equal(VoiceProviderType.Windows, manager.ActiveProvider);
        var result = await pending;

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(VoiceProviderType.Windows, result.Provider);
        Assert.Equal(VoiceProviderType.Windows, manager.ActiveProvider);
    }

    [Fact]
    public async Task WindowsFailureHasNoFallback()
    {
        var manager = CreateVoiceManager("Windows", VoiceStandIns.UnusedBaseUrl());

        // The target directory does not exist, so the Windows write fails. The result still names
        // Windows, so no other provider was tried.
        var result = await manager.GenerateAsync(new VoiceRequest { Text = "Hola", OutputFile = Path.Combine(Path.GetTempPath(), "no-such-dir", "x.wav") });

        Assert.False(result.Success);
        Assert.Equal(VoiceProviderType.Windows, result.Provider);
    }

    /// <summary>
    /// Full voice names such as es-MX-DaliaNeural count as Edge voices; display names and null do
    /// not.
    /// </summary>
    [Theory]
    [InlineData("es-MX-DaliaNeural", true)]
    [InlineData("Spanish (Latin America)", false)]
    [InlineData(null, false)]
    public void EdgeVoicesAreRecognizedByName(string? voice, bool isEdge) => Assert.Equal(isEdge, EdgeTtsProvider.IsEdgeTtsVoice(voice));
}

/// <summary>Puts the stand-ins of stubs/ where the code finds them.</summary>
internal static class VoiceStandIns
{
    /// <summary>
    /// Computed once, when the type is first used.
    /// </summary>
    public static readonly string RepoRoot = FindRepoRoot();

    /// <summary>
    /// Walks up from the test binaries until it reaches a directory holding MeldeTro.csproj.
    /// TrimEnd drops a trailing separator so that each GetDirectoryName call moves up exactly one
    /// level.
    /// </summary>
    private static string FindRepoRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "MeldeTro.csproj")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar))!;
        return dir;
    }

    /// <summary>
    /// Prepends stubs/powershell to this process's PATH so a lookup of powershell finds that
    /// directory before any other. The StartsWith check keeps repeated test constructors from
    /// prepending it again.
    /// </summary>
    public static void PutPowerShellOnPath()
    {
        var stub = Path.Combine(RepoRoot, "stubs", "powershell");
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        if (!path.StartsWith(stub))
            Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + path);
    }

    /// <summary>
    /// Binding to port 0 lets the OS choose a free port. The port is read and the listener stopped,
    /// so the returned URL points at a loopback port with no server.
    /// </summary>
    public static string UnusedBaseUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    /// <summary>Starts stubs/edge-tts/edge_tts_server.py with a voice-config.json naming a free port; returns the base URL.</summary>
    public static string StartEdgeTtsServer(List<Process> servers)
    {
        var baseUrl = UnusedBaseUrl();
        var config = Path.Combine(Path.GetTempPath(), $"voice-config-{Guid.NewGuid():N}.json");
        File.WriteAllText(config, $"{{\"EdgeTts\":{{\"BaseUrl\":\"{baseUrl}\"}}}}");
        // The process is added before polling, so Dispose kills it even if startup times out and
        // the method throws.
        servers.Add(Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(RepoRoot, "stubs", "edge-tts", "edge_tts_server.py")}\" \"{config}\"") { UseShellExecute = false })!);
        // Tries a TCP connect up to 100 times, 50 ms apart (about 5 s). The first connection that
        // succeeds means the server is listening.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", new Uri(baseUrl).Port);
                return baseUrl;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }

        throw new InvalidOperationException("El servidor Edge TTS de prueba no arrancó.");
    }
}

/// <summary>The voice jobs through MainForm as Program creates it, with the page stand-in and the voice stand-ins.</summary>
[Collection(PageSession.Collection)]
public sealed class VoiceJobTests : IDisposable
{
    private readonly List<Process> _servers = [];
    /// <summary>
    /// Written next to the test binaries before each PageSession.Start and deleted in Dispose, so a
    /// later test never starts with this test's URL.
    /// </summary>
    private readonly string _voiceConfig = Path.Combine(AppContext.BaseDirectory, "voice-config.json");

    public VoiceJobTests() => VoiceStandIns.PutPowerShellOnPath();

    public void Dispose()
    {
        // File.Delete does not throw when the file is already missing.
        File.Delete(_voiceConfig);
        _servers.ForEach(server => server.Kill());
    }

    private PageSession StartWithEdgeService(string baseUrl)
    {
        File.WriteAllText(_voiceConfig, $"{{\"EdgeTts\":{{\"BaseUrl\":\"{baseUrl}\"}}}}");
        return PageSession.Start();
    }

    [Fact]
    public void VoicesOfBothProvidersAreListed()
    {
        using var page = StartWithEdgeService(VoiceStandIns.StartEdgeTtsServer(_servers));

        var voices = page.Request("tts.voices.get", new { }).Payload.GetProperty("voices").EnumerateArray().ToList();

        Assert.Contains(voices, v => v.GetProperty("name").GetString() == "es-MX-DaliaNeural" && v.GetProperty("provider").GetString() == "Edge TTS");
        // Besides Edge's voices, at least one Windows voice with a Spanish locale must be listed.
        Assert.Contains(voices, v => v.GetProperty("provider").GetString() == "Windows" && v.GetProperty("locale").GetString()!.StartsWith("es-"));
    }

    [Fact]
    public void PreviewPlaysAndStopEndsIt()
    {
        using var page = StartWithEdgeService(VoiceStandIns.StartEdgeTtsServer(_servers));

        var preview = page.Request("tts.preview", new { text = "Hola, esto es una vista previa.", voiceName = "es-MX-DaliaNeural", rate = 1, pitch = 1 });
        Assert.True(preview.Payload.GetProperty("success").GetBoolean());
        var player = WaitForPreviewProcess(page);

        Assert.True(page.Request("tts.stop", new { }).Payload.GetProperty("success").GetBoolean());
        // The player found through MainForm must exit within a second of tts.stop.
        Assert.True(player.WaitForExit(1000));

        // Stopped while the Edge voice is still being generated: nothing plays afterwards.
        page.Request("tts.preview", new { text = "Otra vista previa.", voiceName = "es-MX-DaliaNeural", rate = 1, pitch = 1 });
        page.Request("tts.stop", new { });
        // This only times out if the field stays null for the whole wait, so the first stop must
        // also have cleared it.
        Assert.Throws<TimeoutException>(() => WaitForPreviewProcess(page));
    }

    [Fact]
    public void RenderReturnsWavMatchingTheTextWithMouthCues()
    {
        // An empty voiceName and an unreachable Edge URL leave rendering to the Windows provider.
        using var page = StartWithEdgeService(VoiceStandIns.UnusedBaseUrl());

        var shortRender = page.Request("tts.audio.render", new { text = "Hola.", voiceName = "", rate = 1, pitch = 1, language = "es-MX" }).Payload;
        var render = page.Request("tts.audio.render", new { text = "Hola, esta frase es bastante mas larga que la primera.", voiceName = "", rate = 1, pitch = 1, language = "es-MX" }).Payload;

        Assert.True(render.GetProperty("success").GetBoolean(), render.GetProperty("message").GetString());
        var wav = Convert.FromBase64String(render.GetProperty("base64Content").GetString()!);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        var duration = render.GetProperty("durationSeconds").GetDouble();
        Assert.True(duration > 2 * shortRender.GetProperty("durationSeconds").GetDouble());
        var cues = render.GetProperty("mouthCues").EnumerateArray().ToList();
        // At least one mouth cue must differ from X, so the cues vary with the speech.
        Assert.Contains(cues, cue => cue.GetProperty("value").GetString() != "X");
        // The last cue must end at the audio's duration, compared to 1 decimal.
        Assert.Equal(duration, cues[cues.Count - 1].GetProperty("endSeconds").GetDouble(), 1);
    }

    [Fact]
    public void EdgeVoiceRenderFallsBackToWindowsWhenServiceIsDown()
    {
        // The Edge voice is requested while nothing listens on the Edge port; success with real
        // audio length shows the Windows fallback.
        using var page = StartWithEdgeService(VoiceStandIns.UnusedBaseUrl());

        var render = page.Request("tts.audio.render", new { text = "Hola mundo.", voiceName = "es-MX-DaliaNeural", rate = 1, pitch = 1 }).Payload;

        Assert.True(render.GetProperty("success").GetBoolean(), render.GetProperty("message").GetString());
        Assert.True(render.GetProperty("durationSeconds").GetDouble() > 0.3);
    }

    [Fact]
    public void EdgeValidationProgressesAndCancelStopsIt()
    {
        using var page = StartWithEdgeService(VoiceStandIns.StartEdgeTtsServer(_servers));

        // Cancelling right after start must leave status cancelled with fewer voices processed
        // than the total.
        Assert.True(page.Request("edge.tts.validate.start", new { }).Payload.GetProperty("success").GetBoolean());
        Assert.True(page.Request("edge.tts.validate.cancel", new { }).Payload.GetProperty("success").GetBoolean());
        var cancelled = WaitForValidationEnd(page);
        Assert.Equal("cancelled", cancelled.GetProperty("status").GetString());
        Assert.True(cancelled.GetProperty("processed").GetInt32() < cancelled.GetProperty("total").GetInt32());

        page.Request("edge.tts.validate.start", new { });
        // Read right after the second start. The completed count must exceed it, and with the stub
        // server every voice must validate.
        var first = page.Request("edge.tts.validate.progress", new { }).Payload.GetProperty("processed").GetInt32();
        var completed = WaitForValidationEnd(page);
        Assert.Equal("completed", completed.GetProperty("status").GetString());
        Assert.True(completed.GetProperty("processed").GetInt32() > first);
        Assert.Equal(completed.GetProperty("total").GetInt32(), completed.GetProperty("valid").GetInt32());
    }

    /// <summary>
    /// Polls every 50 ms with no limit and returns the first payload whose running flag is false,
    /// so the caller reads the final status and counts.
    /// </summary>
    private static System.Text.Json.JsonElement WaitForValidationEnd(PageSession page)
    {
        while (true)
        {
            var progress = page.Request("edge.tts.validate.progress", new { }).Payload;
            if (!progress.GetProperty("running").GetBoolean())
                return progress;
            Thread.Sleep(50);
        }
    }

    private static Process WaitForPreviewProcess(PageSession page)
    {
        // MainForm is located through the assembly of WebViewMessageBridge, and its private
        // _ttsPreviewProcess field is read by reflection.
        var field = typeof(MeldeTro.WebView.WebViewMessageBridge).Assembly.GetType("MeldeTro.MainForm")!
            .GetField("_ttsPreviewProcess", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        for (var i = 0; i < 100; i++)
        {
            // The field is read on the form's UI thread through OnUi.
            var process = page.OnUi(form => (Process?)field.GetValue(form));
            if (process is not null)
                return Process.GetProcessById(process.Id);
            Thread.Sleep(50);
        }

        // Thrown after about 5 s (100 × 50 ms) without a preview process; the second preview check
        // expects this.
        throw new TimeoutException("No preview process started.");
    }
}
