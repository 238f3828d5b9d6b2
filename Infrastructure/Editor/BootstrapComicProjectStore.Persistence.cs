/*
 * Reads and writes a project as JSON files: a manifest at the root, then for each page a folder
 * Pages/pageNNN holding page.json and one sceneNNN.scene.json per panel. Create builds a project
 * with one page and one panel and saves it. Open reads the manifest, then each page and scene file
 * in Order, and Save writes them back with folder and file names taken from Order. Domain records
 * map to DTOs with IDs as Guid strings and enums as names, and enum text that does not parse falls
 * back to a default.
 */
using System.Text.Json;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Projects;
using MeldeTro.Domain.Scenes;
using MeldeTro.Shared.Messages;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// This file marks a folder as a project: Create refuses to write over it, and ReadManifest
    /// fails without it.
    /// </summary>
    internal const string ManifestFileName = "meldetro.json";
    private const string PageDocumentFileName = "page.json";
    /// <summary>
    /// Stamped only on newly created projects; Open keeps whatever version the manifest holds.
    /// </summary>
    private const string CurrentFormatVersion = "1.0";

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; every read and
    /// write here uses these options, including the avatar config round trip.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    /// <summary>
    /// AvatarConfigJson holds the avatar config as JSON text: Open serializes the manifest's object
    /// into it and Save parses it back.
    /// </summary>
    internal sealed record BootstrapProjectDefinition(
        ProjectId ProjectId,
        string Name,
        string Author,
        string RootDirectory,
        string FormatVersion,
        DateTimeOffset CreatedAtUtc,
        DateTimeOffset UpdatedAtUtc,
        IReadOnlyList<BootstrapPageDefinition> Pages,
        IReadOnlyList<GlobalCustomExpressionDto>? GlobalCustomExpressions,
        string? AvatarConfigJson);

    /// <summary>
    /// Order sets both the sort position and, on save, the page's folder name.
    /// </summary>
    internal sealed record BootstrapPageDefinition(
        PageId PageId,
        string Title,
        int Order,
        IReadOnlyList<BootstrapPanelDefinition> Panels);

    /// <summary>
    /// The project lives in &lt;destination&gt;/&lt;trimmed name&gt;, so a name of " Saga " under a
    /// Comics folder gives Comics/Saga.
    /// </summary>
    public static BootstrapProjectDefinition Create(string projectName, string author, string destinationDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectName);
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationDirectory);

        var name = projectName.Trim();
        var rootDirectory = Path.GetFullPath(Path.Combine(destinationDirectory, name));
        // Only the manifest is checked, so a folder that exists without one is reused, and the
        // files already in it are kept.
        if (File.Exists(Path.Combine(rootDirectory, ManifestFileName)))
        {
            throw new InvalidOperationException($"Ya existe un proyecto en '{rootDirectory}'.");
        }

        var now = DateTimeOffset.UtcNow;
        // The first slot of the single-panel layout supplies the title and bounds of the only
        // panel.
        var (panelTitle, bounds) = BootstrapPageLayouts.Resolve("single")[0];
        // The panel and its embedded scene share one SceneId.
        var sceneId = SceneId.New();
        var panel = new BootstrapPanelDefinition(
            PanelId.New(),
            sceneId,
            panelTitle,
            0,
            bounds,
            PanelFraming.Default,
            null,
            new BootstrapSceneDefinition(sceneId, panelTitle, CameraState.CreateDefault(), SceneComposition.CreateDefault(), [], [], []));
        // A blank author falls back to the OS user name; the created and updated times start out
        // equal.
        var definition = new BootstrapProjectDefinition(
            ProjectId.New(),
            name,
            string.IsNullOrWhiteSpace(author) ? Environment.UserName : author.Trim(),
            rootDirectory,
            CurrentFormatVersion,
            now,
            now,
            [new BootstrapPageDefinition(PageId.New(), "Pagina 1", 0, [panel])],
            null,
            null);

        // The files are written before returning, so the new project can be opened at once.
        Save(rootDirectory, definition);
        return definition;
    }

    public static BootstrapProjectDefinition Open(string projectPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectPath);

        // Accepts either the manifest file or the project folder; any path that exists as a file
        // is treated as a file inside the project folder.
        var rootDirectory = Path.GetFullPath(File.Exists(projectPath) ? Path.GetDirectoryName(projectPath)! : projectPath);
        var manifest = ReadManifest(rootDirectory);
        // Pages and panels are sorted by Order, but each page folder is located by the folder name
        // stored in the manifest.
        var pages = manifest.Pages
            .OrderBy(page => page.Order)
            .Select(pageReference =>
            {
                var pageDirectory = Path.Combine(rootDirectory, "Pages", pageReference.FolderName);
                var pageDocument = ReadJson<PageDocumentDto>(Path.Combine(pageDirectory, PageDocumentFileName));
                // A page.json without panels gives an empty page; scene file names come from
                // page.json. Guid.Parse throws FormatException on a malformed ID, which ends the
                // whole open.
                var panels = (pageDocument.Panels ?? [])
                    .OrderBy(panel => panel.Order)
                    .Select(panel => new BootstrapPanelDefinition(
                        new PanelId(Guid.Parse(panel.PanelId)),
                        new SceneId(Guid.Parse(panel.SceneId)),
                        panel.Title,
                        panel.Order,
                        new PanelBounds(panel.Bounds.X, panel.Bounds.Y, panel.Bounds.Width, panel.Bounds.Height),
                        new PanelFraming(panel.Framing.Zoom, panel.Framing.FocusX, panel.Framing.FocusY),
                        string.IsNullOrWhiteSpace(panel.ThumbnailPath) ? null : panel.ThumbnailPath,
                        MapSceneDefinition(panel, ReadJson<SceneDocumentDto>(Path.Combine(pageDirectory, panel.SceneFileName)))))
                    .ToList();
                return new BootstrapPageDefinition(new PageId(Guid.Parse(pageReference.PageId)), pageReference.Title, pageReference.Order, panels);
            })
            .ToList();

        // The avatar config object is turned back into JSON text, and a missing config stays null.
        return new BootstrapProjectDefinition(
            new ProjectId(Guid.Parse(manifest.ProjectId)),
            manifest.Name,
            manifest.Author,
            rootDirectory,
            manifest.FormatVersion,
            manifest.CreatedAtUtc,
            manifest.UpdatedAtUtc,
            pages,
            manifest.GlobalCustomExpressions,
            manifest.AvatarConfig is null ? null : JsonSerializer.Serialize(manifest.AvatarConfig, JsonOptions));
    }

    /// <summary>
    /// Creates the Assets and Thumbnails folders even when they are empty, then writes each page's
    /// scene files and page.json, and writes the manifest last.
    /// </summary>
    public static void Save(string rootDirectory, BootstrapProjectDefinition definition)
    {
        Directory.CreateDirectory(Path.Combine(rootDirectory, "Assets"));
        Directory.CreateDirectory(Path.Combine(rootDirectory, "Thumbnails"));

        var pageReferences = new List<ProjectPageReferenceDto>();
        foreach (var page in definition.Pages.OrderBy(page => page.Order))
        {
            // The number is 1-based and zero-padded from Order: Order 0 gives page001 and Order 11
            // gives page012.
            var folderName = $"page{page.Order + 1:000}";
            var pageDirectory = Path.Combine(rootDirectory, "Pages", folderName);
            Directory.CreateDirectory(pageDirectory);

            // Scene file names use the same 1-based padding from panel Order, scene001.scene.json
            // for Order 0, matching the files written below.
            var panels = page.Panels
                .OrderBy(panel => panel.Order)
                .Select(panel => new PagePanelDto(
                    panel.PanelId.ToString(),
                    panel.SceneId.ToString(),
                    panel.Title,
                    panel.Order,
                    new PanelBoundsDto(panel.Bounds.X, panel.Bounds.Y, panel.Bounds.Width, panel.Bounds.Height),
                    new PanelFramingDto(panel.Framing.Zoom, panel.Framing.FocusX, panel.Framing.FocusY),
                    $"scene{panel.Order + 1:000}.scene.json",
                    panel.ThumbnailPath ?? string.Empty,
                    panel.Scene.Composition.IsReusableTemplate,
                    panel.Scene.Composition.ReusableTemplateName))
                .ToList();
            // Writes one scene file per panel into the page folder, overwriting any file with the
            // same name.
            foreach (var panel in page.Panels)
            {
                WriteJson(Path.Combine(pageDirectory, $"scene{panel.Order + 1:000}.scene.json"), MapSceneDocument(panel.Scene));
            }

            WriteJson(Path.Combine(pageDirectory, PageDocumentFileName), new PageDocumentDto(page.PageId.ToString(), page.Title, page.Order, panels));
            pageReferences.Add(new ProjectPageReferenceDto(page.PageId.ToString(), page.Title, page.Order, folderName));
        }

        // The manifest records the folder name chosen for each page, which Open uses to find it.
        WriteJson(Path.Combine(rootDirectory, ManifestFileName), new ProjectManifestDto(
            definition.ProjectId.ToString(),
            definition.Name,
            definition.Author,
            definition.FormatVersion,
            definition.CreatedAtUtc,
            definition.UpdatedAtUtc,
            pageReferences,
            definition.GlobalCustomExpressions,
            string.IsNullOrWhiteSpace(definition.AvatarConfigJson)
                ? null
                : JsonSerializer.Deserialize<AvatarConfigDto>(definition.AvatarConfigJson, JsonOptions)));
    }

    /// <summary>
    /// Changes only the manifest's name and updated time, and the project folder keeps its old
    /// name. Returns the trimmed name.
    /// </summary>
    public static string Rename(string projectRoot, string newName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(newName);

        var manifest = ReadManifest(projectRoot);
        var normalizedName = newName.Trim();
        WriteJson(Path.Combine(projectRoot, ManifestFileName), manifest with { Name = normalizedName, UpdatedAtUtc = DateTimeOffset.UtcNow });
        return normalizedName;
    }

    /// <summary>
    /// Produces the same document as a .scene.json file, as one JSON string.
    /// </summary>
    public static string SerializeSceneDefinition(BootstrapSceneDefinition scene)
    {
        return JsonSerializer.Serialize(MapSceneDocument(scene), JsonOptions);
    }

    /// <summary>
    /// Builds a placeholder panel DTO, with an empty ID, bounds 0,0 to 1,1 and zoom 1 centred at
    /// 0.5,0.5, for MapSceneDefinition. A blank title becomes "Panel", and the JSON text null
    /// throws here.
    /// </summary>
    public static BootstrapSceneDefinition DeserializeSceneDefinition(string sceneJson, string? title)
    {
        var sceneDocument = JsonSerializer.Deserialize<SceneDocumentDto>(sceneJson, JsonOptions)
            ?? throw new InvalidOperationException("El JSON de la escena esta vacio.");
        var panelTitle = string.IsNullOrWhiteSpace(title) ? "Panel" : title.Trim();
        var panelDocument = new PagePanelDto(string.Empty, sceneDocument.SceneId, panelTitle, 0, new PanelBoundsDto(0f, 0f, 1f, 1f), new PanelFramingDto(1f, 0.5f, 0.5f), string.Empty, string.Empty);
        return MapSceneDefinition(panelDocument, sceneDocument);
    }

    /// <summary>
    /// Throws FileNotFoundException, carrying the manifest path, when the folder holds no manifest.
    /// </summary>
    private static ProjectManifestDto ReadManifest(string rootDirectory)
    {
        var manifestPath = Path.Combine(rootDirectory, ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            throw new FileNotFoundException($"La carpeta '{rootDirectory}' no contiene un proyecto MeldeTro ({ManifestFileName}).", manifestPath);
        }

        return ReadJson<ProjectManifestDto>(manifestPath);
    }

    /// <summary>
    /// A file containing JSON null is reported as empty with InvalidDataException; malformed JSON
    /// raises JsonException from the serializer.
    /// </summary>
    private static T ReadJson<T>(string path)
    {
        return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions)
            ?? throw new InvalidDataException($"El archivo '{path}' esta vacio.");
    }

    /// <summary>
    /// Replaces any existing file at the path with the serialized value.
    /// </summary>
    private static void WriteJson<T>(string path, T value)
    {
        File.WriteAllText(path, JsonSerializer.Serialize(value, JsonOptions));
    }

    /// <summary>
    /// A null list stays null, so an absent list is still absent after mapping; entries with blank
    /// names are dropped.
    /// </summary>
    private static IReadOnlyList<CustomExpression>? MapCustomExpressions(IReadOnlyList<CustomExpressionDto>? expressions)
    {
        return expressions?
            .Where(expression => !string.IsNullOrWhiteSpace(expression.Name))
            .Select(expression => new CustomExpression(expression.Name, expression.MorphTargetWeights))
            .ToList();
    }

    /// <summary>
    /// A null list becomes empty and blank keys are dropped. Type text matches case-insensitively
    /// and falls back to Number when it fails to parse: "boolean" gives Boolean, but "text" gives
    /// Number.
    /// </summary>
    private static IReadOnlyList<RuntimeVariableDefinition> MapRuntimeVariables(IReadOnlyList<RuntimeVariableDto>? variables)
    {
        return (variables ?? [])
            .Where(variable => !string.IsNullOrWhiteSpace(variable.Key))
            .Select(variable => new RuntimeVariableDefinition(
                variable.Key,
                Enum.TryParse<RuntimeVariableType>(variable.Type, ignoreCase: true, out var type) ? type : RuntimeVariableType.Number,
                variable.NumberValue,
                variable.StringValue,
                variable.BooleanValue,
                variable.Description))
            .ToList();
    }

    /// <summary>
    /// A script needs a non-blank ID and name. Trigger and action types that fail to parse become
    /// 0, and a null action list becomes empty.
    /// </summary>
    private static IReadOnlyList<RuntimeScriptDefinition> MapRuntimeScripts(IReadOnlyList<RuntimeScriptDto>? scripts)
    {
        return (scripts ?? [])
            .Where(script => !string.IsNullOrWhiteSpace(script.ScriptId) && !string.IsNullOrWhiteSpace(script.Name))
            .Select(script => new RuntimeScriptDefinition(
                script.ScriptId,
                script.Name,
                script.IsEnabled,
                Enum.TryParse<RuntimeScriptTrigger>(script.Trigger, ignoreCase: true, out var trigger) ? trigger : default,
                script.TargetSensorId,
                (script.Actions ?? [])
                    .Select(action => new RuntimeScriptAction(
                        Enum.TryParse<RuntimeScriptActionType>(action.Type, ignoreCase: true, out var actionType) ? actionType : default,
                        action.VariableKey, action.NumberValue, action.StringValue, action.BooleanValue, action.TargetNodeId,
                        action.TimeSeconds, action.Message, action.OverlayId, action.AssetId, action.ColorHex, action.Intensity,
                        action.Darkness, action.Volume, action.Loop, action.Space, action.X, action.Y, action.Z, action.ParentNodeId,
                        action.DurationSeconds, action.Easing, action.LookAtContinuous, action.LookAtAxisLock))
                    .ToList(),
                script.OwnerNodeId))
            .ToList();
    }

    /// <summary>
    /// Types are written as enum names, which the case-insensitive parse on read accepts.
    /// </summary>
    private static IReadOnlyList<RuntimeVariableDto> MapRuntimeVariablesDto(IReadOnlyList<RuntimeVariableDefinition> variables)
    {
        return variables
            .Select(variable => new RuntimeVariableDto(
                variable.Key, variable.Type.ToString(), variable.NumberValue, variable.StringValue, variable.BooleanValue, variable.Description))
            .ToList();
    }

    /// <summary>
    /// Maps field for field in the reverse direction of MapRuntimeScripts, writing the trigger and
    /// action types through ToString.
    /// </summary>
    private static IReadOnlyList<RuntimeScriptDto> MapRuntimeScriptsDto(IReadOnlyList<RuntimeScriptDefinition> scripts)
    {
        return scripts
            .Select(script => new RuntimeScriptDto(
                script.ScriptId,
                script.Name,
                script.IsEnabled,
                script.Trigger.ToString(),
                script.TargetSensorId,
                script.Actions
                    .Select(action => new RuntimeScriptActionDto(
                        action.Type.ToString(), action.VariableKey, action.NumberValue, action.StringValue, action.BooleanValue,
                        action.TargetNodeId, action.TimeSeconds, action.Message, action.OverlayId, action.AssetId, action.ColorHex,
                        action.Intensity, action.Darkness, action.Volume, action.Loop, action.Space, action.X, action.Y, action.Z,
                        action.ParentNodeId, action.DurationSeconds, action.Easing, action.LookAtContinuous, action.LookAtAxisLock))
                    .ToList(),
                script.OwnerNodeId))
            .ToList();
    }
}
