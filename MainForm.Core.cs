/*
 * Hosts the web editor inside a WinForms window and dispatches the messages the page sends to
 * async handlers chosen by message name. The constructor builds a dark menu with a recent-projects
 * submenu and docks a WebView2 under it. It wires a WebViewMessageBridge to that view and fills
 * the name-to-handler table. The WebView itself is initialized only when the form loads. Each
 * incoming message is routed through the table, and any failure goes back to the page as an error
 * reply. The remaining static helpers turn string ids into typed ids, map scene documents to the
 * DTOs sent to the page, and tidy paths, base64 text and generated asset names.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Projects;
using MeldeTro.Application.Scenes;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;
using Vector3Value = MeldeTro.Domain.Common.Mathematics.Vector3Value;
using MeldeTro.Infrastructure.Assets;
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
    /// <summary>
    /// The session facade is created when the field is initialized, so it already exists before the
    /// constructor body runs.
    /// </summary>
    private readonly IEditorSessionFacade _editorSessionFacade = new BootstrapEditorSessionFacade();
    private readonly GlobalModelLibrary _globalModelLibrary = new();
    /// <summary>
    /// Maps a bridge message name to the handler that serves it. The constructor fills it once and
    /// it is only read afterwards.
    /// </summary>
    private readonly Dictionary<string, Func<BridgeMessageEnvelope, Task>> _requestHandlers;
    /// <summary>
    /// Keys use a case-insensitive comparer, so a session id that differs only in letter case still
    /// finds the same pending export.
    /// </summary>
    private readonly Dictionary<string, PendingExportSession> _pendingExportSessions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds pending project-level imports, with keys compared without regard to case.
    /// Global-library imports are kept apart in the next dictionary, so one kind of import never
    /// resolves the other.
    /// </summary>
    private readonly Dictionary<string, PendingAssetImportSession> _pendingAssetImports = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, PendingAssetImportSession> _pendingGlobalAssetImports = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _ttsPreviewLock = new();
    /// <summary>
    /// Declared nullable, but the constructor always assigns it before anything else can use it.
    /// </summary>
    private readonly ToolStripMenuItem? _recientesMenuItem;
    /// <summary>
    /// The currently open project. EnsureActiveProject checks incoming project ids against it, and
    /// it stays null while no project is open.
    /// </summary>
    private ProjectDocument? _activeProject;
    private SceneComicDraftPersistenceDto? _activeSceneComicDraft;
    private IReadOnlyList<SceneComicDraftLibraryEntryDto>? _activeSceneComicDraftLibrary;
    private Process? _aiServiceProcess;
    private Process? _ttsPreviewProcess;
    private int _ttsPreviewRequest;
    /// <summary>
    /// Set only by ApplyNativePresentationFullscreen, and mirrors the last fullscreen state applied
    /// to the window.
    /// </summary>
    private bool _isNativePresentationFullscreen;

    public MainForm()
    {
        InitializeComponent();

        // A disabled placeholder item keeps the submenu from being empty before it is first
        // opened. DropDownOpening fires on every open, so the list can be rebuilt from current
        // data each time.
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
        // Runs after the item has been added, so the colour pass reaches the recent-projects entry
        // and its placeholder child.
        ApplyMenuColors(menuStrip.Items);

        // The Fill view is added before the Top menu strip. WinForms docks controls starting from
        // the back of the z-order, so the menu claims the top edge first and the view fills the
        // rest. Swapping the two Add calls would put the view underneath the menu.
        _webView = new WebView2 { Dock = DockStyle.Fill };
        Controls.Add(_webView);
        Controls.Add(menuStrip);
        // Registering the strip as MainMenuStrip lets ApplyNativePresentationFullscreen hide and
        // show it through that property.
        MainMenuStrip = menuStrip;
        BackColor = ChromeBackColor;

        // The bridge has two entry points. Named messages raise MessageReceived and are routed
        // through _requestHandlers. CustomRequestHandler is a separate hook that receives
        // HandleBridgeCustomRequestAsync.
        _bridge = new WebViewMessageBridge(_webView);
        _bridge.MessageReceived += OnBridgeMessageReceived;
        _bridge.CustomRequestHandler = HandleBridgeCustomRequestAsync;
        // Keys are compared ordinally, so a name from the page must match exactly, including case,
        // or the dispatcher rejects it. The initializer uses indexer assignments, so a repeated
        // name would silently replace the earlier handler rather than throw. A new message type
        // needs an entry here.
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
            [BridgeMessageNames.ProjectPageAdd] = HandleProjectPageAddAsync,
            [BridgeMessageNames.ProjectPageRemove] = HandleProjectPageRemoveAsync,
            [BridgeMessageNames.ProjectPageClone] = HandleProjectPageCloneAsync,
            [BridgeMessageNames.ProjectPageRename] = HandleProjectPageRenameAsync,
            [BridgeMessageNames.PageLayoutApply] = HandlePageLayoutApplyAsync,
            [BridgeMessageNames.PagePanelAdd] = HandlePagePanelAddAsync,
            [BridgeMessageNames.PagePanelRename] = HandlePagePanelRenameAsync,
            [BridgeMessageNames.PagePanelRemove] = HandlePagePanelRemoveAsync,
            [BridgeMessageNames.PagePanelClone] = HandlePagePanelCloneAsync,
            [BridgeMessageNames.PagePanelMove] = HandlePagePanelMoveAsync,
            [BridgeMessageNames.PagePanelBoundsUpdate] = HandlePagePanelBoundsUpdateAsync,
            [BridgeMessageNames.PagePanelFramingUpdate] = HandlePagePanelFramingUpdateAsync,
            [BridgeMessageNames.PagePanelThumbnailGenerate] = HandlePagePanelThumbnailGenerateAsync,
            [BridgeMessageNames.AssetsCatalogGet] = HandleAssetsCatalogGetAsync,
            [BridgeMessageNames.GlobalAssetImportConfirm] = HandleGlobalAssetImportConfirmAsync,
            [BridgeMessageNames.AssetBinaryRead] = HandleAssetBinaryReadAsync,
            [BridgeMessageNames.ThumbnailBinaryRead] = HandleThumbnailBinaryReadAsync,
            [BridgeMessageNames.AssetImportDialog] = HandleAssetImportDialogAsync,
            [BridgeMessageNames.AssetImportPick] = HandleAssetImportPickAsync,
            [BridgeMessageNames.AssetImportConfirm] = HandleAssetImportConfirmAsync,
            [BridgeMessageNames.GlobalAssetImportPick] = HandleGlobalAssetImportPickAsync,
            [BridgeMessageNames.GlobalAssetsCatalogGet] = HandleGlobalAssetsCatalogGetAsync,
            [BridgeMessageNames.EditorResourcesTreeGet] = HandleEditorResourcesTreeGetAsync,
            [BridgeMessageNames.AssetDelete] = HandleAssetDeleteAsync,
            [BridgeMessageNames.AssetMetadataUpdate] = HandleAssetMetadataUpdateAsync,
            [BridgeMessageNames.AssetThumbnailGenerate] = HandleAssetThumbnailGenerateAsync,
            [BridgeMessageNames.AssetOptimize] = HandleAssetOptimizeAsync,
            [BridgeMessageNames.AssetsOptimize] = HandleAssetsOptimizeAsync,
            [BridgeMessageNames.ProjectOptimizationStop] = HandleProjectOptimizationStopAsync,
            [BridgeMessageNames.ProjectOptimizationStatus] = HandleProjectOptimizationStatusAsync,
            [BridgeMessageNames.GeneratedImageAssetCreate] = HandleGeneratedImageAssetCreateAsync,
            [BridgeMessageNames.GlobalAssetMetadataUpdate] = HandleGlobalAssetMetadataUpdateAsync,
            [BridgeMessageNames.GlobalAssetDelete] = HandleGlobalAssetDeleteAsync,
            [BridgeMessageNames.GlobalAssetOptimize] = HandleGlobalAssetOptimizeAsync,
            [BridgeMessageNames.GlobalAssetsOptimize] = HandleGlobalAssetsOptimizeAsync,
            [BridgeMessageNames.GlobalOptimizationStop] = HandleGlobalOptimizationStopAsync,
            [BridgeMessageNames.GlobalOptimizationStatus] = HandleGlobalOptimizationStatusAsync,
            [BridgeMessageNames.GlobalAssetAddToProject] = HandleGlobalAssetAddToProjectAsync,
            [BridgeMessageNames.SceneSubSceneInsert] = HandleSceneSubSceneInsertAsync,
            [BridgeMessageNames.SceneInspectorGet] = HandleSceneInspectorGetAsync,
            [BridgeMessageNames.SceneNodeSelect] = HandleSceneNodeSelectAsync,
            [BridgeMessageNames.SceneGroupCreate] = HandleSceneGroupCreateAsync,
            [BridgeMessageNames.SceneGroupDissolve] = HandleSceneGroupDissolveAsync,
            [BridgeMessageNames.SceneGroupRename] = HandleSceneGroupRenameAsync,
            [BridgeMessageNames.SceneFormSlotCreate] = HandleSceneFormSlotCreateAsync,
            [BridgeMessageNames.SceneFormSlotUpdate] = HandleSceneFormSlotUpdateAsync,
            [BridgeMessageNames.SceneFormSlotRemove] = HandleSceneFormSlotRemoveAsync,
            [BridgeMessageNames.SceneNodeRename] = HandleSceneNodeRenameAsync,
            [BridgeMessageNames.SceneNodeTransformUpdate] = HandleSceneNodeTransformUpdateAsync,
            [BridgeMessageNames.SceneNodeLockUpdate] = HandleSceneNodeLockUpdateAsync,
            [BridgeMessageNames.SceneNodeVisibilityUpdate] = HandleSceneNodeVisibilityUpdateAsync,
            [BridgeMessageNames.SceneNodeWireframeUpdate] = HandleSceneNodeWireframeUpdateAsync,
            [BridgeMessageNames.SceneNodeMaterialUpdate] = HandleSceneNodeMaterialUpdateAsync,
            [BridgeMessageNames.SceneNodeRalbetixPropsUpdate] = HandleSceneNodeRalbetixPropsUpdateAsync,
            [BridgeMessageNames.SceneNodePhysicsUpdate] = HandleSceneNodePhysicsUpdateAsync,
            [BridgeMessageNames.SceneNodePhysicsConfigUpdate] = HandleSceneNodePhysicsConfigUpdateAsync,
            [BridgeMessageNames.SceneNodeHighlightUpdate] = HandleSceneNodeHighlightUpdateAsync,
            [BridgeMessageNames.SceneNodeCutawayUpdate] = HandleSceneNodeCutawayUpdateAsync,
            [BridgeMessageNames.SceneNodeObjectPathUpdate] = HandleSceneNodeObjectPathUpdateAsync,
            [BridgeMessageNames.SceneGroupObjectPathUpdate] = HandleSceneGroupObjectPathUpdateAsync,
            [BridgeMessageNames.SceneNodeProximitySensorsUpdate] = HandleSceneNodeProximitySensorsUpdateAsync,
            [BridgeMessageNames.SceneNodeCustomExpressionsUpdate] = HandleSceneNodeCustomExpressionsUpdateAsync,
            [BridgeMessageNames.ProjectGlobalCustomExpressionsGet] = HandleProjectGlobalCustomExpressionsGetAsync,
            [BridgeMessageNames.ProjectGlobalCustomExpressionsUpdate] = HandleProjectGlobalCustomExpressionsUpdateAsync,
            [BridgeMessageNames.ProjectAvatarConfigGet] = HandleProjectAvatarConfigGetAsync,
            [BridgeMessageNames.ProjectAvatarConfigUpdate] = HandleProjectAvatarConfigUpdateAsync,
            [BridgeMessageNames.ProjectAvatarExportStart] = HandleProjectAvatarExportStartAsync,
            [BridgeMessageNames.ExportDirectoryPick] = HandleExportDirectoryPickAsync,
            [BridgeMessageNames.ExportFileSave] = HandleExportFileSaveAsync,
            [BridgeMessageNames.ExportFileWrite] = HandleExportFileWriteAsync,
            [BridgeMessageNames.ScreensaverVideoSave] = HandleScreensaverVideoSaveAsync,
            [BridgeMessageNames.ExportStart] = HandleExportStartAsync,
            [BridgeMessageNames.ExportChunk] = HandleExportChunkAsync,
            [BridgeMessageNames.ExportCancel] = HandleExportCancelAsync,
            [BridgeMessageNames.WebPlayerExportStart] = HandleWebPlayerExportStartAsync,
            [BridgeMessageNames.VroidLaunch] = HandleVroidLaunchAsync,
            [BridgeMessageNames.AiServiceStart] = HandleAiServiceStartAsync,
            [BridgeMessageNames.AiServiceStop] = HandleAiServiceStopAsync,
            [BridgeMessageNames.AiServiceStatus] = HandleAiServiceStatusAsync,
            [BridgeMessageNames.SceneLightSettingsUpdate] = HandleSceneLightSettingsUpdateAsync,
            [BridgeMessageNames.SceneNodeVirtualCameraUpdate] = HandleSceneVirtualCameraSettingsUpdateAsync,
            [BridgeMessageNames.SceneNodeEmitterUpdate] = HandleSceneNodeEmitterUpdateAsync,
            [BridgeMessageNames.SceneNodeWaterSurfaceUpdate] = HandleSceneNodeWaterSurfaceUpdateAsync,
            [BridgeMessageNames.SceneNodeAudioEmitterUpdate] = HandleSceneNodeAudioEmitterUpdateAsync,
            [BridgeMessageNames.SceneNodeSprite2DUpdate] = HandleSceneNodeSprite2DUpdateAsync,
            [BridgeMessageNames.SceneNodeExplorationStarterPointUpdate] = HandleSceneNodeExplorationStarterPointUpdateAsync,
            [BridgeMessageNames.SceneCompositionUpdate] = HandleSceneCompositionUpdateAsync,
            [BridgeMessageNames.SceneCharacterPoseApply] = HandleSceneCharacterPoseApplyAsync,
            [BridgeMessageNames.SceneTemplateSave] = HandleSceneTemplateSaveAsync,
            [BridgeMessageNames.SceneTemplateLoad] = HandleSceneTemplateLoadAsync,
            [BridgeMessageNames.SceneTemplateExportZip] = HandleSceneTemplateExportZipAsync,
            [BridgeMessageNames.SceneTemplateImportZip] = HandleSceneTemplateImportZipAsync,
            [BridgeMessageNames.ProjectPrefabsLoad] = HandleProjectPrefabsLoadAsync,
            [BridgeMessageNames.ProjectPrefabsSave] = HandleProjectPrefabsSaveAsync,
            [BridgeMessageNames.SceneProceduralGenerate] = HandleSceneProceduralGenerateAsync,
            [BridgeMessageNames.SceneProceduralPreview] = HandleSceneProceduralPreviewAsync,
            [BridgeMessageNames.SceneProceduralList] = HandleSceneProceduralListAsync,
            [BridgeMessageNames.SceneNodeRemove] = HandleSceneNodeRemoveAsync,
            [BridgeMessageNames.SceneNodeClone] = HandleSceneNodeCloneAsync,
            [BridgeMessageNames.SceneNodeReplaceModel] = HandleSceneNodeReplaceModelAsync,
            [BridgeMessageNames.SceneNodeCreate] = HandleSceneNodeCreateAsync,
            [BridgeMessageNames.AssetInsert] = HandleAssetInsertAsync,
            [BridgeMessageNames.SceneCharacterExpressionApply] = HandleSceneCharacterExpressionApplyAsync,
            [BridgeMessageNames.SceneCharacterAnimationApply] = HandleSceneCharacterAnimationApplyAsync,
            [BridgeMessageNames.SceneCharacterPoseAdjustmentsUpdate] = HandleSceneCharacterPoseAdjustmentsUpdateAsync,
            [BridgeMessageNames.SceneCharacterPoseAssetSave] = HandleSceneCharacterPoseAssetSaveAsync,
            [BridgeMessageNames.TtsVoicesGet] = HandleTtsVoicesGetAsync,
            [BridgeMessageNames.TtsPreview] = HandleTtsPreviewAsync,
            [BridgeMessageNames.TtsStop] = HandleTtsStopAsync,
            [BridgeMessageNames.TtsAudioRender] = HandleTtsAudioRenderAsync,
            [BridgeMessageNames.EdgeTtsValidateStart] = HandleEdgeTtsValidateStartAsync,
            [BridgeMessageNames.EdgeTtsValidateProgress] = HandleEdgeTtsValidateProgressAsync,
            [BridgeMessageNames.EdgeTtsValidateCancel] = HandleEdgeTtsValidateCancelAsync,
        };

        // WebView setup is deferred to Load so the window handle exists first. The lambda is async
        // void, so the constructor returns before initialization finishes.
        Load += async (_, _) => await InitializeWebViewAsync();
    }

    /// <summary>
    /// When the built editor app cannot be located, the view starts at about:blank with no folder
    /// mapping. The generated missing-app page is then shown in its place.
    /// </summary>
    private async Task InitializeWebViewAsync()
    {
        var appUri = WebEditorAppLocator.TryGetVirtualHostUri();
        await _bridge.InitializeAsync(
            appUri ?? new Uri("about:blank"),
            appUri is null ? null : WebEditorAppLocator.GetDistFolderPath(),
            WebEditorAppLocator.EditorHostName);
        // These CoreWebView2 events are hooked only after InitializeAsync has been awaited,
        // because WebView2 leaves CoreWebView2 null until its core is initialized.
        _webView.CoreWebView2.DocumentTitleChanged += OnWebViewDocumentTitleChanged;
        _webView.CoreWebView2.ContainsFullScreenElementChanged += OnWebViewContainsFullScreenElementChanged;
        // The global model library is mapped to its host name every time. The editor resources
        // folder is mapped only when one is found.
        _bridge.MapLocalFolder(WebEditorAppLocator.GlobalLibraryContentHostName, _globalModelLibrary.RootDirectory);
        var editorResourcesFolder = WebEditorAppLocator.TryGetEditorResourcesFolderPath();
        if (editorResourcesFolder is not null)
        {
            _bridge.MapLocalFolder(WebEditorAppLocator.EditorResourcesHostName, editorResourcesFolder);
        }

        if (appUri is null)
        {
            _bridge.NavigateToHtml(WebEditorAppLocator.BuildMissingAppHtml());
        }
    }

    /// <summary>
    /// Every message from the page arrives here. The try block wraps the whole body, so any
    /// exception from this async void handler is turned into an error reply instead of escaping.
    /// WebReady is answered before the table lookup and so needs no table entry.
    /// </summary>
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
                // An unknown name is thrown rather than ignored, so the catch below tells the page
                // the message was not handled.
                throw new InvalidOperationException($"Mensaje no soportado por el host: '{envelope.Name}'.");
            }

            await handler(envelope);
        }
        catch (Exception exception)
        {
            // Every failure is reported with the ValidationError code, whatever the exception
            // type. The original name and message id are sent back so the page can match the error
            // to its request.
            await _bridge.SendErrorAsync(envelope.Name, BridgeErrorCodes.ValidationError, exception.Message, envelope.MessageId);
        }
    }

    /// <summary>
    /// May be called from any thread. Off the UI thread it queues itself through BeginInvoke and
    /// returns, so Close only ever runs on the UI thread.
    /// </summary>
    private void ExitApplication()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(ExitApplication));
            return;
        }

        Close();
    }

    /// <summary>
    /// Hides the menu and removes the border while fullscreen, and restores both otherwise.
    /// WindowState is set to Normal and then to Maximized because setting Maximized on an already
    /// maximized window does nothing. The round trip makes the window maximize again under the new
    /// border style.
    /// </summary>
    private void ApplyNativePresentationFullscreen(bool enabled)
    {
        _isNativePresentationFullscreen = enabled;
        MainMenuStrip.Visible = !enabled;
        FormBorderStyle = enabled ? FormBorderStyle.None : FormBorderStyle.Sizable;
        WindowState = FormWindowState.Normal;
        WindowState = FormWindowState.Maximized;
    }

    /// <summary>
    /// Guards project-scoped handlers. It throws when no project is open or when the id names a
    /// different project, and the dispatcher turns that exception into an error reply.
    /// </summary>
    private ProjectDocument EnsureActiveProject(ProjectId projectId)
    {
        if (_activeProject is null || _activeProject.ProjectId != projectId)
        {
            throw new InvalidOperationException("El proyecto indicado no es el proyecto abierto.");
        }

        return _activeProject;
    }

    /// <summary>
    /// Sends an unsolicited event named "scene.changed" rather than a reply. The optional
    /// correlationId lets the page tie the change to the request that caused it.
    /// </summary>
    private Task PublishSceneChangedAsync(string projectId, string pageId, string panelId, string changeType, string? correlationId = null)
    {
        return _bridge.SendAsync(
            BridgeMessageKind.Event,
            "scene.changed",
            new SceneChangedEventDto(projectId, pageId, panelId, changeType),
            correlationId);
    }

    /// <summary>
    /// Each Parse helper below hands the text to Guid.Parse, which throws on null or malformed
    /// input, so a bad id fails the request through the dispatcher's catch.
    /// </summary>
    private static ProjectId ParseProjectId(string value) => new(Guid.Parse(value));

    private static PageId ParsePageId(string value) => new(Guid.Parse(value));

    private static PanelId ParsePanelId(string value) => new(Guid.Parse(value));

    private static SceneNodeId ParseSceneNodeId(string value) => new(Guid.Parse(value));

    private static SceneNodeGroupId ParseSceneNodeGroupId(string value) => new(Guid.Parse(value));

    private static AssetId ParseAssetId(string value) => new(Guid.Parse(value));

    /// <summary>
    /// Null, empty or whitespace input gives null. Any other text must still be a valid Guid, so
    /// "abc" throws rather than returning null.
    /// </summary>
    private static AssetId? ParseOptionalAssetId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : ParseAssetId(value);

    private static SceneNodeId? ParseOptionalSceneNodeId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : ParseSceneNodeId(value);

    /// <summary>
    /// A best-effort delete: blank or missing paths do nothing and every exception is swallowed, so
    /// callers can use it for cleanup without guarding it.
    /// </summary>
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

    /// <summary>
    /// The dialog runs on its own STA thread. The filter offers model, image, JSON, animation and
    /// audio extensions first, then all files.
    /// </summary>
    private static IReadOnlyList<string> ShowAssetImportDialog(string importCategory) =>
        ShowOpenFileDialogOnStaThread(
            $"Importar assets ({importCategory})",
            "Assets (*.glb;*.gltf;*.vrm;*.fbx;*.dae;*.png;*.jpg;*.jpeg;*.webp;*.json;*.vrma;*.mp3;*.wav;*.ogg)|*.glb;*.gltf;*.vrm;*.fbx;*.dae;*.png;*.jpg;*.jpeg;*.webp;*.json;*.vrma;*.mp3;*.wav;*.ogg|Todos los archivos (*.*)|*.*");

    /// <summary>
    /// Copies the page's transform into the application snapshot field by field: position, rotation
    /// quaternion with W last, and scale.
    /// </summary>
    private static TransformSnapshot MapTransform(TransformDto transform)
    {
        return new TransformSnapshot(
            new MeldeTro.Application.Scenes.Vector3Value(transform.Position.X, transform.Position.Y, transform.Position.Z),
            new MeldeTro.Application.Scenes.QuaternionValue(transform.Rotation.X, transform.Rotation.Y, transform.Rotation.Z, transform.Rotation.W),
            new MeldeTro.Application.Scenes.Vector3Value(transform.Scale.X, transform.Scale.Y, transform.Scale.Z));
    }

    private static Vector3Dto MapVector(Vector3Value value) => new(value.X, value.Y, value.Z);

    /// <summary>
    /// A null path maps to null. Enum fields go out as their names via ToString, and a missing
    /// align target becomes an empty string. A null WaypointOrientations list stays null rather
    /// than becoming empty, and optional Euler and offset vectors keep their nulls.
    /// </summary>
    private static ObjectPathDto? MapObjectPathPayload(ObjectPath? path)
    {
        if (path is null)
        {
            return null;
        }

        return new ObjectPathDto(
            path.PathId,
            path.Name,
            path.Waypoints.Select(MapVector).ToList(),
            path.IsClosed,
            path.Interpolation.ToString(),
            path.AlignMode.ToString(),
            path.AlignTargetNodeId ?? string.Empty,
            path.HeightOffset,
            path.SurfaceFollowMode.ToString(),
            path.WaypointOrientations?.Select(orientation => new WaypointOrientationDto(
                orientation.Mode.ToString(),
                orientation.FreeRotationEuler is { } euler ? MapVector(euler) : null,
                orientation.LookAtTargetNodeId,
                orientation.LookAtOffset is { } offset ? MapVector(offset) : null)).ToList());
    }

    /// <summary>
    /// Builds the inspector DTO from a node document through positional arguments, so the argument
    /// order must match the SceneInspectorNodeDto constructor exactly. Light, emitter, water and
    /// starter settings pass null with the ! suppression when absent. Material, audio, sprite,
    /// camera and props become plain null when absent.
    /// </summary>
    private static SceneInspectorNodeDto MapInspectorNode(SceneInspectorNodeDocument node)
    {
        var light = node.LightSettings;
        var emitter = node.EmitterSettings;
        var water = node.WaterSurfaceSettings;
        var starter = node.ExplorationStarterPointSettings;
        // Physics, highlight and cutaway fall back to their Default or None values, so these three
        // DTOs are always present even when the node has no settings of its own.
        var physics = node.PhysicsConfig ?? PhysicsConfig.Default;
        var highlight = node.Highlight ?? SceneNodeHighlight.None;
        var cutaway = node.Cutaway ?? CutawaySettings.None;
        return new SceneInspectorNodeDto(
            node.NodeId.ToString(),
            node.Name,
            node.NodeType,
            new TransformDto(
                new Vector3Dto(node.Transform.Position.X, node.Transform.Position.Y, node.Transform.Position.Z),
                new QuaternionDto(node.Transform.Rotation.X, node.Transform.Rotation.Y, node.Transform.Rotation.Z, node.Transform.Rotation.W),
                new Vector3Dto(node.Transform.Scale.X, node.Transform.Scale.Y, node.Transform.Scale.Z)),
            node.Asset?.AssetId.ToString(),
            node.Asset?.AssetType,
            node.PoseAssetId?.ToString(),
            node.ExpressionKey,
            node.AnimationAssetId?.ToString(),
            node.AnimationNormalizedTime,
            node.AnimationRepeatCount,
            node.IsAnimationPlaying,
            node.PoseBoneAdjustments.Select(adjustment => new PoseBoneAdjustmentDto(adjustment.BoneName, adjustment.RotationX, adjustment.RotationY, adjustment.RotationZ)).ToList(),
            light is null ? null! : new SceneLightSettingsDto(light.ColorHex, light.Intensity, light.Range, light.CastShadows, light.EffectPreset.ToString(), light.AnimationPreset, light.AnimationSpeed, light.ShowBeam, light.BeamOpacity),
            emitter is null ? null! : new SceneEmitterSettingsDto(emitter.Enabled, emitter.Mode, emitter.Shape, emitter.Pattern, emitter.PayloadType, emitter.PayloadSourceId, emitter.PayloadSourceName, emitter.EmissionRate, emitter.BurstCount, emitter.MaxAliveCount, emitter.SpeedMin, emitter.SpeedMax, emitter.SpreadAngleDeg, emitter.LifetimeMinSeconds, emitter.LifetimeMaxSeconds, emitter.GravityMode, emitter.GravityScale, emitter.CollisionMode, emitter.DebugDrawShape),
            water is null ? null! : new SceneWaterSurfaceSettingsDto(water.ColorHex, water.Opacity, water.Width, water.Depth, water.WaveHeight, water.WaveSpeed, water.FoamAmount, water.DebugDrawBounds),
            starter is null ? null! : new ExplorationStarterPointSettingsDto(starter.ControllerMode, starter.MoveSpeed, starter.TurnSpeed, starter.LookSensitivity, starter.GravityEnabled, starter.JumpEnabled, starter.AllowMouseLook, starter.AllowArrowMovement, starter.AllowPointerLock, starter.MoveForwardKey, starter.MoveBackwardKey, starter.MoveLeftKey, starter.MoveRightKey),
            node.IsVisible,
            node.IsLocked,
            node.IsWireframe,
            node.IsPhysicsEnabled,
            new PhysicsConfigDto(physics.Mass, physics.Restitution, physics.Friction, physics.LinearDamping, physics.AngularDamping, physics.LockRotation, physics.ColliderScaleX, physics.ColliderScaleY, physics.ColliderScaleZ, physics.ColliderOffsetX, physics.ColliderOffsetY, physics.ColliderOffsetZ, physics.ColliderShape),
            node.IsSelected,
            new SceneNodeHighlightDto(highlight.Mode.ToString(), highlight.ColorHex, highlight.Intensity),
            new CutawaySettingsDto(cutaway.Mode.ToString(), MapVector(cutaway.ClipPlaneNormal), cutaway.ClipPlanePosition, cutaway.Opacity),
            MapObjectPathPayload(node.ObjectPath),
            node.ProximitySensors?.Select(sensor => new ProximitySensorDto(
                sensor.SensorId,
                sensor.Name,
                sensor.Enabled,
                sensor.TargetType.ToString(),
                sensor.TargetNodeId ?? string.Empty,
                sensor.ZoneShape.ToString(),
                sensor.Radius,
                MapVector(sensor.HalfExtents),
                sensor.TriggerMode.ToString(),
                sensor.HysteresisFactor,
                sensor.Actions.Select(action => new ProximitySensorActionDto(action.Type.ToString(), action.ScriptId)).ToList())).ToList(),
            node.Material is { } material
                ? new SceneNodeMaterialDto(material.TexturePreset ?? string.Empty, material.TextureAssetId?.ToString() ?? string.Empty, material.ColorHex ?? string.Empty, material.CustomTextureDataUrl)
                : null,
            node.SubSceneSourceSceneId,
            node.SubSceneSourcePanelId,
            node.SubSceneSourceName,
            node.AudioEmitterSettings is { } audio
                ? new SceneAudioEmitterSettingsDto(audio.Enabled, audio.AudioAssetId, audio.AudioAssetName, audio.Volume, audio.Loop, audio.MinDistance, audio.MaxDistance, audio.RolloffMode, audio.TargetMode, audio.AutoPlay, audio.DebugDrawRange)
                : null,
            node.Sprite2DSettings is { } sprite
                ? new Sprite2DSettingsDto(
                    sprite.InitialAnimation,
                    sprite.Billboard3D,
                    sprite.FlipX,
                    sprite.AutoFlipByDirection,
                    sprite.StateMachineEnabled,
                    sprite.StateMachineInitialState,
                    sprite.StateMachineParams?.ToDictionary(entry => entry.Key, entry => MapSpriteStateValuePayload(entry.Value)!))
                : null,
            node.ExpressionBlendWeight,
            node.VirtualCameraSettings is { } camera
                ? new SceneVirtualCameraSettingsDto(camera.FieldOfView, camera.NearClipPlane, camera.FarClipPlane, camera.DepthOfFieldEnabled, camera.FocusDistance, camera.Aperture, camera.BackgroundColorHex)
                : null,
            node.CustomExpressions?.Select(expression => new CustomExpressionDto(expression.Name, expression.MorphTargetWeights)).ToList(),
            node.RalbetixProps is { } props ? new RalbetixPropsDto(props.Tipo ?? string.Empty, props.Colision, props.Notas ?? string.Empty) : null);
    }

    /// <summary>
    /// Delegates to the bridge's own content-type lookup, so files served through the bridge and
    /// asset reads report the same type.
    /// </summary>
    private static string GetAssetContentType(string path) => WebViewMessageBridge.GetContentType(path);

    /// <summary>
    /// Returns null when either part is blank. Forward slashes become the platform separator, and
    /// GetFullPath collapses the combined path. For example, root C:\P with "assets/a.glb" gives
    /// C:\P\assets\a.glb on Windows.
    /// </summary>
    private static string? ResolveAssetFilePath(string? projectRoot, string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(projectRoot) || string.IsNullOrWhiteSpace(relativePath))
        {
            return null;
        }

        return Path.GetFullPath(Path.Combine(projectRoot, relativePath.Replace('/', Path.DirectorySeparatorChar)));
    }

    /// <summary>
    /// Strips a data-URL header. "data:image/png;base64,AAAA" gives "AAAA", while plain "AAAA" is
    /// returned trimmed. Text not starting with "data:" is never cut, and base64 itself contains no
    /// comma.
    /// </summary>
    private static string NormalizeBase64Content(string content)
    {
        var trimmed = content.Trim();
        var comma = trimmed.IndexOf(',');
        return trimmed.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma >= 0 ? trimmed.Substring(comma + 1) : trimmed;
    }

    /// <summary>
    /// Blank or whitespace-only metadata becomes null, and anything else is trimmed.
    /// </summary>
    private static string? NormalizeGeneratedMetadata(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Matching ignores case and surrounding spaces, so " IMAGE/JPEG" gives ".jpg". Null, empty or
    /// any unlisted type falls back to ".png".
    /// </summary>
    private static string ResolveGeneratedAssetExtension(string? contentType) =>
        (contentType ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "image/jpeg" or "image/jpg" => ".jpg",
            "image/webp" => ".webp",
            "image/gif" => ".gif",
            _ => ".png",
        };

    /// <summary>
    /// Trims first, then replaces each character the platform forbids in file names with '-'. On
    /// Windows "a/b:c" becomes "a-b-c". Only a name that is blank after trimming becomes "imagen";
    /// "?" alone yields "-".
    /// </summary>
    private static string SanitizeGeneratedAssetFileName(string displayName)
    {
        var fileName = displayName.Trim();
        foreach (var invalidCharacter in Path.GetInvalidFileNameChars())
        {
            fileName = fileName.Replace(invalidCharacter, '-');
        }

        return string.IsNullOrWhiteSpace(fileName) ? "imagen" : fileName;
    }

    /// <summary>
    /// Uses the round-trip "O" format on UTC time, so the text ends in Z and parses back to the
    /// same instant.
    /// </summary>
    private static string GetUtcTimestampText() => DateTime.UtcNow.ToString("O");

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive property matching, and the converter
    /// reads and writes enums as their names. Each call builds a new options instance.
    /// </summary>
    private static JsonSerializerOptions CreatePayloadJsonOptions()
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        options.Converters.Add(new JsonStringEnumConverter());
        return options;
    }
}
