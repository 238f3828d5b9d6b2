using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Infrastructure.Editor;
using MeldeTro.Shared.Messages;
using MeldeTro.WebView;
using Microsoft.Web.WebView2.WinForms;

namespace MeldeTro;

public partial class MainForm
{
    private const string SceneComicDraftFileName = "scene-comic-draft.json";
    private const string SceneComicDraftLibraryFileName = "scene-comic-draft-library.json";

    private readonly IContainer? components = null;
    private readonly WebView2 _webView;
    private readonly WebViewMessageBridge _bridge;
    private readonly IEditorSessionFacade _editorSessionFacade = new BootstrapEditorSessionFacade();
    private readonly Dictionary<string, Func<BridgeMessageEnvelope, Task>> _requestHandlers;
    private readonly Dictionary<string, PendingExportSession> _pendingExportSessions = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, PendingAssetImportSession> _pendingAssetImports = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, PendingAssetImportSession> _pendingGlobalAssetImports = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _ttsPreviewLock = new();
    private readonly ToolStripMenuItem? _recientesMenuItem;
    private ProjectDocument? _activeProject;
    private SceneComicDraftPersistenceDto? _activeSceneComicDraft;
    private IReadOnlyList<SceneComicDraftLibraryEntryDto>? _activeSceneComicDraftLibrary;
    private Process? _aiServiceProcess;
    private Process? _ttsPreviewProcess;
    private bool _isNativePresentationFullscreen;

    public MainForm()
    {
        InitializeComponent();

        _recientesMenuItem = new ToolStripMenuItem("Recientes");
        _recientesMenuItem.DropDownItems.Add(new ToolStripMenuItem("Sin proyectos recientes") { Enabled = false });
        _recientesMenuItem.DropDownOpening += OnRecientesMenuDropDownOpening;
        var menuStrip = new MenuStrip
        {
            Dock = DockStyle.Top,
            BackColor = ChromeSurfaceColor,
            ForeColor = ChromeTextColor,
            Renderer = new ToolStripProfessionalRenderer(new DarkToolStripColorTable())
        };
        menuStrip.Items.Add(_recientesMenuItem);
        ApplyMenuColors(menuStrip.Items);

        _webView = new WebView2 { Dock = DockStyle.Fill };
        Controls.Add(_webView);
        Controls.Add(menuStrip);
        MainMenuStrip = menuStrip;
        BackColor = ChromeBackColor;

        _bridge = new WebViewMessageBridge(_webView);
        _bridge.MessageReceived += OnBridgeMessageReceived;
        _bridge.CustomRequestHandler = HandleBridgeCustomRequestAsync;
        _requestHandlers = new Dictionary<string, Func<BridgeMessageEnvelope, Task>>(StringComparer.Ordinal)
        {
            [BridgeMessageNames.ProjectOpen] = HandleProjectOpenAsync,
            [BridgeMessageNames.ProjectOpenDialog] = HandleProjectOpenDialogAsync,
            [BridgeMessageNames.ProjectCreateDialog] = HandleProjectCreateDialogAsync,
            [BridgeMessageNames.ProjectCreateDirect] = HandleProjectCreateDirectAsync,
            [BridgeMessageNames.ProjectRecentList] = HandleProjectRecentListAsync,
            [BridgeMessageNames.ProjectRecentRemove] = HandleProjectRecentRemoveAsync,
            [BridgeMessageNames.ProjectExamplesList] = HandleProjectExamplesListAsync,
            [BridgeMessageNames.ProjectExampleOpen] = HandleProjectExampleOpenAsync,
            [BridgeMessageNames.ProjectSave] = HandleProjectSaveAsync,
            [BridgeMessageNames.ProjectRename] = HandleProjectRenameAsync,
            [BridgeMessageNames.ProjectStructureGet] = HandleProjectStructureGetAsync,
            [BridgeMessageNames.AppUiZoomSet] = HandleAppUiZoomSetAsync,
            [BridgeMessageNames.AppExit] = HandleAppExitAsync,
        };

        Load += async (_, _) => await InitializeWebViewAsync();
    }

    private async Task InitializeWebViewAsync()
    {
        var appUri = WebEditorAppLocator.TryGetVirtualHostUri();
        await _bridge.InitializeAsync(
            appUri ?? new Uri("about:blank"),
            appUri is null ? null : WebEditorAppLocator.GetDistFolderPath(),
            WebEditorAppLocator.EditorHostName);
        _webView.CoreWebView2.DocumentTitleChanged += OnWebViewDocumentTitleChanged;
        _webView.CoreWebView2.ContainsFullScreenElementChanged += OnWebViewContainsFullScreenElementChanged;

        if (appUri is null)
        {
            _bridge.NavigateToHtml(WebEditorAppLocator.BuildMissingAppHtml());
        }
    }

    private async void OnBridgeMessageReceived(object? sender, BridgeMessageReceivedEventArgs eventArgs)
    {
        var envelope = eventArgs.Envelope;
        try
        {
            if (envelope.Name == BridgeMessageNames.WebReady)
            {
                await PublishHostReadyAsync(envelope.MessageId);
                return;
            }

            if (!_requestHandlers.TryGetValue(envelope.Name, out var handler))
            {
                throw new InvalidOperationException($"Mensaje no soportado por el host: '{envelope.Name}'.");
            }

            await handler(envelope);
        }
        catch (Exception exception)
        {
            await _bridge.SendErrorAsync(envelope.Name, BridgeErrorCodes.ValidationError, exception.Message, envelope.MessageId);
        }
    }

    private void ExitApplication()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(ExitApplication));
            return;
        }

        Close();
    }

    private void ApplyNativePresentationFullscreen(bool enabled)
    {
        _isNativePresentationFullscreen = enabled;
        MainMenuStrip.Visible = !enabled;
        FormBorderStyle = enabled ? FormBorderStyle.None : FormBorderStyle.Sizable;
        WindowState = FormWindowState.Normal;
        WindowState = FormWindowState.Maximized;
    }

    private ProjectDocument EnsureActiveProject(ProjectId projectId)
    {
        if (_activeProject is null || _activeProject.ProjectId != projectId)
        {
            throw new InvalidOperationException("El proyecto indicado no es el proyecto abierto.");
        }

        return _activeProject;
    }

    private Task PublishSceneChangedAsync(string projectId, string pageId, string panelId, string changeType, string? correlationId = null)
    {
        return _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.changed",
            new SceneChangedEventDto(projectId, pageId, panelId, changeType),
            correlationId);
    }

    private static ProjectId ParseProjectId(string value) => new(Guid.Parse(value));

    private static PageId ParsePageId(string value) => new(Guid.Parse(value));

    private static PanelId ParsePanelId(string value) => new(Guid.Parse(value));

    private static SceneNodeId ParseSceneNodeId(string value) => new(Guid.Parse(value));

    private static SceneNodeGroupId ParseSceneNodeGroupId(string value) => new(Guid.Parse(value));

    private static AssetId ParseAssetId(string value) => new(Guid.Parse(value));

    private static AssetId? ParseOptionalAssetId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : ParseAssetId(value);

    private static SceneNodeId? ParseOptionalSceneNodeId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : ParseSceneNodeId(value);

    private static void TryDeleteFile(string? path)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
        }
    }

    private static string GetUtcTimestampText() => DateTime.UtcNow.ToString("O");

    private static JsonSerializerOptions CreatePayloadJsonOptions()
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        options.Converters.Add(new JsonStringEnumConverter());
        return options;
    }
}
