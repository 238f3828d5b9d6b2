// PageSession: the shared harness for tests that drive MainForm as Program creates it, with the WebView2 stand-in as the page.
// It runs Program.Main (services, MainForm, Application.Run) on one shared STA thread (the test run is under xvfb-run) and connects
// the stand-in's page lines (WebView2.PageInput / PageOutput) to itself instead of standard input/output.
// Only one session runs at a time: put the test class in [Collection(PageSession.Collection)].
//
//   using var page = PageSession.Start();
//   string id = page.Send("web.ready");                   // sends a request envelope without waiting
//   PageMessage reply = page.Request("project.create.direct", new { name = "Demo", destinationDirectory = dir });
//       // sends a request envelope (payload null = none), waits for the message answering it (Response or Error kind)
//   PageMessage opened = page.WaitFor("project.opened", reply.CorrelationId);   // a message by name (and correlation id)
//   reply.Kind, reply.Name, reply.Payload (JsonElement, camelCase as the page gets it), reply.Payload.GetProperty("success")
//   page.SendLine("PUT https://meldetro.app/bridge-upload/export/<jobId> /tmp/body.mp4");   // any raw page line
//   string http = page.WaitForLine(line => line.StartsWith("HTTP "));
//   page.OnUi(form => form.MainMenuStrip.Items.Count);     // runs on the UI thread with the MainForm
//   page.WaitForExit();                                     // true once Program.Main has returned
// Dispose sends app.exit if the window is still open and waits for Program.Main to return.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.Web.WebView2.WinForms;

namespace MeldeTro.Tests;

/// <summary>
/// Line keeps the raw page line, in case a test needs fields that are not parsed here.
/// </summary>
public sealed record PageMessage(string Name, string Kind, string? CorrelationId, JsonElement Payload, string Line);

public sealed class PageSession : IDisposable
{
    public const string Collection = "MainForm sessions";

    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Web defaults use camelCase property names, matching what the page sends and receives.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    // Mono's WinForms marshals through one control made on the first UI thread, so every session runs on this one STA thread.
    private static readonly BlockingCollection<Action> UiThreadJobs = StartUiThread();
    private readonly LineReader _input = new();
    private readonly LineWriter _output = new();
    private readonly ManualResetEventSlim _mainEnded = new();
    private Exception? _mainException;

    private PageSession()
    {
        // These are static properties, which is why only one session may exist at a time.
        WebView2.PageInput = _input;
        WebView2.PageOutput = _output;
        // Program is looked up by reflection because Main may be non-public.
        var main = typeof(MeldeTro.WebView.WebViewMessageBridge).Assembly.GetType("MeldeTro.Program", throwOnError: true)!
            .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!;
        // Main blocks the shared UI thread until it returns, so the next session's Main waits in
        // the queue until this one has exited.
        UiThreadJobs.Add(() =>
        {
            try
            {
                main.Invoke(null, null);
            }
            catch (Exception exception)
            {
                // The exception is kept so that a Scan timeout can report why Main ended.
                _mainException = exception;
            }
            finally
            {
                _mainEnded.Set();
            }
        });
    }

    public static PageSession Start() => new();

    public IReadOnlyList<string> Lines => _output.Lines;

    public void SendLine(string line) => _input.Add(line);

    public string Send(string name, object? payload = null)
    {
        var messageId = Guid.NewGuid().ToString("D");
        var envelope = new Dictionary<string, object?>
        {
            ["messageId"] = messageId,
            ["protocolVersion"] = "1.0",
            ["source"] = "Web",
            ["target"] = "Host",
            ["kind"] = "Command",
            ["name"] = name,
            ["timestampUtc"] = DateTimeOffset.UtcNow,
        };
        // A null payload is left out of the envelope rather than sent as null. The missing-payload
        // test depends on this.
        if (payload is not null)
        {
            envelope["payload"] = payload;
        }

        SendLine(JsonSerializer.Serialize(envelope, JsonOptions));
        return messageId;
    }

