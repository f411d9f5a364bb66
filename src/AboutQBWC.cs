/*
 * Shows a fixed-size, centered dialog with the program name and the version number read from the
 * assembly that contains this form; its OK button or Enter closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    public class AboutQBWC : Form
    {
        public AboutQBWC()
        {
            Text = "About the Web Connector";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(320, 120);
            Label label = new Label
            {
                Text = "Web Connector\r\nVersion " + typeof(AboutQBWC).Assembly.GetName().Version,
                Location = new Point(12, 12),
                Size = new Size(296, 60)
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(228, 84), Size = new Size(80, 26) };
            // Close also ends the form when it is shown with Show rather than ShowDialog, where
            // the button's DialogResult alone would not close it.
            ok.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { label, ok });
            AcceptButton = ok;
        }
    }
}
