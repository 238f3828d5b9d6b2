// DialogAnswer: answers the next real WinForms file/folder dialog (Mono's managed CommonDialog form) the way a user would,
// so tests reach the job behind `ShowDialog`. Shared test support; use it before sending the request that opens the dialog:
//
//   var answered = DialogAnswer.Next("/tmp/out/scene.glb");   // save/open: types the path in the file-name box, then OK
//   var answered = DialogAnswer.Next("/tmp/out");             // folder dialog: picks that folder, then OK
//   var answered = DialogAnswer.Next();                       // OK on what the dialog shows
//   var answered = DialogAnswer.Next(cancel: true);           // Cancel
//   ... page.Request(...) ...; answered.Wait(PageSession.Timeout);
using System.Reflection;

namespace MeldeTro.Tests;

public static class DialogAnswer
{
    /// <summary>
    /// Polls on a pool thread, because the test thread is blocked in page.Request while the dialog
    /// is open.
    /// </summary>
    public static Task Next(string? fileName = null, bool cancel = false) => Task.Run(() =>
    {
        var deadline = DateTime.UtcNow + PageSession.Timeout;
        while (DateTime.UtcNow < deadline)
        {
            var dialog = FindOpenDialog();
            if (dialog is not null)
            {
                // Dialog controls are touched only through Invoke, on their UI thread.
                dialog.Invoke(new Action(() =>
                {
                    // The private "owner" field of the dialog form gives the dialog object whose
                    // path is set.
                    var owner = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(dialog);
                    if (fileName is not null && owner is FolderBrowserDialog folderDialog)
                    {
                        folderDialog.SelectedPath = fileName;
                    }
                    else if (fileName is not null)
                    {
                        // Like typing the path, but also shows its folder: Mono refuses Save/Open while the folder the
                        // dialog shows (its remembered last folder, or ~/Desktop) does not exist.
                        typeof(FileDialog).GetMethod("SetFileAndDirectory", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(owner, [fileName]);
                    }
                }));

                // Mono's file view makes image thumbnails on a thread of its own that invokes on the view: closing the
                // dialog before it is done makes that thread throw, so give it the time a user would take to click.
                Thread.Sleep(1500);
                // Clicks the same way a user would, so the dialog returns its normal result.
                dialog.Invoke(new Action(() => ((Button)(cancel ? dialog.CancelButton : dialog.AcceptButton)).PerformClick()));
                return;
            }

            Thread.Sleep(100);
        }

        // The exception surfaces when the caller waits on the task.
        throw new TimeoutException("No dialog opened.");
    });

    private static Form? FindOpenDialog()
    {
        try
        {
            // Enumerating OpenForms can throw while forms open or close. Null makes the caller
            // poll again.
            return System.Windows.Forms.Application.OpenForms.Cast<Form>()
                .FirstOrDefault(form => form.Visible && form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm");
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}
