/*
 * Builds the modal dialog that asks whether a web application from a parsed QWC may be added. It
 * shows the application's name, description, URL and a clickable support link, and its OK and
 * Cancel buttons end ShowDialog with their DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// Asks the user to authorize a new web application: its name, description, support link
    /// and address; OK adds it, Cancel does not.
    /// </summary>
    public class QWCOpenDialog : Form
    {
        public QWCOpenDialog(QWCReader qwc)
        {
            Text = "Authorize New Web Service";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(460, 230);

            Label question = new Label
            {
                Text = "You are trying to add the following web application to the Web Connector. Do you want to allow access to the company file?",
                Location = new Point(12, 12),
                Size = new Size(436, 36)
            };
            // String concatenation turns a missing name, description or URL (null from QWCReader)
            // into empty text, so the dialog still builds for a REST QWC with no AppURL.
            Label details = new Label
            {
                Text = "Name: " + qwc.AppName + "\r\n\r\nDescription: " + qwc.AppDescription + "\r\n\r\nURL: " + qwc.AppURL,
                Location = new Point(12, 54),
                Size = new Size(436, 100)
            };
            // With no AppSupport the link is empty; a click passes the label's current text to
            // LaunchBrowser, which logs a failure rather than throwing.
            LinkLabel support = new LinkLabel { Text = qwc.AppSupport ?? "", Location = new Point(12, 158), Size = new Size(436, 20) };
            support.LinkClicked += (s, e) => URLHandler.LaunchBrowser(support.Text);

            // Each button's DialogResult closes the form and becomes ShowDialog's return value;
            // AcceptButton and CancelButton bind Enter and Esc to them.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(282, 192), Size = new Size(80, 26) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(368, 192), Size = new Size(80, 26) };
            Controls.AddRange(new Control[] { question, details, support, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
