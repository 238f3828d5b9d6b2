using Microsoft.Web.WebView2.Core;

namespace MeldeTro.Infrastructure.Settings;

public static class DependencyChecker
{
    /// <summary>
    /// Checks that the WebView2 runtime the editor page needs is installed; if not, asks whether to go on.
    /// </summary>
    public static bool EnsureDependencies()
    {
        try
        {
            // Throws when no WebView2 runtime is installed. The version string itself is never
            // used.
            CoreWebView2Environment.GetAvailableBrowserVersionString();
            return true;
        }
        catch (Exception exception)
        {
            // Any failure lands here. Answering Yes returns true, just as if the runtime had been
            // found.
            return MessageBox.Show(
                $"No se encontro el runtime de Microsoft Edge WebView2, necesario para el editor.{Environment.NewLine}{exception.Message}{Environment.NewLine}{Environment.NewLine}¿Abrir Designer 3D de todos modos?",
                "Designer 3D",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) == DialogResult.Yes;
        }
    }
}
