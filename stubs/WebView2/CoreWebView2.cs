// Stand-in for Microsoft.Web.WebView2.Core (package Microsoft.Web.WebView2): the browser core behind the WinForms control,
// here fed by the page stand-in's text lines (see WebView2.cs for the line forms).
namespace Microsoft.Web.WebView2.Core;

using System.Text.Json;
using System.Text.RegularExpressions;

public enum CoreWebView2HostResourceAccessKind
{
    Deny,
    Allow,
    DenyCors
}

public enum CoreWebView2WebResourceContext
{
    All
}

public class CoreWebView2
{
    private readonly SynchronizationContext _ui;
    private readonly TextReader _pageInput;
    private readonly TextWriter _pageOutput;
    private readonly TimeSpan _replyTimeout;
    private readonly List<Regex> _resourceFilters = new();
    private readonly Dictionary<string, string> _hostFolders = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _replyLock = new();
    private string? _awaitedCorrelationId;
    private Thread? _pageThread;

    internal CoreWebView2(CoreWebView2Environment environment, SynchronizationContext ui, TextReader pageInput, TextWriter pageOutput, TimeSpan replyTimeout)
    {
        Environment = environment;
        _ui = ui;
        _pageInput = pageInput;
        _pageOutput = pageOutput;
        _replyTimeout = replyTimeout;
    }

    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

    public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;

    public event EventHandler<object>? DocumentTitleChanged;

    public event EventHandler<object>? ContainsFullScreenElementChanged;

    public CoreWebView2Settings Settings { get; } = new();

    public CoreWebView2Environment Environment { get; }

    public string DocumentTitle { get; private set; } = string.Empty;

    public bool ContainsFullScreenElement { get; private set; }

    public string Source { get; private set; } = "about:blank";

    public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
    {
        // The access kind is ignored here, so a mapped folder is served no matter which kind is
        // passed; the real WebView2 uses it to allow or deny pages of other origins access to the
        // mapped host.
        _hostFolders[hostName] = folderPath;
    }

    public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
    {
        // The resource context is ignored, so every filter matches requests of any kind; the real
        // WebView2 matches both the URI pattern and the given context.
        _resourceFilters.Add(new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase));
    }

    public void PostWebMessageAsJson(string webMessageAsJson)
    {
        lock (_pageOutput)
        {
            _pageOutput.WriteLine(webMessageAsJson);
            _pageOutput.Flush();
        }

        lock (_replyLock)
        {
            if (_awaitedCorrelationId is not null && ReadStringProperty(webMessageAsJson, "correlationId") == _awaitedCorrelationId)
            {
                _awaitedCorrelationId = null;
                Monitor.PulseAll(_replyLock);
            }
        }
    }

    public void Navigate(string uri)
    {
        Source = uri;
        // Only files under a host mapped with SetVirtualHostNameToFolderMapping are loaded here;
        // any other URI, such as an http address, gives an empty page, while the real WebView2
        // fetches it over the network.
        var path = Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? ResolveMappedFile(parsed) : null;
        LoadPage(path is not null && File.Exists(path) ? File.ReadAllText(path) : string.Empty);
    }

    public void NavigateToString(string htmlContent)
    {
        Source = "about:blank";
        LoadPage(htmlContent);
    }

    private void LoadPage(string html)
    {
        var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        DocumentTitle = title.Success ? title.Groups[1].Value.Trim() : Source;
        _ui.Post(_ => DocumentTitleChanged?.Invoke(this, EventArgs.Empty), null);

        if (_pageThread is null)
        {
            _pageThread = new Thread(RunPage) { IsBackground = true, Name = "WebView2 page stand-in" };
            _pageThread.Start();
        }
    }

    private void RunPage()
    {
        string? line;
        while ((line = _pageInput.ReadLine()) is not null)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                continue;
            }

            if (line.StartsWith("{", StringComparison.Ordinal))
            {
                SendWebMessage(line);
            }
            else
            {
                SendResourceRequest(line);
            }
        }
    }

    private void SendWebMessage(string json)
    {
        var messageId = ReadStringProperty(json, "messageId");
        lock (_replyLock)
        {
            _awaitedCorrelationId = messageId;
        }

        _ui.Post(_ => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json)), null);

        lock (_replyLock)
        {
            var deadline = DateTime.UtcNow + _replyTimeout;
            while (_awaitedCorrelationId is not null && DateTime.UtcNow < deadline)
            {
                Monitor.Wait(_replyLock, deadline - DateTime.UtcNow);
            }

            _awaitedCorrelationId = null;
        }
    }

    private void SendResourceRequest(string line)
    {
        var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        var method = parts[0].ToUpperInvariant();
        var uri = parts.Length > 1 ? parts[1] : string.Empty;
        using var content = parts.Length > 2 ? File.OpenRead(parts[2].Trim()) : null;
        var eventArgs = new CoreWebView2WebResourceRequestedEventArgs(new CoreWebView2WebResourceRequest(uri, method, content));

        using (var raised = new ManualResetEventSlim())
        {
            _ui.Post(_ =>
            {
                try
                {
                    if (_resourceFilters.Any(filter => filter.IsMatch(uri)))
                    {
                        WebResourceRequested?.Invoke(this, eventArgs);
                    }
                }
                finally
                {
                    raised.Set();
                }
            }, null);
            raised.Wait();
        }

        eventArgs.WaitForDeferral();
        var response = eventArgs.Response ?? ServeMappedFolder(uri);
        response.Content?.Dispose();
        lock (_pageOutput)
        {
            _pageOutput.WriteLine($"HTTP {response.StatusCode} {response.ReasonPhrase} {method} {uri}");
            _pageOutput.Flush();
        }
    }

    private CoreWebView2WebResourceResponse ServeMappedFolder(string uri)
    {
        var path = Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? ResolveMappedFile(parsed) : null;
        return path is not null && File.Exists(path)
            ? Environment.CreateWebResourceResponse(File.OpenRead(path), 200, "OK", string.Empty)
            : Environment.CreateWebResourceResponse(Stream.Null, 404, "Not Found", string.Empty);
    }

    private string? ResolveMappedFile(Uri uri)
    {
        return _hostFolders.TryGetValue(uri.Host, out var folder)
            ? Path.Combine(folder, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar))
            : null;
    }

    private static string? ReadStringProperty(string json, string name)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            return document.RootElement.ValueKind == JsonValueKind.Object &&
                   document.RootElement.TryGetProperty(name, out var value) &&
                   value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

