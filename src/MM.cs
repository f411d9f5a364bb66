/*
 * Holds the program's message texts and shows them in dialogs. Text maps each ErrorCodes value to
 * a fixed text, and GetMessage fills its {0} places from arguments. The Show... methods pass a
 * text with the chosen buttons and icon to Show, which builds a MessageForm, hands it to the
 * controller's ShowMessageDialog and disposes it once that returns. MessageForm lays out the icon,
 * the text and right-aligned buttons, and the DialogResult of the button pressed becomes the
 * answer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// The program's messages: a text for each code, and dialogs that show a code or a text. A
    /// code's number plus 1000 is the number it is logged with.
    /// </summary>
    public class MM
    {
        public enum ErrorCodes
        {
            UpdateError = 1,
            NoWSWhileUpScheduled = 2,
            PasswordRequired = 3,
            ErrInvaildURL = 4,
            QBWC1005_ERROR_INITIALIZING_LOG_FILE = 5,
            msg_0011 = 11,
            msg_0018 = 18,
            msg_0019 = 19,
            msg_0020 = 20,
            QBWC1033_ERROR_LOADING_DATABASE = 33,
            msg_0054 = 54,
            msg_0055 = 55,
            msg_0056 = 56,
            msg_0057 = 57,
            QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB = 79,
            QBWC1085_LOG_NOT_GENERATED = 85,
            msg_0086 = 86,
        }

        /// <summary>
        /// OK and BUTTON_OK both give a single OK button; only YesNo and OKCancel give two.
        /// </summary>
        public enum Buttons { OK, YesNo, OKCancel, BUTTON_OK }

        /// <summary>
        /// Stop, Error and ERROR all show the error icon; Asterisk and INFORMATION show the
        /// information icon.
        /// </summary>
        public enum Icons { Question, Asterisk, Warning, Stop, Error, ERROR, INFORMATION }

        private static string Text(ErrorCodes code)
        {
            switch (code)
            {
                case ErrorCodes.UpdateError: return "The update session with the application ended with an error. See the log for details.";
                case ErrorCodes.NoWSWhileUpScheduled: return "A scheduled update was due for an application that is no longer registered.";
                case ErrorCodes.PasswordRequired: return "The application '{0}' needs a password before it can be updated. Type it in the Password column.";
                case ErrorCodes.ErrInvaildURL: return "The address is not a valid URL.";
                case ErrorCodes.QBWC1005_ERROR_INITIALIZING_LOG_FILE: return "The log file could not be initialized.";
                case ErrorCodes.msg_0011: return "The application '{0}' is not registered, so it cannot be shown.";
                case ErrorCodes.msg_0018: return "There are no applications to select.";
                case ErrorCodes.msg_0019: return "There are no applications to clear.";
                case ErrorCodes.msg_0020: return "One or more applications are set to update automatically. They will not be updated while the Web Connector is closed.\r\n\r\nDo you want to exit?";
                case ErrorCodes.QBWC1033_ERROR_LOADING_DATABASE: return "The list of registered applications could not be loaded.";
                case ErrorCodes.msg_0054: return "The interval must be a whole number of minutes.";
                case ErrorCodes.msg_0055: return "The interval must be at least one minute.";
                case ErrorCodes.msg_0056: return "Removing the application deletes its settings and its stored password from the Web Connector.";
                case ErrorCodes.msg_0057: return "The troubleshooting page opens in your web browser.";
                case ErrorCodes.QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB: return "The lock value (AppLock) could not be changed in the company file.";
                case ErrorCodes.QBWC1085_LOG_NOT_GENERATED: return "The log file could not be created. The Web Connector runs without a log.";
                case ErrorCodes.msg_0086: return "The interval is too large: it can be at most 525946 minutes (one year).";
                // Every member has its own case, so this line is reached only by a cast number
                // outside the enum, whose ToString is the number itself; for example,
                // (ErrorCodes)7 gives "7".
                default: return code.ToString();
            }
        }

        public static string GetMessage(ErrorCodes code)
        {
            // With no arguments the text is returned as it is, so a {0} stays in it literally.
            return GetMessage(code, new object[0]);
        }

        public static string GetMessage(ErrorCodes code, params object[] args)
        {
            string text = Text(code);
            // Example: GetMessage(PasswordRequired, "Payroll") yields "The application 'Payroll'
            // needs a password...". string.Format throws a FormatException when a placeholder has
            // no matching argument.
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }

        /// <summary>
        /// The code overloads call GetMessage without arguments, so a text with {0} is shown with
        /// the placeholder as written; a filled-in text goes through a string overload. The error,
        /// warning and information variants differ only in name, since the buttons and icon passed
        /// in decide the dialog.
        /// </summary>
        public static DialogResult ShowError(ErrorCodes code, Buttons buttons, Icons icon)
        {
            return Show(GetMessage(code), buttons, icon);
        }

        public static DialogResult ShowError(string text, Buttons buttons, Icons icon)
        {
            return Show(text, buttons, icon);
        }

        public static DialogResult ShowWarning(ErrorCodes code, Buttons buttons, Icons icon)
        {
            return Show(GetMessage(code), buttons, icon);
        }

        public static DialogResult ShowWarning(string text, Buttons buttons, Icons icon)
        {
            return Show(text, buttons, icon);
        }

        public static DialogResult ShowInformation(ErrorCodes code, Buttons buttons, Icons icon)
        {
            return Show(GetMessage(code), buttons, icon);
        }

        public static DialogResult ShowInformation(string text, Buttons buttons, Icons icon)
        {
            return Show(text, buttons, icon);
        }

        private static DialogResult Show(string text, Buttons buttons, Icons icon)
        {
            // The using block disposes the form only after ShowMessageDialog has returned its
            // result.
            using (MessageForm form = new MessageForm(text, buttons, icon))
            {
                return QBWCController.GetController().ShowMessageDialog(form);
            }
        }

        /// <summary>
        /// The dialog MM shows: the text, the icon and the buttons asked for.
        /// </summary>
        public class MessageForm : Form
        {
            public MessageForm(string text, Buttons buttons, Icons icon)
            {
                Text = "Web Connector";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ClientSize = new Size(420, 170);

                PictureBox picture = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32), Image = IconOf(icon).ToBitmap() };
                Label label = new Label { Text = text, Location = new Point(56, 12), Size = new Size(350, 110) };
                Controls.Add(picture);
                Controls.Add(label);

                DialogResult[] results;
                switch (buttons)
                {
                    case Buttons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                    case Buttons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                    default: results = new[] { DialogResult.OK }; break;
                }
                // Buttons are right-aligned in 86-pixel steps. For YesNo, x = 420 - 12 - 2 * 86 =
                // 236, so Yes sits at 236 and No at 322, ending at 402.
                int x = ClientSize.Width - 12 - results.Length * 86;
                foreach (DialogResult result in results)
                {
                    // The caption is the DialogResult's name, so the buttons read OK, Yes, No or
                    // Cancel.
                    Button button = new Button { Text = result.ToString(), DialogResult = result, Location = new Point(x, 132), Size = new Size(80, 26) };
                    Controls.Add(button);
                    // Enter picks the first button and Escape the last one set, that is, No or
                    // Cancel; with only OK, both keys give OK.
                    if (AcceptButton == null) AcceptButton = button;
                    CancelButton = button;
                    x += 86;
                }
            }

            public string Message
            {
                // Index 1 is the label because the picture box was added first; adding a control
                // before them changes what this returns.
                get { return Controls[1].Text; }
            }

            private static Icon IconOf(Icons icon)
            {
                switch (icon)
                {
                    case Icons.Question: return SystemIcons.Question;
                    case Icons.Asterisk:
                    case Icons.INFORMATION: return SystemIcons.Information;
                    case Icons.Warning: return SystemIcons.Warning;
                    default: return SystemIcons.Error;
                }
            }
        }
    }
}

namespace QBWCCommon
{
    /// <summary>
    /// The second name some callers use for the same messages.
    /// </summary>
    public class MM : QBWebConnector.MM
    {
    }
}