    public PageMessage Request(string name, object? payload = null)
    {
        var messageId = Send(name, payload);
        // Only Response or Error messages answer a request. Events that carry the same correlation
        // id, such as project.opened, are passed over.
        return WaitForMessage(message => message.CorrelationId == messageId && message.Kind is "Response" or "Error", $"the answer to {name}");
    }

    public PageMessage WaitFor(string name, string? correlationId = null) =>
        WaitForMessage(message => message.Name == name && (correlationId is null || message.CorrelationId == correlationId), name);

    /// <summary>
    /// Every Scan starts again from the first line, so a line that was already matched can be
    /// returned again.
    /// </summary>
    public string WaitForLine(Func<string, bool> match) => Scan(line => match(line) ? line : null, "a matching line");

    public T OnUi<T>(Func<Form, T> action)
    {
        var form = WaitForMainForm();
        return (T)form.Invoke(new Func<T>(() => action(form)));
    }

    public void OnUi(Action<Form> action) => OnUi(form =>
    {
        action(form);
        return 0;
    });

    public bool WaitForExit() => _mainEnded.Wait(Timeout);

    public void Dispose()
    {
        if (!_mainEnded.IsSet)
        {
            // This is a full app.exit envelope with an empty payload, sent as a raw line. The
            // timestamp uses the round-trip "O" format.
            SendLine("{\"messageId\":\"" + Guid.NewGuid() + "\",\"protocolVersion\":\"1.0\",\"source\":\"Web\",\"target\":\"Host\",\"kind\":\"Command\",\"name\":\"app.exit\",\"timestampUtc\":\"" + DateTimeOffset.UtcNow.ToString("O") + "\",\"payload\":{}}");
            if (!_mainEnded.Wait(TimeSpan.FromSeconds(10)))
            {
                // A dialog or message box left open (on the UI thread or on a dialog's own STA thread): cancel it, so that
                // the handler answers and the page sends app.exit. (Application.Exit would also end the next sessions'
                // message loops under Mono.)
                var form = WaitForMainForm();
                foreach (var openForm in OpenForms().Where(f => f != form))
                {
                    // BeginInvoke posts the click without waiting, so this thread is not held by a
                    // form that is busy in a modal loop.
                    openForm.BeginInvoke(new Action(() =>
                    {
                        if (openForm.CancelButton is { } cancel)
                        {
                            cancel.PerformClick();
                        }
                        else
                        {
                            openForm.Close();
                        }
                    }));
                }

                if (!_mainEnded.Wait(TimeSpan.FromSeconds(10)))
                {
                    // This is the last resort: closing the main window ends Application.Run, and
                    // with it Main.
                    form.BeginInvoke(new Action(form.Close));
                    _mainEnded.Wait(Timeout);
                }
            }
        }

        // Completing the reader makes ReadLine return null, which ends the page input. The console
        // streams are then restored for code that runs outside any session.
        _input.Complete();
        WebView2.PageInput = Console.In;
        WebView2.PageOutput = Console.Out;
    }

    private static BlockingCollection<Action> StartUiThread()
    {
        var jobs = new BlockingCollection<Action>();
        var thread = new Thread(() =>
        {
            foreach (var job in jobs.GetConsumingEnumerable())
            {
                job();
            }
        })
        {
            // This is a background thread, so the never-ending job loop does not keep the test
            // process alive.
            IsBackground = true,
            Name = "PageSession UI"
        };
        // WinForms windows and dialogs need an STA thread, and the apartment has to be set before
        // Start.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return jobs;
    }

    private static List<Form> OpenForms()
    {
        while (true)
        {
            try
            {
                // OpenForms is read from a non-UI thread and throws if a form opens or closes
                // during enumeration, so it is retried until a read succeeds.
                return System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList();
            }
            catch (InvalidOperationException)
            {
                // OpenForms changed while it was read from this thread.
            }
        }
    }