public class CoreWebView2Settings
{
    public bool IsStatusBarEnabled { get; set; } = true;

    public bool IsSwipeNavigationEnabled { get; set; } = true;

    public bool AreDefaultContextMenusEnabled { get; set; } = true;
}

public class CoreWebView2Environment
{
    /// <summary>
    /// Returns fixed text built from this assembly's version, and the folder argument is ignored;
    /// the real method reports the version of the installed WebView2 Runtime.
    /// </summary>
    public static string GetAvailableBrowserVersionString(string? browserExecutableFolder = null) =>
        "stand-in " + typeof(CoreWebView2Environment).Assembly.GetName().Version;

    public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers) =>
        new(content, statusCode, reasonPhrase, headers);
}

public class CoreWebView2WebResourceResponse
{
    internal CoreWebView2WebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
    {
        Content = content;
        StatusCode = statusCode;
        ReasonPhrase = reasonPhrase;
        Headers = headers;
    }

    public Stream Content { get; }

    public int StatusCode { get; }

    public string ReasonPhrase { get; }

    public string Headers { get; }
}

public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
{
    internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson)
    {
        WebMessageAsJson = webMessageAsJson;
    }

    public string WebMessageAsJson { get; }
}

public class CoreWebView2HttpRequestHeaders : List<KeyValuePair<string, string>>
{
}

public class CoreWebView2WebResourceRequest
{
    internal CoreWebView2WebResourceRequest(string uri, string method, Stream? content)
    {
        Uri = uri;
        Method = method;
        Content = content;
    }

    public string Uri { get; }

    public string Method { get; }

    public Stream? Content { get; }

    public CoreWebView2HttpRequestHeaders Headers { get; } = new();
}

public class CoreWebView2Deferral
{
    private readonly ManualResetEventSlim _completed = new();

    public void Complete() => _completed.Set();

    internal void Wait() => _completed.Wait();
}

public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
{
    private CoreWebView2Deferral? _deferral;

    internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request)
    {
        Request = request;
    }

    public CoreWebView2WebResourceRequest Request { get; }

    public CoreWebView2WebResourceResponse? Response { get; set; }

    public CoreWebView2Deferral GetDeferral() => _deferral ??= new CoreWebView2Deferral();

    internal void WaitForDeferral() => _deferral?.Wait();
}
