/*
 * Drives the host end to end through a PageSession. Each test starts a session and sends named
 * messages such as project.create.direct, project.open or app.exit. It then checks the reply's
 * Kind, Name and Payload, and the events that follow, such as project.opened, matched by the
 * request's correlation id. Some checks run on the form's UI thread through OnUi to read the menu
 * strip or the WebView2 zoom. Two tests answer modal dialogs from another thread while the request
 * is pending. Each test gets its own temp folder, created in the constructor and deleted with its
 * contents in Dispose, and uses it as the destination for projects.
 */
namespace MeldeTro.Tests;

/// <summary>
/// Tests in one xUnit collection do not run in parallel, so sessions from classes that share
/// PageSession.Collection never overlap.
/// </summary>
[Collection(PageSession.Collection)]
public sealed class HostTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "meldetro-host-tests-" + Guid.NewGuid().ToString("N"));

    public HostTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void StartOpensWindowWithMenuAndAnswersWebReady()
    {
        using var page = PageSession.Start();

        // Send returns the message id, and WaitFor uses it to pick the host.ready event that
        // answers this web.ready.
        var id = page.Send("web.ready");

        var ready = page.WaitFor("host.ready", id);
        Assert.Contains("project.open", ready.Payload.GetProperty("supportedMessages").EnumerateArray().Select(name => name.GetString()));
        // The first item of the main menu strip is the Recientes menu, which a later test opens.
        Assert.Equal("Recientes", page.OnUi(form => form.MainMenuStrip.Items[0].Text));
    }

    [Fact]
    public void MissingPayloadIsAnsweredWithErrorAndProgramKeepsRunning()
    {
        using var page = PageSession.Start();

        // Sent with no payload at all. The host answers with an Error that carries the message
        // name, and a message text mentioning payload.
        var error = page.Request("project.open");

        Assert.Equal("Error", error.Kind);
        Assert.Equal("project.open", error.Name);
        Assert.Contains("payload", error.Payload.GetProperty("message").GetString());
        // A normal request right after the error still gets a Response, which shows the session
        // survived the bad message.
        Assert.Equal("Response", page.Request("project.recent.list", new { maxCount = 5 }).Kind);
    }

    [Fact]
    public void ProjectIsCreatedSavedRenamedAndReopened()
    {
        using var page = PageSession.Start();

        var created = page.Request("project.create.direct", new { name = "Historieta", destinationDirectory = _root });
        // The projectId comes from the project.opened event that shares the create request's
        // correlation id. The project folder path comes from the create response itself.
        var projectId = page.WaitFor("project.opened", created.CorrelationId).Payload.GetProperty("projectId").GetString();
        var projectPath = created.Payload.GetProperty("projectPath").GetString()!;
        Assert.True(File.Exists(Path.Combine(projectPath, "meldetro.json")));

        page.Request("project.save", new { projectId });
        // WaitFor is given no correlation id here, so it takes the first project.saved event. Its
        // projectRootPath must be the folder returned at creation.
        Assert.Equal(projectPath, page.WaitFor("project.saved").Payload.GetProperty("projectRootPath").GetString());
        Assert.Equal("Historieta 2", page.Request("project.rename", new { projectId, newName = "Historieta 2" }).Payload.GetProperty("name").GetString());

        // Reopening from disk must show the renamed name, both in project.opened and in
        // project.structure.get.
        var opened = page.Request("project.open", new { projectPath });
        Assert.True(opened.Payload.GetProperty("success").GetBoolean());
        Assert.Equal("Historieta 2", page.WaitFor("project.opened", opened.CorrelationId).Payload.GetProperty("name").GetString());
        var structure = page.Request("project.structure.get", new { projectId });
        Assert.Equal("Historieta 2", structure.Payload.GetProperty("name").GetString());
    }

    [Fact]
    public void RecentProjectsAreListedInThePageAndTheRecientesMenuAndCanBeRemoved()
    {
        using var page = PageSession.Start();
        var created = page.Request("project.create.direct", new { name = "Reciente", destinationDirectory = _root });
        var projectId = created.Payload.GetProperty("projectId").GetString();

        // Creating a project is enough to put it in the recent list; no save or open is needed.
        Assert.Contains(RecentIds(page), id => id == projectId);
        // The Recientes drop-down is shown and hidden on the UI thread around reading its items.
        // Each item's tool tip holds a project path, and one of them must equal the new project's
        // path.
        var menuTexts = page.OnUi(form =>
        {
            var recientes = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
            recientes.ShowDropDown();
            var texts = recientes.DropDownItems.Cast<ToolStripItem>().Select(item => item.ToolTipText).ToList();
            recientes.HideDropDown();
            return texts;
        });
        Assert.Contains(created.Payload.GetProperty("projectPath").GetString(), menuTexts);

        // After removal the project id is gone from the list the page receives.
        Assert.True(page.Request("project.recent.remove", new { projectId }).Payload.GetProperty("success").GetBoolean());
        Assert.DoesNotContain(RecentIds(page), id => id == projectId);
    }

    [Fact]
    public void ExampleProjectsBesideTheProgramAreListedAndOpened()
    {
        // Ejemplos is a folder beside the test binaries. The test creates a project there and
        // deletes the whole folder in finally.
        var examples = Path.Combine(AppContext.BaseDirectory, "Ejemplos");
        using var page = PageSession.Start();
        try
        {
            page.Request("project.create.direct", new { name = "Ejemplo " + Guid.NewGuid().ToString("N"), destinationDirectory = examples });

            var list = page.Request("project.examples.list");
            // The last listed entry is opened. Its rootDirectory is sent as projectPath, and its
            // projectId must match the one reported by project.opened.
            var example = list.Payload.GetProperty("entries").EnumerateArray().Last();
            var opened = page.Request("project.example.open", new { projectPath = example.GetProperty("rootDirectory").GetString() });

            Assert.True(opened.Payload.GetProperty("success").GetBoolean());
            Assert.Equal(example.GetProperty("projectId").GetString(), page.WaitFor("project.opened", opened.CorrelationId).Payload.GetProperty("projectId").GetString());
        }
        finally
        {
            Directory.Delete(examples, recursive: true);
        }
    }

    [Fact]
    public void OpenDialogOpensTheChosenProjectFolder()
    {
        using var page = PageSession.Start();
        var projectPath = page.Request("project.create.direct", new { name = "Abrir", destinationDirectory = _root }).Payload.GetProperty("projectPath").GetString();

        // Next is called before the request that shows the open dialog, and its result is waited
        // on afterwards with the session timeout. The assertion below expects the chosen path to
        // equal the initialPath sent in the request.
        var answered = DialogAnswer.Next();
        var response = page.Request("project.open.dialog", new { initialPath = projectPath });
        answered.Wait(PageSession.Timeout);

        Assert.Equal(projectPath, response.Payload.GetProperty("selectedPath").GetString());
        Assert.Equal("Abrir", page.WaitFor("project.opened", response.CorrelationId).Payload.GetProperty("name").GetString());
    }

    [Fact]
    public void CreateDialogCreatesTheProjectFromItsThreeFields()
    {
        using var page = PageSession.Start();
        // The background task starts before the request because the response carries the created
        // project, which only exists once the dialog has been filled and accepted.
        var filled = Task.Run(() =>
        {
            var dialog = WaitForForm("Nuevo proyecto");
            // Invoke runs the edits on the dialog's own UI thread. The text boxes of its first
            // child container are taken in order as name, author and destination folder.
            dialog.Invoke(new Action(() =>
            {
                var boxes = dialog.Controls[0].Controls.OfType<TextBox>().ToList();
                boxes[0].Text = "Desde dialogo";
                boxes[1].Text = "Autora";
                boxes[2].Text = _root;
                ((Button)dialog.AcceptButton).PerformClick();
            }));
        });

        var response = page.Request("project.create.dialog", new { });
        filled.Wait(PageSession.Timeout);

        Assert.True(response.Payload.GetProperty("success").GetBoolean());
        // The project folder is created inside the chosen destination, so its path starts with the
        // temp root.
        Assert.StartsWith(_root, response.Payload.GetProperty("projectPath").GetString());
        Assert.Equal("Desde dialogo", page.WaitFor("project.opened", response.CorrelationId).Payload.GetProperty("name").GetString());
    }

    [Fact]
    public void ZoomIsAppliedToTheWebView()
    {
        using var page = PageSession.Start();

        // A zoomPercent of 125 must become a WebView2 ZoomFactor of exactly 1.25.
        Assert.True(page.Request("app.ui.zoom.set", new { zoomPercent = 125 }).Payload.GetProperty("success").GetBoolean());

        Assert.Equal(1.25, page.OnUi(form => form.Controls.OfType<Microsoft.Web.WebView2.WinForms.WebView2>().Single().ZoomFactor));
    }

    [Fact]
    public void ExitClosesTheWindowAndEndsProgramMain()
    {
        using var page = PageSession.Start();

        Assert.True(page.Request("app.exit", new { }).Payload.GetProperty("success").GetBoolean());

        // WaitForExit returning true shows that closing the window through app.exit ended the
        // program's main loop.
        Assert.True(page.WaitForExit());
    }

    /// <summary>
    /// Asks for up to 20 entries. ToList enumerates the reply once, so every assertion sees the
    /// same snapshot.
    /// </summary>
    private static IEnumerable<string?> RecentIds(PageSession page) =>
        page.Request("project.recent.list", new { maxCount = 20 }).Payload.GetProperty("entries").EnumerateArray()
            .Select(entry => entry.GetProperty("projectId").GetString()).ToList();

    /// <summary>
    /// Polls Application.OpenForms every 100 ms for a visible form whose caption matches exactly.
    /// It gives up with a TimeoutException after PageSession.Timeout.
    /// </summary>
    private static Form WaitForForm(string text)
    {
        var deadline = DateTime.UtcNow + PageSession.Timeout;
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                // OpenForms can change while another thread enumerates it. The resulting
                // InvalidOperationException is swallowed and the scan retried on the next pass.
                var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == text && f.Visible);
                if (form is not null)
                {
                    return form;
                }
            }
            catch (InvalidOperationException)
            {
            }

            Thread.Sleep(100);
        }

        throw new TimeoutException($"'{text}' did not open.");
    }
}
