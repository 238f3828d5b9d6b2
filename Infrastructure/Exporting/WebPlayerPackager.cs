using System.Text.Json;
using System.Text.RegularExpressions;

namespace MeldeTro.Infrastructure.Exporting;

/// <summary>
/// Empaqueta la build del webplayer (dist-player) junto con el JSON de escena y sus assets
/// como carpeta, HTML unico, fondo de escritorio o salvapantallas.
/// </summary>
public sealed class WebPlayerPackager
{
    public const string SceneFileName = "scene.json";
    public const string AssetsFolderName = "assets";
    public const string ScreenSaverHostExecutableName = "MeldeTro.ScreenSaver.exe";

    private const string IndexFileName = "index.html";

    /// <summary>
    /// Only script tags with a double-quoted src and an empty body match; the attributes before and
    /// after src are captured so inlining keeps them.
    /// </summary>
    private static readonly Regex ScriptSourcePattern = new(
        "<script(?<before>[^>]*?)\\ssrc=\"(?<src>[^\"]+)\"(?<after>[^>]*)>\\s*</script>",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// The lookahead finds rel="stylesheet" anywhere in the tag, before or after href.
    /// </summary>
    private static readonly Regex StylesheetPattern = new(
        "<link(?=[^>]*rel=\"stylesheet\")[^>]*href=\"(?<href>[^\"]+)\"[^>]*>",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Singleline lets the title span lines; the lazy match stops at the first closing tag.
    /// </summary>
    private static readonly Regex TitlePattern = new("<title>.*?</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Copia el webplayer a <paramref name="destinationFolder"/>, escribe scene.json y los assets en assets/.
    /// </summary>
    public Task<string> PackageFolderAsync(
        string destinationFolder,
        string playerDistFolder,
        string sceneJson,
        List<WebPlayerAssetFile> assets,
        IProgress<int> progress)
        => Task.Run(() => WriteFolder(destinationFolder, playerDistFolder, sceneJson, assets, progress));

    /// <summary>
    /// Igual que la carpeta, con el titulo del fondo de escritorio en index.html.
    /// </summary>
    public Task<string> PackageWallpaperAsync(
        string destination,
        string playerDistFolder,
        string sceneJson,
        List<WebPlayerAssetFile> assets,
        string title,
        IProgress<int> progress)
        => Task.Run(() =>
        {
            WriteFolder(destination, playerDistFolder, sceneJson, assets, progress);
            var indexPath = Path.Combine(destination, IndexFileName);
            var html = File.ReadAllText(indexPath);
            var titleElement = $"<title>{System.Net.WebUtility.HtmlEncode(title)}</title>";
            // Only the first title is replaced. Without one it goes before "</head>", an
            // exact-case match, and without that the HTML stays unchanged.
            html = TitlePattern.IsMatch(html)
                ? TitlePattern.Replace(html, _ => titleElement, 1)
                : html.Replace("</head>", titleElement + "</head>");
            File.WriteAllText(indexPath, html);
            return destination;
        });

    /// <summary>
    /// Escribe un unico HTML con los scripts y estilos del webplayer, la escena y los assets (data URL) incrustados.
    /// </summary>
    public Task<string> PackageSingleFileAsync(
        string outputFile,
        string playerDistFolder,
        string sceneJson,
        List<WebPlayerAssetFile> assets,
        IProgress<int> progress)
        => Task.Run(() =>
        {
            var html = File.ReadAllText(GetRequiredIndexPath(playerDistFolder));
            // References that don't resolve, such as absolute URLs or missing files, stay as they
            // were.
            html = ScriptSourcePattern.Replace(html, match =>
            {
                var scriptPath = ResolveDistFile(playerDistFolder, match.Groups["src"].Value);
                return scriptPath is null
                    ? match.Value
                    : $"<script{match.Groups["before"].Value}{match.Groups["after"].Value}>{EscapeForScript(File.ReadAllText(scriptPath))}</script>";
            });
            html = StylesheetPattern.Replace(html, match =>
            {
                var stylePath = ResolveDistFile(playerDistFolder, match.Groups["href"].Value);
                // Only the file contents carry over; the link's other attributes are dropped.
                return stylePath is null ? match.Value : $"<style>{File.ReadAllText(stylePath)}</style>";
            });
            progress.Report(30);

            // Keys are ordinal, so a later asset with the same FileName replaces an earlier one.
            var assetUrls = new Dictionary<string, string>(StringComparer.Ordinal);
            for (var index = 0; index < assets.Count; index++)
            {
                var asset = assets[index];
                assetUrls[asset.FileName] = $"data:{asset.MimeType};base64,{Convert.ToBase64String(File.ReadAllBytes(asset.SourceFilePath))}";
                // Assets fill 30 to 90, e.g. with 4 assets: 45, 60, 75, 90. With none the loop
                // never divides.
                progress.Report(30 + (int)((index + 1) * 60d / assets.Count));
            }

            // sceneJson goes in raw as a script expression, so it has to be valid JSON.
            var bootstrap = "<script>"
                + $"window.__MELDETRO_SCENE__={EscapeForScript(sceneJson)};"
                + $"window.__MELDETRO_ASSETS__={EscapeForScript(JsonSerializer.Serialize(assetUrls))};"
                + "</script>";
            var headEnd = html.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            // Without a head end tag the bootstrap is prepended to the document.
            html = headEnd >= 0 ? html.Insert(headEnd, bootstrap) : bootstrap + html;

            var outputDirectory = Path.GetDirectoryName(outputFile);
            // A bare file name gives an empty directory, and then nothing is created.
            if (!string.IsNullOrWhiteSpace(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            File.WriteAllText(outputFile, html);
            progress.Report(100);
            return outputFile;
        });

    /// <summary>
    /// Copia el host del salvapantallas a <paramref name="destination"/>, lo deja como &lt;baseName&gt;.scr
    /// y pone el video a su lado como &lt;baseName&gt;&lt;extension&gt;.
    /// </summary>
    public Task<string> PackageScreenSaverAsync(
        string destination,
        string hostDirectory,
        string baseName,
        string videoPath,
        IProgress<int> progress)
        => Task.Run(() =>
        {
            // The whole host folder, executable included, is copied first; the .scr is an extra
            // copy.
            CopyDirectory(hostDirectory, destination);
            progress.Report(60);
            File.Copy(
                Path.Combine(hostDirectory, ScreenSaverHostExecutableName),
                Path.Combine(destination, baseName + ".scr"),
                overwrite: true);
            // E.g. baseName "Ocean" with "clip.mp4" gives "Ocean.mp4".
            File.Copy(videoPath, Path.Combine(destination, baseName + Path.GetExtension(videoPath)), overwrite: true);
            progress.Report(100);
            return destination;
        });

    private static string WriteFolder(
        string destinationFolder,
        string playerDistFolder,
        string sceneJson,
        List<WebPlayerAssetFile> assets,
        IProgress<int> progress)
    {
        // Checked before copying, so a missing build fails before the destination is written.
        GetRequiredIndexPath(playerDistFolder);
        CopyDirectory(playerDistFolder, destinationFolder);
        File.WriteAllText(Path.Combine(destinationFolder, SceneFileName), sceneJson);
        progress.Report(30);

        var assetsFolder = Path.Combine(destinationFolder, AssetsFolderName);
        Directory.CreateDirectory(assetsFolder);
        for (var index = 0; index < assets.Count; index++)
        {
            File.Copy(assets[index].SourceFilePath, Path.Combine(assetsFolder, assets[index].FileName), overwrite: true);
            // 69 spreads the assets over 30 to 99 before the final 100, e.g. 3 assets: 53, 76, 99.
            progress.Report(30 + (int)((index + 1) * 69d / assets.Count));
        }

        progress.Report(100);
        return destinationFolder;
    }

    private static string GetRequiredIndexPath(string playerDistFolder)
    {
        var indexPath = Path.Combine(playerDistFolder, IndexFileName);
        if (!File.Exists(indexPath))
        {
            throw new InvalidOperationException(
                $"No se encontro la build del webplayer en '{playerDistFolder}'. Compila MeldeTro.Web (dist-player).");
        }

        return indexPath;
    }

    private static string? ResolveDistFile(string playerDistFolder, string reference)
    {
        if (reference.Contains("://", StringComparison.Ordinal))
        {
            return null;
        }

        // Drops the query, fragment and leading dots and slashes, e.g. "./js/app.js?v=2" becomes
        // "js/app.js". "../" is stripped too.
        var relativePath = reference.Split('?', '#')[0].TrimStart('.', '/');
        var fullPath = Path.Combine(playerDistFolder, relativePath);
        return File.Exists(fullPath) ? fullPath : null;
    }

    /// <summary>
    /// Escapes every "&lt;/", so embedded text can't close the script element.
    /// </summary>
    private static string EscapeForScript(string content) => content.Replace("</", "<\\/");

    private static void CopyDirectory(string sourceDirectory, string destinationDirectory)
    {
        Directory.CreateDirectory(destinationDirectory);
        foreach (var directory in Directory.EnumerateDirectories(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            // The relative path is the part after the source prefix. Existing destination files
            // stay unless overwritten.
            Directory.CreateDirectory(Path.Combine(destinationDirectory, directory.Substring(sourceDirectory.Length).TrimStart(Path.DirectorySeparatorChar)));
        }

        foreach (var file in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            File.Copy(file, Path.Combine(destinationDirectory, file.Substring(sourceDirectory.Length).TrimStart(Path.DirectorySeparatorChar)), overwrite: true);
        }
    }
}
