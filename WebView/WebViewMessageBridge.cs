/*
 * Connects a WinForms WebView2 control to the web app through JSON envelopes and intercepted HTTP
 * requests. InitializeAsync must run first: it creates the core, hooks both event handlers and
 * then navigates. After that, SendAsync and SendErrorAsync post envelopes to the page, and
 * incoming web messages are deserialized and raised as MessageReceived. MapLocalFolder records
 * host-to-folder mappings and adds request filters. OnWebResourceRequested then answers filtered
 * requests, either through CustomRequestHandler for /bridge-upload/ or from those folders, with
 * CORS headers and a path check that keeps files inside the mapped root.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeTro.Shared.Messages;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MeldeTro.WebView;

internal sealed class WebViewMessageBridge
{
    /// <summary>
    /// Each prefix ends with a slash, so stripping it leaves a path relative to the mapped folder,
    /// and a bare "/project-content" does not match.
    /// </summary>
    private const string ProjectContentPathPrefix = "/project-content/";
    private const string GlobalLibraryContentPathPrefix = "/global-library-content/";
    private const string BridgeUploadPathPrefix = "/bridge-upload/";
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, so the same options work for
    /// outgoing and incoming envelopes.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false
    };

    private readonly WebView2 _webView;
    /// <summary>
    /// Maps virtual host name to a full folder path; case-insensitive because URI host names are.
    /// Re-mapping a host replaces its folder.
    /// </summary>
    private readonly Dictionary<string, string> _localFolderMappings = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds both host names and host-plus-prefix keys, so each request filter is added to the core
    /// only once however often MapLocalFolder runs.
    /// </summary>
    private readonly HashSet<string> _registeredResourceHosts = new(StringComparer.OrdinalIgnoreCase);

    static WebViewMessageBridge()
    {
        // The converter is added in the static constructor, so it is present before any
        // serialization; System.Text.Json rejects changes to options once they have been used.
        JsonOptions.Converters.Add(new JsonStringEnumConverter());
    }

    public WebViewMessageBridge(WebView2 webView)
    {
        _webView = webView ?? throw new ArgumentNullException(nameof(webView));
    }

    public event EventHandler<BridgeMessageReceivedEventArgs>? MessageReceived;

    /// <summary>
    /// Optional async callback to handle custom HTTP requests (e.g. /bridge-upload/...).
    /// When set, TryHandleCustomRequest intercepts matching requests and calls this handler.
    /// </summary>
    public Func<WebViewCustomRequest, Task<WebViewCustomResponse>>? CustomRequestHandler { get; set; }

    /// <summary>
    /// Represents a request forwarded to <see cref="CustomRequestHandler"/>.
    /// </summary>
    internal sealed record WebViewCustomRequest(
        Uri RequestUri,
        string Method,
        Stream? Content,
        IReadOnlyDictionary<string, string> Headers);

    /// <summary>
    /// Response returned by <see cref="CustomRequestHandler"/>.
    /// </summary>
    internal sealed record WebViewCustomResponse(
        int StatusCode,
        string ReasonPhrase,
        string? ContentType = "application/json",
        string? TextContent = null);

    /// <summary>
    /// The cancellation token is checked only after the core is ready and cannot abort
    /// EnsureCoreWebView2Async itself.
    /// </summary>
    public async Task InitializeAsync(Uri appUri, string? localContentRootPath = null, string? virtualHostName = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(appUri);

        await _webView.EnsureCoreWebView2Async();
        cancellationToken.ThrowIfCancellationRequested();

        _webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
        _webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
        _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;

        // The optional mapping is made only when both the folder and host are given; it is not
        // added to _localFolderMappings, so OnWebResourceRequested leaves that host to WebView2.
        if (!string.IsNullOrWhiteSpace(localContentRootPath) && !string.IsNullOrWhiteSpace(virtualHostName))
        {
            _webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                virtualHostName,
                localContentRootPath,
                CoreWebView2HostResourceAccessKind.Allow);
        }

        // Removing each handler before adding it keeps a repeated InitializeAsync from subscribing
        // twice and handling every event twice.
        _webView.CoreWebView2.WebMessageReceived -= OnWebMessageReceived;
        _webView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
        _webView.CoreWebView2.WebResourceRequested -= OnWebResourceRequested;
        _webView.CoreWebView2.WebResourceRequested += OnWebResourceRequested;
        // Without this filter WebResourceRequested never fires for upload URLs, and
        // CustomRequestHandler would not be reached.
        _webView.CoreWebView2.AddWebResourceRequestedFilter($"https://{WebEditorAppLocator.EditorHostName}/bridge-upload/*", CoreWebView2WebResourceContext.All);

        // Navigation is started last so the handlers and filters are already in place for the
        // first requests.
        _webView.Source = appUri;
    }

    public void NavigateToHtml(string html)
    {
        _webView.NavigateToString(html);
    }

    /// <summary>
    /// Requires InitializeAsync to have completed, because it uses CoreWebView2 directly.
    /// </summary>
    public void MapLocalFolder(string virtualHostName, string localFolderPath)
    {
        if (_webView.CoreWebView2 is null)
        {
            throw new InvalidOperationException("WebView2 bridge is not initialized.");
        }

        if (string.IsNullOrWhiteSpace(virtualHostName))
        {
            throw new ArgumentException("Virtual host name is required.", nameof(virtualHostName));
        }

        if (string.IsNullOrWhiteSpace(localFolderPath))
        {
            throw new ArgumentException("Local folder path is required.", nameof(localFolderPath));
        }

        // Storing the full path makes the containment check in ResolveMappedFilePath compare like
        // with like.
        var normalizedFolderPath = Path.GetFullPath(localFolderPath);
        _localFolderMappings[virtualHostName] = normalizedFolderPath;

        if (_registeredResourceHosts.Add(virtualHostName))
        {
            _webView.CoreWebView2.AddWebResourceRequestedFilter(
                $"https://{virtualHostName}/*",
                CoreWebView2WebResourceContext.All);
        }

        // The editor-host prefix filters are added on the first mapping of any host, even though
        // requests only resolve once the project or global-library host has been mapped.
        if (_registeredResourceHosts.Add(WebEditorAppLocator.EditorHostName + ProjectContentPathPrefix))
        {
            _webView.CoreWebView2.AddWebResourceRequestedFilter(
                $"https://{WebEditorAppLocator.EditorHostName}{ProjectContentPathPrefix}*",
                CoreWebView2WebResourceContext.All);
        }

        if (_registeredResourceHosts.Add(WebEditorAppLocator.EditorHostName + GlobalLibraryContentPathPrefix))
        {
            _webView.CoreWebView2.AddWebResourceRequestedFilter(
                $"https://{WebEditorAppLocator.EditorHostName}{GlobalLibraryContentPathPrefix}*",
                CoreWebView2WebResourceContext.All);
        }

        // Mapping the host natively as well lets WebView2 serve it directly. Filtered requests for
        // hosts in _localFolderMappings are still answered by OnWebResourceRequested with CORS
        // headers.
        _webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
            virtualHostName,
            normalizedFolderPath,
            CoreWebView2HostResourceAccessKind.Allow);
    }

    /// <summary>
    /// Wraps the payload in a Host-to-Web envelope with a fresh message id and the current UTC
    /// time. Pass correlationId to tie a reply to the request it answers.
    /// </summary>
    public Task SendAsync<TPayload>(
        BridgeMessageKind kind,
        string name,
        TPayload payload,
        string? correlationId = null,
        IReadOnlyDictionary<string, string>? meta = null)
    {
        if (_webView.CoreWebView2 is null)
        {
            throw new InvalidOperationException("WebView2 bridge is not initialized.");
        }

        var envelope = new BridgeMessageEnvelope
        {
            MessageId = Guid.NewGuid().ToString("D"),
            CorrelationId = correlationId,
            ProtocolVersion = BridgeProtocolVersions.V1,
            Source = BridgeEndpoint.Host,
            Target = BridgeEndpoint.Web,
            Kind = kind,
            Name = name,
            TimestampUtc = DateTimeOffset.UtcNow,
            Payload = JsonSerializer.SerializeToNode(payload, JsonOptions),
            Meta = meta
        };

        var json = JsonSerializer.Serialize(envelope, JsonOptions);
        // Posting is synchronous, so the returned task is already complete; the async shape only
        // lets callers await it.
        _webView.CoreWebView2.PostWebMessageAsJson(json);

        return Task.CompletedTask;
    }

    public Task SendErrorAsync(
        string name,
        string code,
        string message,
        string? correlationId = null,
        IReadOnlyDictionary<string, string>? details = null)
    {
        // details travels inside the error payload; meta is not set on error envelopes.
        var payload = new BridgeErrorDto(code, message, details);
        return SendAsync(BridgeMessageKind.Error, name, payload, correlationId);
    }

    /// <summary>
    /// Anything that fails to parse as an envelope, or parses to null, is dropped without an error
    /// reply, and subscribers see only well-formed envelopes.
    /// </summary>
    private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs eventArgs)
    {
        BridgeMessageEnvelope? envelope;
        try
        {
            envelope = JsonSerializer.Deserialize<BridgeMessageEnvelope>(eventArgs.WebMessageAsJson, JsonOptions);
        }
        catch (JsonException)
        {
            return;
        }

        if (envelope is null)
        {
            return;
        }

        // The event runs on the thread WebView2 raised the message on, with no copy or queueing in
        // between.
        MessageReceived?.Invoke(this, new BridgeMessageReceivedEventArgs(envelope));
    }

    /// <summary>
    /// The checks run in a fixed order: the upload handler, then mapped folders, then a preflight
    /// answer, a path check, an existence check and finally the file stream. Returning without
    /// setting Response lets WebView2 handle the request normally.
    /// </summary>
    private void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs eventArgs)
    {
        if (_webView.CoreWebView2 is null)
        {
            return;
        }

        if (!Uri.TryCreate(eventArgs.Request.Uri, UriKind.Absolute, out var requestUri))
        {
            return;
        }

        // Upload requests are tried before folder mapping, so a /bridge-upload/ path on the editor
        // host never reaches file serving while a handler is set.
        if (TryHandleCustomRequest(eventArgs, requestUri))
        {
            return;
        }

        if (!TryResolveMappedRoot(requestUri, out var mappedRoot, out var requestPath))
        {
            return;
        }

        // CORS preflight for a mapped host gets 204 with the CORS headers and no Content-Type,
        // without touching the file system.
        if (string.Equals(eventArgs.Request.Method, "OPTIONS", StringComparison.OrdinalIgnoreCase))
        {
            eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                204,
                "No Content",
                BuildCorsHeaders(null));
            return;
        }

        // A null result means the decoded path left the mapped root and gets 403, as opposed to
        // 404 for a path inside the root with no file.
        var filePath = ResolveMappedFilePath(mappedRoot, requestPath);
        if (filePath is null)
        {
            eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                403,
                "Forbidden",
                BuildCorsHeaders("text/plain"));
            return;
        }

        if (!File.Exists(filePath))
        {
            eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                404,
                "Not Found",
                BuildCorsHeaders("text/plain"));
            return;
        }

        FileStream stream;
        try
        {
            // FileShare.ReadWrite lets the file open while another writer holds it. The stream is
            // not disposed here because it becomes the body of the response.
            stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The exception message becomes the plain-text body of the 500 response.
            eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
                new MemoryStream(Encoding.UTF8.GetBytes(ex.Message)),
                500,
                "Internal Server Error",
                BuildCorsHeaders("text/plain"));
            return;
        }

        eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
            stream,
            200,
            "OK",
            BuildCorsHeaders(GetContentType(filePath)));
    }

    /// <summary>
    /// Intercepts custom HTTP requests such as /bridge-upload/... and forwards them
    /// to <see cref="CustomRequestHandler"/>. Returns true if the request was intercepted.
    /// </summary>
    private bool TryHandleCustomRequest(CoreWebView2WebResourceRequestedEventArgs eventArgs, Uri requestUri)
    {
        // All three conditions must hold. With no handler set, an upload path falls through to
        // mapped-folder resolution instead.
        if (!string.Equals(requestUri.Host, WebEditorAppLocator.EditorHostName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!requestUri.AbsolutePath.StartsWith(BridgeUploadPathPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (CustomRequestHandler == null)
        {
            return false;
        }

        // Defer the response until the handler completes (async I/O in caller)
        var deferral = eventArgs.GetDeferral();
        // The task is discarded rather than awaited because this event handler is synchronous; the
        // deferral keeps the request open until HandleCustomRequestAsync completes it.
        _ = HandleCustomRequestAsync(eventArgs, requestUri, deferral);
        return true;
    }

    private async Task HandleCustomRequestAsync(CoreWebView2WebResourceRequestedEventArgs eventArgs, Uri requestUri, CoreWebView2Deferral deferral)
    {
        try
        {
            // Headers are copied into a case-insensitive dictionary, so the handler can look them
            // up in any case; a later duplicate name overwrites an earlier one.
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var requestHeaders = eventArgs.Request.Headers;
            if (requestHeaders != null)
            {
                foreach (var header in requestHeaders)
                {
                    headers[header.Key] = header.Value;
                }
            }

            // Method falls back to "GET" when WebView2 reports none; Content is the raw request
            // body stream, null when there is none.
            var request = new WebViewCustomRequest(
                RequestUri: requestUri,
                Method: eventArgs.Request.Method ?? "GET",
                Content: eventArgs.Request.Content,
                Headers: headers);

            // The null-forgiving operator relies on TryHandleCustomRequest having checked the
            // handler just before this call.
            var response = await CustomRequestHandler!(request);

            Stream content;
            // Null or empty TextContent becomes an empty body; otherwise the text is sent as UTF-8
            // with the handler's ContentType in the CORS header set.
            if (string.IsNullOrEmpty(response.TextContent))
            {
                content = Stream.Null;
            }
            else
            {
                content = new MemoryStream(Encoding.UTF8.GetBytes(response.TextContent));
            }

            eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
                content,
                response.StatusCode,
                response.ReasonPhrase,
                BuildCorsHeaders(response.ContentType));
        }
        catch (Exception ex)
        {
            // Any failure, whether in the handler or in building the response, becomes a 500 with
            // the exception message as plain text.
            var errorBytes = Encoding.UTF8.GetBytes(ex.Message);
            var errorStream = new MemoryStream(errorBytes);
            eventArgs.Response = _webView.CoreWebView2.Environment.CreateWebResourceResponse(
                errorStream,
                500,
                "Internal Server Error",
                BuildCorsHeaders("text/plain"));
        }
        finally
        {
            // Completing the deferral in finally releases the request whether the handler
            // succeeded or threw.
            deferral.Complete();
        }
    }

    private bool TryResolveMappedRoot(Uri requestUri, out string mappedRoot, out string requestPath)
    {
        // For a directly mapped host the whole absolute path is kept; its leading slash is dropped
        // later when splitting into segments.
        if (_localFolderMappings.TryGetValue(requestUri.Host, out mappedRoot!))
        {
            requestPath = requestUri.AbsolutePath;
            return true;
        }

        if (string.Equals(requestUri.Host, WebEditorAppLocator.EditorHostName, StringComparison.OrdinalIgnoreCase) &&
            requestUri.AbsolutePath.StartsWith(ProjectContentPathPrefix, StringComparison.OrdinalIgnoreCase) &&
            _localFolderMappings.TryGetValue(WebEditorAppLocator.ProjectContentHostName, out mappedRoot!))
        {
            // Only the prefix is cut off; percent-escapes remain and are decoded per segment in
            // ResolveMappedFilePath.
            requestPath = requestUri.AbsolutePath[ProjectContentPathPrefix.Length..];
            return true;
        }

        if (string.Equals(requestUri.Host, WebEditorAppLocator.EditorHostName, StringComparison.OrdinalIgnoreCase) &&
            requestUri.AbsolutePath.StartsWith(GlobalLibraryContentPathPrefix, StringComparison.OrdinalIgnoreCase) &&
            _localFolderMappings.TryGetValue(WebEditorAppLocator.GlobalLibraryContentHostName, out mappedRoot!))
        {
            requestPath = requestUri.AbsolutePath[GlobalLibraryContentPathPrefix.Length..];
            return true;
        }

        // Out values are set to empty strings because the method must assign them even on failure;
        // callers ignore them when it returns false.
        mappedRoot = string.Empty;
        requestPath = string.Empty;
        return false;
    }

    private static string? ResolveMappedFilePath(string mappedRoot, string requestPath)
    {
        // Splitting before unescaping keeps an encoded %2F inside one segment. Empty entries from
        // leading, trailing or doubled slashes are dropped, so "/a%20b//c.png" gives ["a b",
        // "c.png"].
        var segments = requestPath
            .Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.UnescapeDataString)
            .ToArray();

        // GetFullPath collapses "." and ".." segments, and Path.Combine discards earlier parts
        // when a segment is rooted. For example, root C:\p with segments ["..", "x"] yields C:\x.
        var candidatePath = Path.GetFullPath(segments.Aggregate(mappedRoot, Path.Combine));
        // Adding the separator stops a sibling such as C:\pother from passing as inside C:\p.
        var rootWithSeparator = Path.TrimEndingDirectorySeparator(mappedRoot) + Path.DirectorySeparatorChar;
        // The root itself is accepted, which happens when there are no segments; File.Exists is
        // false for a directory, so such a request ends in 404. C:\x from the example above fails
        // both tests and returns null.
        return string.Equals(candidatePath, mappedRoot, StringComparison.OrdinalIgnoreCase) ||
               candidatePath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase)
            ? candidatePath
            : null;
    }

    /// <summary>
    /// Returns headers as one CRLF-separated string, the form CreateWebResourceResponse takes;
    /// Content-Type is left out when none is given, as for the preflight reply.
    /// </summary>
    private static string BuildCorsHeaders(string? contentType)
    {
        var headers = new List<string>();

        if (!string.IsNullOrWhiteSpace(contentType))
        {
            headers.Add($"Content-Type: {contentType}");
        }

        // Any origin may read these responses, and no-cache makes the page re-request files that
        // may have changed on disk.
        headers.Add("Access-Control-Allow-Origin: *");
        headers.Add("Access-Control-Allow-Methods: GET, OPTIONS");
        headers.Add("Access-Control-Allow-Headers: *");
        headers.Add("Cache-Control: no-cache");

        return string.Join("\r\n", headers);
    }

    internal static string GetContentType(string filePath)
    {
        // The extension is lowercased, so ".PNG" matches ".png"; a file with no extension or an
        // unlisted one is served as application/octet-stream.
        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            // 3D files
            ".vrm" => "application/octet-stream",
            ".fbx" => "application/octet-stream",
            ".glb" => "model/gltf-binary",
            ".gltf" => "model/gltf+json",
            ".bin" => "application/octet-stream",
            // Images
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".webp" => "image/webp",
            ".svg" => "image/svg+xml",
            ".gif" => "image/gif",
            ".json" => "application/json",
            // Other formats
            ".dae" => "model/vnd.collada+xml",
            ".mp3" => "audio/mpeg",
            ".wav" => "audio/wav",
            ".ogg" => "audio/ogg",
            ".m4a" => "audio/mp4",
            ".mp4" => "video/mp4",
            ".webm" => "video/webm",
            _ => "application/octet-stream",
        };
    }
}
