/*
 * Finds the folders and files the native host serves into WebView2, and the fixed virtual host
 * names they are served under. Each lookup first tries a folder beside AppContext.BaseDirectory,
 * then a path found by climbing out of the build output into the source workspace. The TryGet
 * methods return null when nothing exists. GetDistFolderPath and GetPlayerDistFolderPath return
 * the workspace path even if it is missing. TryGetVirtualHostUri builds the editor start address
 * from the built index.html, and BuildMissingAppHtml produces a fallback page when that file is
 * absent.
 */
using System.IO;

namespace MeldeTro.WebView;

internal static class WebEditorAppLocator
{
    /// <summary>
    /// EditorHostName also serves the /project-content/ and /global-library-content/ path prefixes
    /// in the bridge, while ProjectContentHostName and GlobalLibraryContentHostName are the mapping
    /// keys those prefixes resolve to.
    /// </summary>
    public const string EditorHostName = "meldetro.app";
    public const string ProjectContentHostName = "project-content.meldetro.local";
    public const string GlobalLibraryContentHostName = "global-library.meldetro.local";
    public const string EditorResourcesHostName = "editor-resources.meldetro.local";

    /// <summary>
    /// The fallback climbs three parent levels, one fewer than the other lookups here, so it
    /// expects the folder next to the host project rather than at the workspace root.
    /// </summary>
    public static string? TryGetEditorResourcesFolderPath()
    {
        var packagedPath = Path.Combine(AppContext.BaseDirectory, "Recursos");
        if (Directory.Exists(packagedPath))
        {
            return packagedPath;
        }

        var devPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "Recursos"));
        return Directory.Exists(devPath) ? devPath : null;
    }

    /// <summary>
    /// Unlike the TryGet lookups, this never returns null, so GetDistIndexPath and
    /// BuildMissingAppHtml always have a concrete path to check or show.
    /// </summary>
    public static string GetDistFolderPath()
    {
        var packagedPath = Path.Combine(AppContext.BaseDirectory, "dist");
        if (Directory.Exists(packagedPath))
        {
            return packagedPath;
        }

        return Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory,
            "..",
            "..",
            "..",
            "..",
            "MeldeTro.Web",
            "dist"));
    }

    public static string GetDistIndexPath()
    {
        return Path.Combine(GetDistFolderPath(), "index.html");
    }

    /// <summary>
    /// Same packaged-then-workspace search as the other lookups, returning null when neither
    /// "Ejemplos" folder exists.
    /// </summary>
    public static string? TryGetExamplesFolderPath()
    {
        var packagedPath = Path.Combine(AppContext.BaseDirectory, "Ejemplos");
        if (Directory.Exists(packagedPath))
        {
            return packagedPath;
        }

        var workspacePath = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory,
            "..",
            "..",
            "..",
            "..",
            "Ejemplos"));

        return Directory.Exists(workspacePath) ? workspacePath : null;
    }

    /// <summary>
    /// Returns the workspace path unchecked when no packaged folder exists, so callers must test
    /// for its existence themselves.
    /// </summary>
    public static string GetPlayerDistFolderPath()
    {
        var packagedPath = Path.Combine(AppContext.BaseDirectory, "dist-player");
        if (Directory.Exists(packagedPath))
        {
            return packagedPath;
        }

        return Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory,
            "..",
            "..",
            "..",
            "..",
            "MeldeTro.Web",
            "dist-player"));
    }

    /// <summary>
    /// Resolves to MeldeTro.Web/dist-avatar four levels up when no packaged folder exists, or null
    /// if that is missing too.
    /// </summary>
    public static string? TryGetAvatarDistFolderPath()
    {
        var packagedPath = Path.Combine(AppContext.BaseDirectory, "dist-avatar");
        if (Directory.Exists(packagedPath))
        {
            return packagedPath;
        }

        var workspacePath = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory,
            "..",
            "..",
            "..",
            "..",
            "MeldeTro.Web",
            "dist-avatar"));

        return Directory.Exists(workspacePath) ? workspacePath : null;
    }

    /// <summary>
    /// Candidates are tried in list order, with the packaged folder first and then the screen saver
    /// project's build outputs.
    /// </summary>
    public static string? TryGetScreenSaverHostFolderPath()
    {
        var candidates = new List<string>
        {
            Path.Combine(AppContext.BaseDirectory, "screensaver-host")
        };

        var workspaceRoot = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory,
            "..",
            "..",
            "..",
            "..",
            "MeldeTro.ScreenSaver"));

        // The host's own build configuration is tried first: for a base directory like
        // ...\bin\Release\net8.0-windows\, the segment "\Release\" matches, giving Release then
        // Debug; any other path gives Debug then Release.
        var configurationPriority = AppContext.BaseDirectory.Contains(
            $"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}",
            StringComparison.OrdinalIgnoreCase)
            ? new[] { "Release", "Debug" }
            : new[] { "Debug", "Release" };

        foreach (var configuration in configurationPriority)
        {
            candidates.Add(Path.Combine(
                workspaceRoot,
                "bin",
                configuration,
                "net8.0-windows"));
        }

        // A candidate counts only if the executable itself exists, so an empty or partial output
        // folder is skipped.
        return candidates.FirstOrDefault(candidate =>
            File.Exists(Path.Combine(candidate, "MeldeTro.ScreenSaver.exe")));
    }

    /// <summary>
    /// Returns null when no built index.html exists; BuildMissingAppHtml gives a page for that
    /// case.
    /// </summary>
    public static Uri? TryGetVirtualHostUri()
    {
        var indexPath = GetDistIndexPath();
        if (!File.Exists(indexPath))
        {
            return null;
        }

        // The file's last-write ticks go into the query string, so each rebuild of index.html
        // yields a new URL and the browser cannot reuse a cached copy.
        var version = File.GetLastWriteTimeUtc(indexPath).Ticks;
        return new Uri($"https://{EditorHostName}/index.html?v={version}");
    }

    /// <summary>
    /// Produces a self-contained error page that shows the expected index.html path, for use when
    /// the web build is missing.
    /// </summary>
    public static string BuildMissingAppHtml()
    {
        var distIndexPath = GetDistIndexPath();

        // The $$ raw string makes only double braces interpolate, so the CSS blocks' single braces
        // stay literal text.
        return $$"""
        <!DOCTYPE html>
        <html lang="es">
        <head>
          <meta charset="utf-8" />
          <title>MeldeTro</title>
          <style>
            body {
              margin: 0;
              font-family: Segoe UI, Arial, sans-serif;
              background: #15181d;
              color: #e7ecf3;
              display: grid;
              place-items: center;
              min-height: 100vh;
            }
            main {
              max-width: 760px;
              padding: 32px;
              border: 1px solid #2a313c;
              border-radius: 12px;
              background: #1b2028;
            }
            code {
              display: block;
              margin-top: 12px;
              padding: 12px;
              border-radius: 8px;
              background: #11151b;
              color: #91a0b5;
              white-space: pre-wrap;
              word-break: break-word;
            }
          </style>
        </head>
        <body>
          <main>
            <h1>MeldeTro</h1>
            <p>No se encontro la build del editor web.</p>
            <p>Compila <strong>MeldeTro.Web</strong> antes de iniciar el host nativo.</p>
            <code>{{distIndexPath}}</code>
          </main>
        </body>
        </html>
        """;
    }
}
