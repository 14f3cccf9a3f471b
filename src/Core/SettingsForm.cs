/*
 * Builds a dialog in which a PropertyGrid edits Settings.Current, with OK and Cancel in a 28-pixel
 * strip docked along the bottom. Enter and Esc press OK and Cancel, and only the OK path writes
 * the settings out, through Settings.Save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SollaLin.Core
{
    /// <summary>
    /// Shows Settings.Current for editing; OK saves them and closes with DialogResult.OK, Cancel or
    /// closing the window leaves the file as it was.
    /// </summary>
    public class SettingsForm : Form
    {
        public SettingsForm()
        {
            Text = "Settings";
            ClientSize = new Size(360, 300);
            StartPosition = FormStartPosition.CenterScreen;

            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = Settings.Current;

            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Right;
            ok.Click += OnOK;

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Dock = DockStyle.Right;
            cancel.DialogResult = DialogResult.Cancel;

            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 28;
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);

            // The grid is added before the panel, so WinForms docks the panel first and the grid
            // fills only the space left above it.
            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        void OnOK(object sender, EventArgs e)
        {
            // Saving comes before DialogResult is set, so if Save throws, the dialog stays open
            // instead of closing as OK.
            Settings.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
