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
    public static Task Next(string? fileName = null, bool cancel = false) => Task.Run(() =>
    {
        var deadline = DateTime.UtcNow + PageSession.Timeout;
        while (DateTime.UtcNow < deadline)
        {
            var dialog = FindOpenDialog();
            if (dialog is not null)
            {
                dialog.Invoke(new Action(() =>
                {
                    if (fileName is not null && dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(dialog) is FolderBrowserDialog folderDialog)
                    {
                        folderDialog.SelectedPath = fileName;
                    }
                    else if (fileName is not null)
                    {
                        AllControls(dialog).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                    }

                    ((Button)(cancel ? dialog.CancelButton : dialog.AcceptButton)).PerformClick();
                }));
                return;
            }

            Thread.Sleep(100);
        }

        throw new TimeoutException("No dialog opened.");
    });

    private static Form? FindOpenDialog()
    {
        try
        {
            return System.Windows.Forms.Application.OpenForms.Cast<Form>()
                .FirstOrDefault(form => form.Visible && form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm");
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    private static IEnumerable<Control> AllControls(Control parent)
    {
        foreach (Control child in parent.Controls)
        {
            yield return child;
            foreach (var grandChild in AllControls(child))
            {
                yield return grandChild;
            }
        }
    }
}
