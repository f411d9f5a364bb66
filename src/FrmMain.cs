/*
 * Runs application startup from an invisible Windows Forms window. On the first start it prepares
 * the log file, then creates and shows the main WPF window. Later starts pass their arguments to
 * that existing window. Startup ends if initLogFile returns false or throws, or if building the
 * main window fails, and that failure is logged and shown first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO;


namespace QBWebConnector
{
    public class FrmMain : Form
    {
        public FrmMain()
        {
            InitializeComponent();
            // ALREADY SET INITIAL POP-UP LOCATION TO BE OUTSIDE OF STANDARD VISIBLE SCREEN
            // --ADITIONAL MEASURE IT IS ALSO HIDDEN
            SetBounds(-1000, -1000, 100, 100);
            Visible = false; // Prevent showing
        }

        /// <summary>
        /// The log lives under the common application-data folder, which is shared by all users of
        /// the machine.
        /// </summary>
        private static string logFileName = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Intuit\\QBWebConnector\\log\\QWCLog.txt";
        /// <summary>
        /// Created only on the first start and reused by every later one.
        /// </summary>
        private QBWebConnectorWPF m_MainForm;

        public static String productName = "QBWebConnector";

        public void OnStartUp(object sender, StartUpEventArgs event_args)
        {
            // NewInstance separates the first launch from a repeated one whose arguments are
            // forwarded.
            if (event_args.NewInstance)
            {
                try
                {
                    if (false == initLogFile())
                    {
                        // ExitThread ends the message loop on this thread, which closes the hidden
                        // form.
                        Application.ExitThread();
                        return;
                    }
                }
                catch (Exception exc)
                {
                    global::Logger.QBWCLogger.Instance.LogFatalError(0, "Error OnStartUp: \n" + exc, "OnStartUp", @"c:\QBWC_syncfusion\QBWebConnector\image\tools\QBWebConnector\QBWebConnector\FrmMain.cs", 57);
                    Application.ExitThread();
                    return;
                }

                try
                {
                    m_MainForm = new QBWebConnectorWPF(event_args.Args);
                    m_MainForm.Show();
                }
                catch (Exception exception)
                {
                    String errorMessage = QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1033_ERROR_LOADING_DATABASE) + "\r\n\r\nException: " + exception.Message;

                    global::Logger.QBWCLogger.Instance.LogFatalError(1033, errorMessage + exception, "OnStartUp", @"c:\QBWC_syncfusion\QBWebConnector\image\tools\QBWebConnector\QBWebConnector\FrmMain.cs", 66);
                    QBWCCommon.MM.ShowError(errorMessage, QBWCCommon.MM.Buttons.BUTTON_OK, QBWCCommon.MM.Icons.ERROR);

                    Application.ExitThread();
                }
            }
            else
            {
                // Dispatcher.Invoke runs OnStartup on the WPF window's own thread and waits for it
                // to finish, because the window may only be used from that thread.
                m_MainForm.Dispatcher.Invoke(new Action(() => m_MainForm.OnStartup(event_args.Args)));
            }
        }

        private bool initLogFile()
        {
            try
            {
                FileInfo fileInfo = new System.IO.FileInfo(FrmMain.logFileName);

                if (File.Exists(FrmMain.logFileName))
                {
                    // A read-only log cannot be appended to, so it is rolled over and no further
                    // checks run.
                    if ((fileInfo.Attributes & FileAttributes.ReadOnly) != 0)
                    {
                        /* The file exists and is readonly. So, roll it over. */
                        QBWebConnector.Logger.getLogger().RollOverLogFile();
                        return true;
                    }
                }

                // A new log starts with a two-line header.
                if (!File.Exists(FrmMain.logFileName))
                {
                    StreamWriter sr = File.CreateText(FrmMain.logFileName); // Create file if it doesn't exist
                    sr.WriteLine("QBWebConnector Log");
                    sr.WriteLine("------------------");
                    sr.Close();
                }
                return true;
            }
            catch (FileNotFoundException fnf)
            {
                // The dump is written into a newly created log, replacing any content, and the
                // method still returns true, so startup continues after the user closes the error.
                // If that write throws, the exception reaches OnStartUp's catch instead.
                String msg = QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1005_ERROR_INITIALIZING_LOG_FILE) + "\n\n\n";

                msg += "Trace dump date/time: " + DateTime.Now.ToLongDateString() + " - " + DateTime.Now.ToShortTimeString() + "\n\n";

                msg += "StackTrace:\n" + fnf.StackTrace + "\n\n";
                msg += "Message (description of the exception):\n" + fnf.Message + "\n\n";
                msg += "Source (name of application or object that caused the exception):\n" + fnf.Source + "\n\n";
                msg += "TargetSite (method that threw the exception):\n" + fnf.TargetSite + "\n\n";
                msg += "InnerException:\n" + fnf.InnerException + "\n\n";

                StreamWriter sr = File.CreateText(FrmMain.logFileName); // Create a new file if it does not exist
                sr.WriteLine(msg);
                sr.Close();

                global::Logger.QBWCLogger.Instance.LogError(1005, msg, "initLogFile", @"c:\QBWC_syncfusion\QBWebConnector\image\tools\QBWebConnector\QBWebConnector\FrmMain.cs", 120);
                QBWCCommon.MM.ShowError(msg, QBWCCommon.MM.Buttons.BUTTON_OK, QBWCCommon.MM.Icons.ERROR);

                return true;
            }
            catch (Exception)
            {
                // Any other failure only informs the user, and startup continues without a new
                // log.
                String msg = QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1085_LOG_NOT_GENERATED) + "\n\n\n";

                global::Logger.QBWCLogger.Instance.LogError(1005, msg, "initLogFile", @"c:\QBWC_syncfusion\QBWebConnector\image\tools\QBWebConnector\QBWebConnector\FrmMain.cs", 128); 
                QBWCCommon.MM.ShowInformation(msg, QBWCCommon.MM.Buttons.BUTTON_OK, QBWCCommon.MM.Icons.INFORMATION);
                return true;
            }
        }

        /// <summary>
        /// Zero opacity and no taskbar entry keep the form out of sight, together with the
        /// off-screen bounds.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "FrmMain";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Text = "FrmMain";
        }
    }
}
