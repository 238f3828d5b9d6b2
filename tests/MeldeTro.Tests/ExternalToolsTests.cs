/*
 * Checks that the host starts VRoid Studio and the AI service, and that it reports the service's
 * state. The test sends page requests. It then looks for the resulting processes by reading the
 * argument lists under /proc. A VRoid launched by the test is killed in a finally block. A stopped
 * AI service must leave no process behind.
 */
namespace MeldeTro.Tests;

[Collection(PageSession.Collection)]
public sealed class ExternalToolsTests
{
    [Fact]
    public void VroidIsLaunchedAndAiServiceIsStartedReportedAndStopped()
    {
        var vroid = Path.Combine(AppContext.BaseDirectory, "vroid", "1.0.0", "VRoidStudio.exe");
        using var page = PageSession.Start();
        try
        {
            Assert.True(page.Request("vroid.launch", new { }).Payload.GetProperty("success").GetBoolean());
            // SpinUntil repeats the /proc scan until a process with the exact VRoid path among its
            // arguments shows up, and returns false once PageSession.Timeout passes.
            Assert.True(SpinWait.SpinUntil(() => ProcessesRunning(vroid).Count > 0, PageSession.Timeout));

            // The start reply must already report isRunning, and a separate status request must
            // agree. After stop, both the stop reply and a fresh status request must report false.
            var started = page.Request("ai.service.start", new { }).Payload;
            Assert.True(started.GetProperty("isRunning").GetBoolean());
            Assert.True(page.Request("ai.service.status", new { }).Payload.GetProperty("isRunning").GetBoolean());
            Assert.False(page.Request("ai.service.stop", new { }).Payload.GetProperty("isRunning").GetBoolean());
            Assert.False(page.Request("ai.service.status", new { }).Payload.GetProperty("isRunning").GetBoolean());
            // The service executable path is looked for beside the test binaries, the same way as
            // the VRoid path.
            Assert.Empty(ProcessesRunning(Path.Combine(AppContext.BaseDirectory, "AnimationLab.AiService.exe")));
        }
        finally
        {
            // This runs even when an assertion above fails, so the VRoid process started by
            // vroid.launch does not outlive the test.
            foreach (var process in ProcessesRunning(vroid))
            {
                process.Kill();
            }
        }
    }

    /// <summary>
    /// Each numeric /proc entry is a process id. Its cmdline file holds the arguments separated by
    /// NUL characters, so a match needs one argument equal to the whole path, not a substring.
    /// </summary>
    private static List<System.Diagnostics.Process> ProcessesRunning(string executablePath) =>
        Directory.EnumerateDirectories("/proc")
            .Where(directory => int.TryParse(Path.GetFileName(directory), out _))
            .Where(directory =>
            {
                try
                {
                    return File.ReadAllText(Path.Combine(directory, "cmdline")).Split('\0').Contains(executablePath);
                }
                catch (IOException)
                {
                    // A process that ends while its cmdline is being read raises IOException and
                    // is counted as not running.
                    return false;
                }
            })
            .Select(directory => System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(directory))))
            .ToList();
}
