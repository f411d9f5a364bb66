using System.Windows.Forms;

namespace QBWebConnector
{
    public delegate DialogResult DoAuthorizeQWC(QWCReader qwc);
    public delegate DialogResult DoShowMessageDialog(Form form);

    /// <summary>
    /// The window the controller shows its dialogs through (on the window's own thread).
    /// </summary>
    public interface IQBWCForm
    {
        DoAuthorizeQWC AuthorizeQWCDelegate { get; }
        DoShowMessageDialog ShowMessageDelegate { get; }
    }

    /// <summary>
    /// Holds the program's window and shows dialogs through it; without a window it shows them
    /// itself.
    /// </summary>
    public class QBWCController
    {
        private static readonly QBWCController controller = new QBWCController();
        private IQBWCForm form;

        public static QBWCController GetController()
        {
            return controller;
        }

        public void setForm(IQBWCForm qbwcForm)
        {
            form = qbwcForm;
        }

        /// <summary>
        /// Asks the user to authorize the application the QWC describes (QWCOpenDialog).
        /// </summary>
        public DialogResult AuthorizeQWC(QWCReader qwc)
        {
            if (form != null) return form.AuthorizeQWCDelegate(qwc);
            using (QWCOpenDialog dialog = new QWCOpenDialog(qwc))
            {
                return dialog.ShowDialog();
            }
        }

        public DialogResult ShowMessageDialog(Form dialog)
        {
            if (form != null) return form.ShowMessageDelegate(dialog);
            return dialog.ShowDialog();
        }
    }
}
