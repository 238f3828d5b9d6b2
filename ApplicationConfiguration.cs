namespace MeldeTro;

/// <summary>
/// What the Windows Forms SDK generates for net6+ projects; on net48 it is written here.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        // Must run before any window is created; SetCompatibleTextRenderingDefault throws
        // afterwards.
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
    }
}
