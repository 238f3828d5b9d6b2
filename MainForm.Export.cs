/*
 * Shows folder and save dialogs for exports and converts exported video with the external ffmpeg
 * tool. Each dialog runs on a fresh STA thread that the caller joins, so the caller blocks until
 * the user closes it. A dialog error is rethrown on the calling thread. Both video paths go
 * through RunFfmpegAsync, which re-encodes to H.264 MP4 and deletes partial output on failure.
 */
using System.Diagnostics;

namespace MeldeTro;

public partial class MainForm : Form
{
    /// <summary>
    /// Shows FolderBrowserDialog on a proper STA thread (see ShowOpenFileDialogOnStaThread).
    /// </summary>
    private static string? ShowFolderBrowserDialogOnStaThread(string description, string? initialPath = null)
    {
        // The thread delegate cannot return a value, so the chosen path and any exception are
        // captured in these locals and read after Join.
        string? selectedPath = null;
        Exception? capturedException = null;

        var staThread = new Thread(() =>
        {
            try
            {
                using var dialog = new FolderBrowserDialog
                {
                    Description = description,
                    ShowNewFolderButton = true
                };

                // A blank initial path is skipped, leaving the dialog at its default folder.
                if (!string.IsNullOrWhiteSpace(initialPath))
                {
                    dialog.SelectedPath = initialPath;
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    selectedPath = dialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                capturedException = ex;
            }
        });
        // The apartment state must be set before Start, since WinForms common dialogs need an STA
        // thread.
        staThread.SetApartmentState(ApartmentState.STA);
        staThread.Start();
        staThread.Join();

        // A dialog failure is rethrown here on the calling thread, wrapped with the original as
        // the inner exception. A cancelled dialog simply returns null.
        if (capturedException is not null)
        {
            throw new InvalidOperationException("No se pudo abrir el selector de carpetas.", capturedException);
        }

        return selectedPath;
    }

    /// <summary>
    /// Shows SaveFileDialog on a proper STA thread (see ShowOpenFileDialogOnStaThread).
    /// </summary>
    private static string? ShowSaveFileDialogOnStaThread(string title, string filter, string suggestedFileName)
    {
        string? selectedPath = null;
        Exception? capturedException = null;

        var staThread = new Thread(() =>
        {
            try
            {
                // OverwritePrompt asks before replacing an existing file. RestoreDirectory puts
                // the process current directory back after the dialog closes.
                using var dialog = new SaveFileDialog
                {
                    Title = title,
                    Filter = filter,
                    FileName = suggestedFileName,
                    OverwritePrompt = true,
                    RestoreDirectory = true
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    selectedPath = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                capturedException = ex;
            }
        });
        staThread.SetApartmentState(ApartmentState.STA);
        staThread.Start();
        staThread.Join();

        if (capturedException is not null)
        {
            throw new InvalidOperationException("No se pudo abrir el dialogo para guardar.", capturedException);
        }

        return selectedPath;
    }

    /// <summary>
    /// The format is normalized, so " .MP4" becomes "mp4". A suggested "clip.webm" turns into
    /// "clip.mp4", and a blank suggestion turns into "exportacion.mp4". The filter then shows only
    /// that extension.
    /// </summary>
    private static string? ShowExportSaveDialog(string exportFormat, string? suggestedFileName)
    {
        var extension = exportFormat.Trim().TrimStart('.').ToLowerInvariant();
        var fileName = string.IsNullOrWhiteSpace(suggestedFileName)
            ? $"exportacion.{extension}"
            : Path.ChangeExtension(suggestedFileName, extension);
        return ShowSaveFileDialogOnStaThread(
            "Guardar exportacion",
            $"Archivo {extension.ToUpperInvariant()} (*.{extension})|*.{extension}",
            fileName);
    }

    /// <summary>
    /// An MP4 export recorded by the page as WebM (written to *.source.webm) is converted; any other export is only moved.
    /// </summary>
    private static bool ShouldNormalizeExportedMp4(PendingExportSession session)
        => string.Equals(session.ExportFormat, "mp4", StringComparison.OrdinalIgnoreCase)
           && session.InputContentType?.Contains("webm", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Re-encodes with AAC audio, then deletes the WebM source. If ffmpeg fails, RunFfmpegAsync
    /// throws before the delete, so the source file is kept.
    /// </summary>
    private static async Task<string> NormalizeMp4ForCompatibilityAsync(string sourcePath, string finalOutputPath)
    {
        await RunFfmpegAsync(sourcePath, finalOutputPath, "-c:a aac");
        TryDeleteFile(sourcePath);
        return finalOutputPath;
    }

    /// <summary>
    /// Writes "&lt;name&gt;.screensaver.mp4" beside the input, or in the temp folder when the path
    /// has no directory. "-an" drops audio, and progress moves from 20 to 40. The input file is
    /// left in place.
    /// </summary>
    private static async Task<string> NormalizeScreensaverVideoAsync(string videoPath, IProgress<int> progress)
    {
        progress.Report(20);
        var normalizedPath = Path.Combine(
            Path.GetDirectoryName(videoPath) ?? Path.GetTempPath(),
            Path.GetFileNameWithoutExtension(videoPath) + ".screensaver.mp4");
        await RunFfmpegAsync(videoPath, normalizedPath, "-an");
        progress.Report(40);
        return normalizedPath;
    }

    /// <summary>
    /// H.264 / yuv420p / even size / faststart MP4 with ffmpeg (found on PATH).
    /// </summary>
    private static async Task RunFfmpegAsync(string inputPath, string outputPath, string audioOptions)
    {
        // -nostdin stops ffmpeg waiting on input and -y overwrites the output. The scale filter
        // rounds each side down to an even number, so 1921x1081 becomes 1920x1080. The audio
        // options are inserted unquoted between the video options and the output path.
        var startInfo = new ProcessStartInfo
        {
            FileName = "ffmpeg",
            Arguments = $"-nostdin -y -v error -i \"{inputPath}\" -c:v libx264 -pix_fmt yuv420p -vf \"scale=trunc(iw/2)*2:trunc(ih/2)*2\" -movflags +faststart {audioOptions} \"{outputPath}\"",
            UseShellExecute = false,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        using var process = Process.Start(startInfo)
            ?? throw new InvalidOperationException("No se pudo iniciar ffmpeg.");
        // Standard error is read to the end before waiting for exit, so a full error pipe cannot
        // stall ffmpeg.
        var errorOutput = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        // On a non-zero exit, the partial output is deleted and the trimmed error text is reported
        // in the exception.
        if (process.ExitCode != 0)
        {
            TryDeleteFile(outputPath);
            throw new InvalidOperationException($"ffmpeg no pudo convertir el video: {errorOutput.Trim()}");
        }
    }
}