    private Form WaitForMainForm()
    {
        var deadline = DateTime.UtcNow + Timeout;
        while (DateTime.UtcNow < deadline)
        {
            // The form's handle must exist before Invoke and BeginInvoke can be used on it.
            var form = OpenForms().FirstOrDefault(f => f.Name == "MainForm" && f.IsHandleCreated);
            if (form is not null)
            {
                return form;
            }

            Thread.Sleep(50);
        }

        throw new TimeoutException("MainForm did not open.");
    }

    private PageMessage WaitForMessage(Func<PageMessage, bool> match, string what) => Scan(line =>
    {
        // Lines that are not JSON, such as the "HTTP 200" reply to an upload, are never messages.
        if (!line.StartsWith("{", StringComparison.Ordinal))
        {
            return null;
        }

        using var document = JsonDocument.Parse(line);
        var root = document.RootElement;
        var message = new PageMessage(
            root.GetProperty("name").GetString()!,
            root.GetProperty("kind").GetString()!,
            root.TryGetProperty("correlationId", out var correlation) ? correlation.GetString() : null,
            root.TryGetProperty("payload", out var payload) ? payload.Clone() : default,
            line);
        return match(message) ? message : null;
    }, what);

    private T Scan<T>(Func<string, T?> pick, string what)
        where T : class
    {
        // The deadline is fixed once for the whole call. scanned keeps its place across waits, so
        // each line is tested only once per call.
        var deadline = DateTime.UtcNow + Timeout;
        var scanned = 0;
        while (true)
        {
            var lines = _output.Lines;
            for (; scanned < lines.Count; scanned++)
            {
                if (pick(lines[scanned]) is { } found)
                {
                    return found;
                }
            }

            if (!_output.WaitForMore(deadline, scanned))
            {
                throw new TimeoutException($"No page line for {what}. Program.Main: {(_mainEnded.IsSet ? "ended " + _mainException : "running")}. Lines:\n{string.Join("\n", lines)}");
            }
        }
    }

    private sealed class LineReader : TextReader
    {
        private readonly BlockingCollection<string> _lines = new();
        private readonly CancellationTokenSource _closed = new();

        public void Add(string line) => _lines.Add(line);

        // The page is closed: lines not yet read are dropped.
        public void Complete() => _closed.Cancel();

        public override string? ReadLine()
        {
            try
            {
                // Blocks until a line arrives or Complete is called. The cancellation is turned
                // into null, which means end of input.
                return _lines.Take(_closed.Token);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }
    }

    private sealed class LineWriter : TextWriter
    {
        private readonly List<string> _lines = new();
        private readonly StringBuilder _current = new();

        public override Encoding Encoding => Encoding.UTF8;

        public IReadOnlyList<string> Lines
        {
            get
            {
                lock (_lines)
                {
                    // Returns a copy, so callers can iterate while the page keeps writing.
                    return _lines.ToList();
                }
            }
        }

        public override void Write(char value)
        {
            lock (_lines)
            {
                if (value == '\n')
                {
                    // A trailing '\r' is dropped, so CRLF output gives the same lines as LF. Text
                    // without a newline stays in _current until one arrives.
                    _lines.Add(_current.ToString().TrimEnd('\r'));
                    _current.Clear();
                    Monitor.PulseAll(_lines);
                }
                else
                {
                    _current.Append(value);
                }
            }
        }

        public override void WriteLine(string? value)
        {
            lock (_lines)
            {
                // Any partial text already written by Write(char) becomes the start of this line.
                _lines.Add(_current.Append(value).ToString());
                _current.Clear();
                Monitor.PulseAll(_lines);
            }
        }

        public bool WaitForMore(DateTime deadline, int count)
        {
            lock (_lines)
            {
                while (_lines.Count <= count)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }

                    // Monitor.Wait releases the lock until a writer pulses or the remaining time
                    // runs out. The loop then checks the count again with a newly computed
                    // remaining time.
                    Monitor.Wait(_lines, left);
                }

                return true;
            }
        }
    }
}
