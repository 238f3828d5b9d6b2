/*
 * Modal form that collects a project name, an author and the parent folder for the new project.
 * Callers read the trimmed values from the three properties after ShowDialog returns OK. Crear and
 * Cancelar close the form through their DialogResult, and Enter and Escape are bound to them. The
 * form itself checks nothing, and BootstrapComicProjectStore.Create throws on a blank name or
 * folder.
 */
namespace MeldeTro.Forms;

/// <summary>
/// Asks for the new project's name, author and the folder where its project folder is created.
/// </summary>
public sealed class NewProjectDialog : Form
{
    /// <summary>
    /// Prefilled name: a second project created without renaming targets the same folder, which
    /// Create refuses once a manifest exists there.
    /// </summary>
    private readonly TextBox _projectNameTextBox = new() { Dock = DockStyle.Fill, Text = "Nuevo proyecto" };
    private readonly TextBox _authorTextBox = new() { Dock = DockStyle.Fill };
    /// <summary>
    /// Defaults to the user's Documents folder; Create places the project in a subfolder named
    /// after the project.
    /// </summary>
    private readonly TextBox _destinationTextBox = new()
    {
        Dock = DockStyle.Fill,
        Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
    };

    public NewProjectDialog()
    {
        Text = "Nuevo proyecto";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(560, 170);

        var browseButton = new Button { Text = "Examinar...", AutoSize = true };
        browseButton.Click += (_, _) =>
        {
            // The browser starts at the folder already typed, and the text box keeps its value if
            // the browser is cancelled.
            using var dialog = new FolderBrowserDialog { Description = "Carpeta donde se creara el proyecto", SelectedPath = _destinationTextBox.Text };
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                _destinationTextBox.Text = dialog.SelectedPath;
            }
        };

        // A button's DialogResult closes the modal form with that result without a Click handler;
        // AcceptButton and CancelButton map Enter and Escape to these buttons.
        var okButton = new Button { Text = "Crear", DialogResult = DialogResult.OK, AutoSize = true };
        var cancelButton = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, AutoSize = true };
        AcceptButton = okButton;
        CancelButton = cancelButton;

        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(10) };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layout.Controls.Add(new Label { Text = "Nombre", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        layout.Controls.Add(_projectNameTextBox, 1, 0);
        layout.Controls.Add(new Label { Text = "Autor", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
        layout.Controls.Add(_authorTextBox, 1, 1);
        layout.Controls.Add(new Label { Text = "Carpeta", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
        layout.Controls.Add(_destinationTextBox, 1, 2);
        layout.Controls.Add(browseButton, 2, 2);
        // With RightToLeft flow, Cancelar, added first, sits at the right edge and Crear sits to
        // its left.
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
        buttons.Controls.Add(cancelButton);
        buttons.Controls.Add(okButton);
        layout.Controls.Add(buttons, 0, 3);
        // Spanning all three columns lets the button strip align to the right edge of the whole
        // dialog.
        layout.SetColumnSpan(buttons, 3);
        Controls.Add(layout);
    }

    /// <summary>
    /// Trimmed on every read, so a name made only of spaces comes back empty.
    /// </summary>
    public string ProjectName => _projectNameTextBox.Text.Trim();

    public string Author => _authorTextBox.Text.Trim();

    public string DestinationDirectory => _destinationTextBox.Text.Trim();
}
