// Stand-in for the WebView2 WinForms control (NuGet package Microsoft.Web.WebView2, which needs Microsoft Edge's runtime on
// Windows) and for the web editor page it would show (MeldeTro.Web/dist, not in this repository). It has only the members
// MeldeTro touches. The page's side of the bridge is played over text lines (README, "Start"):
//   in  (WebView2.PageInput, default standard input), one per line:
//     a BridgeMessageEnvelope JSON object (starts with '{')  -> raised as CoreWebView2.WebMessageReceived on the UI thread;
//       like the page, the next line is read only once a message answering it (correlationId = its messageId) was posted,
//       or after PageReplyTimeout;
//     METHOD URI [BODY-FILE]                                -> a web resource request: raised as WebResourceRequested when a
//       filter matches, else served from a folder mapped with SetVirtualHostNameToFolderMapping;
//   out (WebView2.PageOutput, default standard output), one per line:
//     every PostWebMessageAsJson(json) as the JSON itself;
//     every resource request's answer as "HTTP <status> <reason> <METHOD> <URI>".
namespace Microsoft.Web.WebView2.WinForms;

using Microsoft.Web.WebView2.Core;

public class WebView2 : Control
{
    public static TextReader PageInput { get; set; } = Console.In;

    public static TextWriter PageOutput { get; set; } = Console.Out;

    public static TimeSpan PageReplyTimeout { get; set; } = TimeSpan.FromSeconds(60);

    private Uri? _source;

    public CoreWebView2? CoreWebView2 { get; private set; }

    public double ZoomFactor { get; set; } = 1.0;

    public Uri? Source
    {
        get => _source;
        set
        {
            _source = value;
            if (value is not null)
            {
                RequireCore().Navigate(value.ToString());
            }
        }
    }

    public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
    {
        CoreWebView2 ??= new CoreWebView2(
            environment ?? new CoreWebView2Environment(),
            SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext(),
            PageInput,
            PageOutput,
            PageReplyTimeout);
        return Task.CompletedTask;
    }

    public void NavigateToString(string htmlContent) => RequireCore().NavigateToString(htmlContent);

    private CoreWebView2 RequireCore() =>
        CoreWebView2 ?? throw new InvalidOperationException("The instance of CoreWebView2 is uninitialized and unable to complete this operation. See EnsureCoreWebView2Async.");
}
