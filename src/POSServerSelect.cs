/*
 * Lists the given point-of-sale company entries in a dialog. getCFN returns the chosen entry after
 * OK, a double-click or Enter; Cancel or Escape gives DialogResult.Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// Asks which point-of-sale company to open when several are served.
    /// </summary>
    public class POSServerSelect : Form
    {
        private readonly ListBox servers = new ListBox();

        public POSServerSelect(string[] posServers)
        {
            Text = "Select a Point of Sale company";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 220);

            servers.Location = new Point(12, 12);
            servers.Size = new Size(396, 160);
            servers.Items.AddRange(posServers);
            // Preselecting the first entry lets OK return it without a click; an empty list leaves
            // nothing selected.
            if (posServers.Length > 0) servers.SelectedIndex = 0;
            // Setting DialogResult closes the form when it is shown with ShowDialog, as the OK
            // button would.
            servers.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(242, 184), Size = new Size(80, 26) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(328, 184), Size = new Size(80, 26) };
            Controls.AddRange(new Control[] { servers, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The chosen company's entry ("Computer Name=...;Company Data=...;Version=..."), or ""
        /// when none is chosen.
        /// </summary>
        public string getCFN()
        {
            // The item is the string that was passed in, returned unchanged.
            return servers.SelectedItem == null ? "" : servers.SelectedItem.ToString();
        }
    }
}
