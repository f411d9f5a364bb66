/*
 * Main window of the connector: a WPF window that also uses a Windows Forms tray icon, Windows
 * Forms timers and dialogs. The constructor reads the assembly version, builds the password,
 * registry, schedule and web-service managers, wires the window events and processes the
 * command-line arguments; the Loaded handler then fills the grid, starts a one-second clock and
 * subscribes to the static EventManager events. Each registered application becomes a QBWCApp row
 * in the apps collection bound to gridControl1, and GridAppToRowMap and GridRowToAppMap translate
 * between application names and row indexes, so all three must be rebuilt together. EventManager
 * handlers hand their work to the UI thread through Dispatcher.Invoke before they touch any
 * control. Edits made in the grid are written back to the matching IWebService, mostly between
 * SuspendEvents and ResumeEvents calls.
 */
using System;
using System.Runtime;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QBWebConnector;
using System.Security.Cryptography;
using System.Text;
using QBWC;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using Logger ;

namespace QBWebConnector
{
    /// <summary>
    /// Interaction logic for QBWebConnector.xaml
    /// </summary>

    public partial class QBWebConnectorWPF :Window, IQBWCForm
    {
        /// <summary>
        /// Delegate types for marshalling calls through Dispatcher.Invoke. Each one matches the
        /// signature of the form method it wraps; for example, setProgBarStatusDelegate is used for
        /// both setProgBarStatus and setTotalProgBarStatus.
        /// </summary>
        public delegate void DisplayAllDelegate();
        public delegate bool ExitQBWCdelegate();
        public delegate void renderUIDelegate(string AppName);
        public delegate void setStatusDelegate(string appName,string strLastRun,
            string short_lastResult, string long_lastResult, string strNextRun,WSStatus.Level severity);
        public delegate void setProgBarStatusDelegate(int valueForProgBarStatus, 
            int stepForProgBarStatus);      
        public delegate void showInlblStatusDelegate(string text);
        public delegate void slogDelegate(string text);
        public delegate void toggleBlinkingIconDelegate(bool on);
        public delegate void setNextWakeupTimeDelegate(int seconds);
        public delegate void setEveryMinInUIDelegate(string appName, int interval);
        public delegate void notifyDelegate(string appName, string msg );
        public delegate void updateNotificationSettingInUIDelegate(string notifyOn);
        public delegate void RemoveButtonEnabled(int row, bool status);
        public delegate void StartQBWCDelegate(string [] args);

        /// <summary>
        /// Built once in the constructor so that AuthorizeQWC and ShowMessageDialog can pass
        /// themselves to Dispatcher.Invoke when they are called from a thread other than the UI
        /// thread.
        /// </summary>
        private DoAuthorizeQWC myAuthorizeQWCDelegate;
        private DoShowMessageDialog myShowMessageDelegate;

        /// <summary>
        /// Path of the compiled help file in the application's base directory. showHelp opens it
        /// from the F1 key, the Help button, the tray menu and the main menu.
        /// </summary>
        public string helpFileName = AppDomain.CurrentDomain.BaseDirectory + @"\qbwc.chm";
        public static string productVersion = null;
        public static string productMajorVersion = null;
        public static string productMinorVersion = null;
        public static string productBuildVersion = null;
        public static string productRevisionVersion = null;
        /// <summary>
        /// Number of rows currently ticked for update. Select All and Select None set it, and the
        /// update check box and the Remove button move it up or down. The enabled state of
        /// btnUpdate, btnSelectAll and btnSelectNone is worked out from this count.
        /// </summary>
        public int count;
        /// <summary>
        /// One-second timer created in InitializeScheduler. Each tick is forwarded to
        /// EventManager.OnClockTicked.
        /// </summary>
        public System.Windows.Forms.Timer Clock;
        /// <summary>
        /// Timer that makes the tray icon blink. toggleBlinkingIcon replaces it each time blinking
        /// is turned on and stops it when blinking is turned off.
        /// </summary>
        public System.Windows.Forms.Timer BlinkingIconClock;

        /// <summary>
        /// Keyboard commands. Each *_Executed handler below raises Click on the matching WPF menu
        /// item, so a shortcut runs exactly the same handler as clicking that menu entry.
        /// </summary>
        public static readonly RoutedCommand AddAppCommand = new RoutedCommand();
        public static readonly RoutedCommand EnableNotificationCommand = new RoutedCommand();
        public static readonly RoutedCommand ClearLogCommand = new RoutedCommand();
        public static readonly RoutedCommand ExitCommand = new RoutedCommand();
        public static readonly RoutedCommand HelpCommand = new RoutedCommand();
        public static readonly RoutedCommand AboutCommand = new RoutedCommand();

        private void AddAppCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            menuItem_AddAnApp.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }

        private void EnableNotificationCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            menuItem_EnableDisableNotification.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }

        private void ClearLogCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            menuItem_ClearLog.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }

        private void ExitCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            menuItem_Exit.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }

        private void HelpCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            menuItem_HelpOnQBWC.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }

        private void AboutCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            menuItem_HelpAboutQBWC.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }
        /// <summary>
        /// Items source of gridControl1. A row's index in this collection is its grid row index,
        /// and the two row maps below must agree with it.
        /// </summary>
        ObservableCollection<QBWCApp> apps = new ObservableCollection<QBWCApp>();
        
        /// <summary>
        /// Row whose Remove button follows removeButtonEnabled. Both fields are set by
        /// OnUpdateStatusChanged and read again by set_RemoveButton whenever the grid is redrawn.
        /// </summary>
        public int selectedAppRow;
        public bool removeButtonEnabled = true;

        /// <summary>
        /// Two-way lookup between application name and grid row: the name gives its row index, and
        /// the row index gives the name. DisplayAllApps clears both and RenderThisApp fills them
        /// one application at a time, so entry n of GridRowToAppMap is the application shown in
        /// apps[n].
        /// </summary>
        Hashtable GridAppToRowMap = Hashtable.Synchronized(new Hashtable(5));
        ArrayList GridRowToAppMap = ArrayList.Synchronized(new ArrayList(5));
        /// <summary>
        /// Set once doExit has committed to shutting down. After that, further exit requests return
        /// at once without asking the user again.
        /// </summary>
        private bool m_exiting;

        /// <summary>
        /// When false, interval_LostFocus returns without doing anything. The flag is cleared only
        /// while sm.validateRunEveryNSeconds runs.
        /// </summary>
        private bool sendUIEvents = true;

        /// <summary>
        /// The two tray icons that blinkingIcon_Tick alternates between. SetIcons loads them from
        /// embedded resources.
        /// </summary>
        private static Icon m_icon1;
        private static Icon m_icon2;
       
        /// <summary>
        /// notifyWindowOn mirrors the registry setting "NotifyWindowOn" and drives the notification
        /// menu text. toggleIcon records which icon the next blink shows.
        /// </summary>
        private bool notifyWindowOn;
        private bool toggleIcon;

        /// <summary>
        /// Set by the "-minimized" and "-keephidden" arguments and never cleared in this form.
        /// While either one is set, ShowWindow(false) hides the window instead of showing it.
        /// </summary>
        private bool StartMinimized;
        private bool KeepHidden;

        private NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItemRestore;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemNotification;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.MenuItem menuItemClearLog;
        /// <summary>
        /// Timer created in CustomInitializeComponent with the same Tick handler as Clock.
        /// setNextWakeupTime changes its Interval.
        /// </summary>
        private System.Windows.Forms.Timer Scheduler;

        private PasswordManager pwMgr;
        private RegistryManager rm;
        private WebServiceManager wm;
        ScheduleManager sm;
        QBWCController controller;

        QBWebConnectorWPF.StartQBWCDelegate StartupHandler;

        /// <summary>
        /// Static so that SetIcons, which is static and is called from the constructor, can fill
        /// it. blinkingIcon_Tick and toggleBlinkingIcon read it.
        /// </summary>
        public static Icon icon1
        {
            get { return m_icon1; }
            set { m_icon1 = value; }
        }

        public static Icon icon2
        {
            get { return m_icon2; }
            set { m_icon2 = value; }
        }

        /// <summary>
        /// The order of steps matters here. The version is parsed first because the logger and
        /// PasswordManager receive it. The managers are built next. The XAML controls are created
        /// before CustomInitializeComponent, PresetMenuItems and ProcessArgs use them. Because
        /// ProcessArgs runs at the end of the constructor, it can already show or hide the window
        /// before Loaded fires.
        /// </summary>
        public QBWebConnectorWPF(string [] args)
		{
			// The four-part split assumes the assembly version string has four dot-separated
			// parts; indexes 0 to 3 are read without a length check.
			System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			productVersion = thisAssembly.GetName().Version.ToString();
			string [] productVersions = productVersion.Split(new char[]{'.'});
			productMajorVersion = productVersions[0];
			productMinorVersion = productVersions[1];
			productBuildVersion = productVersions[2];
			productRevisionVersion = productVersions[3];
			
            // set product version to logger
            QBWCLogger.Instance.SetProductVersion(productVersion);
            
			// showInlblStatus is passed as the RegistryManager's status handler. It marshals
			// through Dispatcher.Invoke, so the registry code can report text from any thread.
			rm = new RegistryManager(new RegistryManager.StatusHandler(showInlblStatus));
			pwMgr = new PasswordManager("QBWebConnector", productVersion);
			
			sm = new ScheduleManager(pwMgr);
			SetIcons();
			myAuthorizeQWCDelegate = new DoAuthorizeQWC(AuthorizeQWC);
			myShowMessageDelegate = new DoShowMessageDialog(ShowMessageDialog);
			
			// Registry initialisation and the interval conversion run before WebServiceManager is
			// built, so the manager is created over the initialised registry state.
			rm.InitializeRegistry(false);
			sm.TransferFromIntervalToIntervalInSeconds();
			
			wm = new WebServiceManager(pwMgr);
			controller = QBWCController.GetController();
			controller.setForm(this);
            
            // InitializeComponent creates the named XAML controls. CustomInitializeComponent must
            // follow it, because it touches gridControl1, picBox and the labels.
            InitializeComponent();
            CustomInitializeComponent();
			this.Loaded += new RoutedEventHandler(QBWebConnector_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(QBWebConnector_Closing);
			this.ResizeMode = ResizeMode.CanMinimize;
			this.SizeChanged += new SizeChangedEventHandler(QBWebConnector_SizeChanged);
			this.StateChanged += new EventHandler(QBWebConnector_StateChanged);
			this.KeyUp += new System.Windows.Input.KeyEventHandler(QBWebConnector_KeyUp);
			
			// The default value false is used when the registry holds no setting.
			// Convert.ToBoolean turns the stored value into the flag that PresetMenuItems reads
			// next.
			notifyWindowOn = Convert.ToBoolean(rm.getProgParameter("NotifyWindowOn", false));
			
			// Must run after CustomInitializeComponent, which creates menuItemNotification;
			// otherwise the tray menu text could not be set here.
			PresetMenuItems();
			if (args != null && args.Length > 0)
            {
                Logger.getLogger().log("WebConnectorWPF()", "ProcessArgs(): " + "Args Length = " + args.Length + " String: " + args);
            }
			// Anything in args that is not a switch is read as a .qwc file path. wm must already
			// exist at this point, because ProcessArgs calls wm.ReadQWC.
			this.ProcessArgs(args);  
		}

        /// <summary>
        /// Builds the tray icon with its five-item Windows Forms context menu. The Index values 0
        /// to 4 give the order in which the items appear. This method also loads the window icon
        /// and the picture from pack resources, and creates the Scheduler timer with its Tick
        /// handler.
        /// </summary>
        private void CustomInitializeComponent()
        {            
            Topmost = false;
            gridControl1.Resources.Add(System.Windows.SystemColors.HighlightBrushKey, "#FF0000");
            contextMenu1 = new System.Windows.Forms.ContextMenu();
            menuItemNotification = new System.Windows.Forms.MenuItem();
            menuItemRestore = new System.Windows.Forms.MenuItem();
            menuItemExit = new System.Windows.Forms.MenuItem();
            menuItemHelp = new System.Windows.Forms.MenuItem();
            menuItemClearLog = new System.Windows.Forms.MenuItem();
            Scheduler = new System.Windows.Forms.Timer();
            contextMenu1.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] { this.menuItemNotification, this.menuItemRestore, this.menuItemExit, this.menuItemHelp, this.menuItemClearLog });
            // 
            // menuItemNotification
            // 
            this.menuItemNotification.Index = 0;
            this.menuItemNotification.Text = "Disable Notification";
            this.menuItemNotification.Click += new System.EventHandler(this.menuItemNotification_Click);
            // 
            // menuItemRestore
            // 
            this.menuItemRestore.Index = 1;
            this.menuItemRestore.Text = "Restore";
            this.menuItemRestore.Click += new System.EventHandler(this.menuItemRestore_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 2;
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);

            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 3;
            this.menuItemHelp.Text = "Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemClearLog
            // 
            this.menuItemClearLog.Index = 4;
            this.menuItemClearLog.Text = "Clear Log";
            this.menuItemClearLog.Click += new System.EventHandler(this.menuItemClearLog_Click);

            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon();
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/QBWebConnector;component//notifyIcon1.Icon.ico")).Stream;
            notifyIcon1.Icon = new System.Drawing.Icon(iconStream);
            iconStream.Dispose();
            this.notifyIcon1.Text = "QuickBooks Web Connector";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick +=
                new System.EventHandler(this.notifyIcon1_DoubleClick);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/QBWebConnector;component//$this.Icon.ico"));
            lblProgress.Content = "Application Progress";
            lblTotalProgStatus.Content = "Total Progress";
            Scheduler.Tick +=new EventHandler(Clock_Ticked);
            picBox.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/QBWebConnector;component//picBox.Image.jpg"));
        }
      
        /// <summary>
        /// Minimising hides the window entirely, so the tray icon is the way back.
        /// QBWebConnector_SizeChanged does the same check on size changes.
        /// </summary>
        private void QBWebConnector_StateChanged(object sender, EventArgs e)
        {
            if (WindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Called by doExit just before Application.Shutdown. Any exception is logged and then
        /// swallowed, so it cannot stop the exit.
        /// </summary>
        private void StopFlexConnector()
        {
            try
            {
            
                Logger.getLogger().log("Stopped FlexConnector successfully.");
            }
            catch (Exception e)
            {
                QBWCLogger.Instance.LogError(0, "Error FlexConnector: \n" + e, "StopFlexConnector", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 448);
                Logger.getLogger().log("StopFlexConnector", e.Message);
                Logger.getLogger().log("StopFlexConnector", e.StackTrace);
            }
           
        }

        /// <summary>
        /// Exposes the marshalling delegates through the IQBWCForm interface, so other code can
        /// authorise a .qwc file or show a dialog on the UI thread.
        /// </summary>
        public DoAuthorizeQWC AuthorizeQWCDelegate
        {
            get { return myAuthorizeQWCDelegate; }
        }

        public DoShowMessageDialog ShowMessageDelegate
        {
            get { return myShowMessageDelegate; }
        }
        /// <summary>
        /// Stays null until QBWebConnector_Load assigns StartupHandler. Callers that read it before
        /// the window has loaded get null.
        /// </summary>
        public QBWebConnectorWPF.StartQBWCDelegate OnStartup
        {
            get { return StartupHandler; }
        }

        /// <summary>
        /// Entry point for later startup requests, reached through OnStartup. It processes the new
        /// arguments exactly as the constructor does, so files are loaded and the window is shown
        /// or hidden again.
        /// </summary>
        public void StartQBWC(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                Logger.getLogger().log("StartQBWC()", "ProcessArgs(): " + "Args Length = " + args.Length + " String: " + args);
            }

            this.ProcessArgs(args);
        }

        /// <summary>
        /// Sets the window to minimised, hidden and out of the taskbar. Taking it out of the
        /// taskbar as well as calling Hide leaves the tray icon as the only way back.
        /// </summary>
        private void HideWindow()
        {
            WindowState = WindowState.Minimized;
            Visibility = System.Windows.Visibility.Hidden;
            ShowInTaskbar = false;
            Hide();
        }

        /// <summary>
        /// Shows and activates the window unless a hidden start was requested. ignoreHidden
        /// overrides the "-minimized" and "-keephidden" switches; tray Restore and a left
        /// double-click on the tray icon pass true.
        /// </summary>
        private void ShowWindow(bool ignoreHidden)
        {
            // Example: after starting with "-keephidden", ShowWindow(false) from manualLoadOfWS
            // goes to the else branch and hides the window, while ShowWindow(true) from the tray
            // menu shows it.
            if ((!KeepHidden && !StartMinimized) || ignoreHidden)
            {
                Visibility = System.Windows.Visibility.Visible;

                // Restoring the window state and activating it are queued at Background priority.
                // They therefore run after Show below has made the window visible.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(() =>
                    {
                      WindowState = WindowState.Normal;
                      Activate();
                       
                        return;
                    }));
             
                ShowInTaskbar = true;
                Show();
            }
            else
            {
                HideWindow();
            }
        }

        /// <summary>
        /// Processes the arguments in order, so a later switch wins over an earlier one. For
        /// example, "-minimized -show" sets StartMinimized but passes ignoreHidden = true, and the
        /// window is still shown. Every argument that is not a switch is read as a .qwc file, and
        /// each such file is read before the window is shown or hidden. The method always returns
        /// true.
        /// </summary>
        private bool ProcessArgs(string[] args)
        {
            // With no arguments, ignoreHidden stays true and the window is shown.
            bool ignoreHidden = true;

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-minimized":
                        StartMinimized = true;
                        ignoreHidden = false;
                        break;
                    case "-keephidden":
                        KeepHidden = true;
                        ignoreHidden = false;
                        break;
                    case "-show":
                        ignoreHidden = true;
                        break;
                    // The wait cursor covers wm.ReadQWC. It ends as AppStarting rather than Arrow;
                    // manualLoadOfWS resets the cursor to Arrow after its own load.
                    default:
                        string filename = args[i];

                        this.Cursor = System.Windows.Input.Cursors.Wait;
                        wm.ReadQWC(filename);
                        wm.setPwdMgr(pwMgr);
                        this.Cursor = System.Windows.Input.Cursors.AppStarting;
                        break;
                }
            }

            // Runs once, after all arguments have been handled, so the final ignoreHidden value
            // decides whether the window is shown.
            ShowWindow(ignoreHidden);

            return true;
        }
        /// <summary>
        /// Loads both tray icons from manifest resources. The resource names must match the
        /// embedded file names exactly; otherwise GetManifestResourceStream returns null and the
        /// Icon constructor throws.
        /// </summary>
        public static void SetIcons()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            Stream myStream = myAssembly.GetManifestResourceStream("QBWebConnector.QBWebConnector.ico");
            m_icon1 = new Icon(myStream);
            myStream = myAssembly.GetManifestResourceStream("QBWebConnector.QBWebConnector2.ico");
            m_icon2 = new Icon(myStream);
        }

        /// <summary>
        /// Rebuilds the whole grid from the registry list of application names. A full rebuild is
        /// used because the row maps are cleared and refilled together with apps. When wm reports
        /// no applications, the grid controls are hidden and the picture and the "no application"
        /// label are shown.
        /// </summary>
        private void DisplayAllApps()
        {
            this.gridControl1.AutoGenerateColumns = false;
           
            int CountApps = wm.CountApps();
            // Both maps are cleared before any row is rendered. Without this, GridRowToAppMap.Add
            // would append after the old entries and every row index would point at the wrong
            // application.
            GridAppToRowMap.Clear();
            GridRowToAppMap.Clear();
            if (CountApps > 0)
            {
                apps.Clear();
                toggleGrid(true);
                string[] AppNames = rm.getAppNamesFromRegistry(false);
                if (AppNames == null)
                    AppNames = new string[0];
                
                // The row passed to RenderThisApp is apps.Count, not the loop index. An
                // application whose service is missing is therefore skipped without leaving a gap.
                // Example: names A, B, C with no service for B give A in row 0 and C in row 1.
                for (int row = 0; row < AppNames.Length; row++)
                {
                    string app = AppNames[row].ToString();
                    RenderThisApp(app, apps.Count);

                }
                // Assigns the same collection instance again. Since it is observable, the rows
                // added above are already visible through the binding.
                gridControl1.ItemsSource = apps;
            }
            else
            {
               toggleGrid(false);
            }
        }
        /// <summary>
        /// Swaps the grid, its buttons and its progress bars with the picture and the "no
        /// application" label. The label text is set in both branches, but the label is only
        /// visible when the grid is hidden.
        /// </summary>
        private void toggleGrid(bool visible)
        {
            if (visible == true)
            {
                picBox.Visibility = Visibility.Hidden;
                lblNoApp.Visibility = Visibility.Hidden;
                lblNoApp.Content = "No application currently registered with QuickBooks Web Connector. Use the add button if you would like to add an application.";
                gridControl1.Visibility = Visibility.Visible;
                btnSelectAll.Visibility = Visibility.Visible;
                btnSelectNone.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                lblProgress.Visibility = Visibility.Visible;
                progBarStatus.Visibility = Visibility.Visible;
                tbProgBarStatus.Visibility = Visibility.Visible;
                totalProgStatus.Visibility = Visibility.Visible;
                tbTotalProgStatus.Visibility = Visibility.Visible;
                lblTotalProgStatus.Visibility = Visibility.Visible;
                lblstatus.Visibility = Visibility.Visible;
                lblcurrUpd.Visibility = Visibility.Visible;
            }
            else
            {
                picBox.Visibility = Visibility.Visible;
                lblNoApp.Visibility = Visibility.Visible;
                lblNoApp.Content = "No application currently registered with QuickBooks Web Connector. Use the add button if you would like to add an application.";
                gridControl1.Visibility = Visibility.Hidden;
                btnSelectAll.Visibility = Visibility.Hidden;
                btnSelectNone.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;
                lblProgress.Visibility = Visibility.Hidden;
                progBarStatus.Visibility = Visibility.Hidden;
                tbProgBarStatus.Visibility = Visibility.Hidden;
                totalProgStatus.Visibility = Visibility.Hidden;
                tbTotalProgStatus.Visibility = Visibility.Hidden;
                lblTotalProgStatus.Visibility = Visibility.Hidden;
                lblstatus.Visibility = Visibility.Hidden;
                lblcurrUpd.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Returns false and writes the message to the status bar when wm has no service for the
        /// name. In that case no row and no map entries are added.
        /// </summary>
        private bool RenderThisApp(string AppName, int row)
        {
            IWebService webservice = wm.GetWS(AppName);
            if (webservice == null)
            {
                lblstatus.Text = MM.GetMessage(MM.ErrorCodes.msg_0011, new object[] { AppName });
                QBWCLogger.Instance.LogError(1011, lblstatus.Text, "RenderThisApp", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 634);
                return false;
            }
            // The QBWCApp must be added before the set_ helpers run, because each of them indexes
            // apps[row].
            QBWCApp app = new QBWCApp();
            apps.Add(app);
            set_UpdateCheckBox(row, webservice.UpdateMe);
            string displayName = webservice.AppName;
            // AppDisplayName is used when it is not empty; otherwise the internal AppName is
            // shown.
            if (webservice.AppDisplayName != "")
            {
                displayName = webservice.AppDisplayName;
            }
            set_NameNDesc(row, displayName, webservice.AppDescription, webservice.AppSupport);
            set_SetScheduleCheckBox(row, webservice.Enabled);
            set_RunEveryNumericUpDown(row, webservice.Enabled, webservice.Interval);
            set_StatusWindow(row, webservice.Enabled, webservice.LastRun, webservice.NextRun, webservice.Slr, webservice.MsgSeverity);
            set_PasswordTextBox(row, AppName);
            set_RemoveButton(row);
            // The map entries are added last, so only applications that rendered fully appear in
            // the maps. This keeps GridRowToAppMap index n equal to apps index n.
            GridAppToRowMap.Add(AppName, row);
            GridRowToAppMap.Add(AppName);
            return true;
        }

        private void set_UpdateCheckBox(int row, bool updateMe)
        {
            apps[row].UpdateMe = updateMe;
        }

        /// <summary>
        /// Builds an RTF block with the application name in bold, the description in italics and a
        /// support hyperlink. RTF's own characters in the values are escaped so they stay text.
        /// </summary>
        private void set_NameNDesc(int row, string AppName, string AppDescription, string AppSupport)
        {
            // The backslash is escaped first so the backslashes added for braces are not doubled
            // again. Example: "A{B}" becomes "A\{B\}". A null value becomes an empty string.
            Func<string, string> text = t => (t ?? "").Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}");
            StringBuilder rtfStr = new StringBuilder();
            rtfStr.Append(@"{\rtf1\ansi\ansicpg1252\deff0\deftab709{\fonttbl{\f0\farial\fprq2\fcharset0 Arial;}}");
            rtfStr.Append(@"{\colortbl ;\red0\green0\blue255;\red0\green0\blue128;}");
            rtfStr.Append(@"{\*\generator Msftedit 5.41.15.1507;}\viewkind4\uc1\pard\lang1033\b\f0\fs16 ");
            rtfStr.Append(text(AppName));
            rtfStr.Append(@"\b0\par\i ");
            rtfStr.Append(text(AppDescription));
            rtfStr.Append(@"\i0\par");
            // AppSupport appears twice: once as the field's link target inside quotes, and once as
            // the visible link text.
            rtfStr.Append(@"{\field{\*\fldinst{HYPERLINK '");
            rtfStr.Append(text(AppSupport));
            rtfStr.Append(@"' }}{\fldrslt{\cf2 For support: \cf2\ul ");
            rtfStr.Append(text(AppSupport));
            rtfStr.Append(@" }}}");
            rtfStr.Append(@"\cf0\ulnone\f0\fs15\par}");

            apps[row].Name = rtfStr.ToString();
        }

       
        /// <summary>
        /// Only sets Enabled to true. A new QBWCApp already starts false, so "false", null or any
        /// other text leaves the check box clear. The comparison ignores case and surrounding
        /// spaces.
        /// </summary>
        private void set_SetScheduleCheckBox(int row, string enabled)
        {

            if (enabled != null)
            {
                if (enabled.ToUpper().Trim().Equals("TRUE"))
                {
                    apps[row].Enabled = true;
                }

            }
        }

        /// <summary>
        /// A null enabled value leaves the interval cell unchanged. Otherwise the cell shows the
        /// formatted interval when scheduling is on and the interval is positive, and is blank in
        /// every other case.
        /// </summary>
        private void set_RunEveryNumericUpDown(int row, string enabled, string interval)
        {

            if (enabled != null)
            {
                // && stops at the first false test, so the interval is parsed only when enabled
                // reads "true". Convert.ToInt32 throws on non-numeric interval text.
                if (enabled.ToUpper().Trim().Equals("TRUE") && Convert.ToInt32(interval) > 0)
                {
                    apps[row].Interval = sm.intervalToShow(interval);
                }
                else
                {
                    apps[row].Interval = ""; 
                }
            }
        }


        /// <summary>
        /// Builds the row's status RTF from stored schedule data. The last and next run texts are
        /// filled in only when scheduling is on and a next run is stored.
        /// </summary>
        private void set_StatusWindow(int row, string enabled, string lastrun, string nextrun, string strLastResult, 
            WSStatus.Level severity)
        {

            string l_lastRun = "";
            string l_nextRun = "";
            if (Convert.ToDouble(nextrun) > 0 && enabled.ToUpper().Trim().Equals("TRUE"))
            {

                l_lastRun = sm.CalculateLastRunString(Convert.ToInt32(lastrun));
                l_nextRun = sm.CalculateNextRunString(Convert.ToInt32(nextrun));
                nextrun = "0";
            }
            else
            {
                l_lastRun = "";
                l_nextRun = "";
            }
            // A service with no stored result shows "Ready" as its last result.
            if (strLastResult == null)
            {
                strLastResult = "Ready";
            }

            string msg = GetFormattedRtfString(l_lastRun, strLastResult, l_nextRun, severity);
            apps[row].StatusText = msg;
           
        }

        /// <summary>
        /// Copies the stored password into the service and marks the row as having one. The model's
        /// Password only ever holds the text "BOGUSBOO", never the stored password itself.
        /// Exceptions are logged and their message is shown in the status bar instead of being
        /// raised.
        /// </summary>
        private void set_PasswordTextBox(int row, string AppName)
        {
            string password = null;
            try
            {

                // A non-empty password marks the row, and PasswordBox_Loaded later puts "BOGUSBOO"
                // into the row's box. A null password throws at the Length check and ends in the
                // catch block.
                password = pwMgr.getPassword(AppName, false);
                IWebService ws = wm.GetWS(AppName);
                if (ws != null)
                {
                    // The assignment is wrapped in SuspendEvents and ResumeEvents. This same
                    // pattern is used wherever this form writes to service properties.
                    ws.SuspendEvents();
                    ws.Password = password;
                    ws.ResumeEvents();
                }
                if (password.Length > 0)
                {
                    apps[row].Password = "BOGUSBOO";
                }
            }
            catch (Exception exception)
            {
                QBWCLogger.Instance.LogError(0, "Error set password : \n" + exception, "set_PasswordTextBox", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 751);	
				password = "";
                lblstatus.Text = exception.Message;
            }
           
        }

        /// <summary>
        /// Only the row recorded in selectedAppRow takes the current removeButtonEnabled value.
        /// Every other row keeps QBWCApp's default of true.
        /// </summary>
        private void set_RemoveButton(int row)
        {
            if (row == selectedAppRow)
            {
                apps[row].Remove = this.removeButtonEnabled;
            }
        }

        /// <summary>
        /// Passes null and true to wm.Update. The progress and status events raised during the run
        /// come back through the EventManager handlers.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            wm.Update(null, true);
        }
        /// <summary>
        /// doExit's return value becomes e.Cancel. It is true when the user declines to exit or an
        /// exit is already under way, so the close is cancelled; it is false after shutdown has
        /// been requested.
        /// </summary>
        private void QBWebConnector_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = doExit();
        }
        /// <summary>
        /// Keeps the tray menu item and the WPF menu header in step with notifyWindowOn. Each label
        /// names the action a click would take, not the current state.
        /// </summary>
        private void PresetMenuItems()
        {
            if (notifyWindowOn)
            {

                this.menuItemNotification.Text = "Disable Notification";
                menuItem_EnableDisableNotification.Header = "Disable Notification";
            }
            else
            {
                this.menuItemNotification.Text = "Enable Notification";
                menuItem_EnableDisableNotification.Header = "Enable Notification";
            }
        }
        private string nameAndVersion()
        {
            return "QBWebConnector " + productVersion;
        }
        /// <summary>
        /// Swaps the two icons on every tick. With the 500 ms timer from toggleBlinkingIcon, each
        /// icon shows for half a second.
        /// </summary>
        private void blinkingIcon_Tick(object sender, EventArgs e)
        {
            try
            {
                if (toggleIcon)
                {
                    this.notifyIcon1.Icon = icon1;
                    toggleIcon = false;
                }
                else
                {
                    this.notifyIcon1.Icon = icon2;
                    toggleIcon = true;
                }
            }
            catch (Exception exception)
            {
                QBWCLogger.Instance.LogError(0, "Error blinkingIcon_Tick : \n" + exception, "blinkingIcon_Tick", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 814);
            }
        }

        /// <summary>
        /// Yields only the rows the grid has generated containers for. Rows whose containers are
        /// not generated return null from ContainerFromItem and are skipped.
        /// </summary>
        private IEnumerable<DataGridRow> GetDataGridRows(System.Windows.Controls.DataGrid grid)
        {
            var itemsSource = grid.ItemsSource as IEnumerable;
            if (null == itemsSource) yield return null;
            foreach (var item in itemsSource)
            {
                var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (null != row) yield return row;
            }
        }
        /// <summary>
        /// Empties every PasswordBox found as the first visual child of a cell in the generated
        /// rows. Any exception, such as a cell without content, ends the walk silently.
        /// </summary>
        private void ClearPasswordBoxesInDataGrid()
        {
            try
            {
                IEnumerable<DataGridRow> rows  = GetDataGridRows(this.gridControl1);
                System.Windows.DependencyObject child;
                foreach (DataGridRow row in rows)
                {
                    foreach (DataGridColumn column in gridControl1.Columns)
                    {
                        child = System.Windows.Media.VisualTreeHelper.GetChild(column.GetCellContent(row), 0);
                        if (child is PasswordBox)
                        {
                            (child as PasswordBox).Password = "";
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            

        }
        /// <summary>
        /// Clears the stored passwords first, then the boxes on screen, and reports the result in
        /// the status bar.
        /// </summary>
        private void menuItem_ClearAllStoredPwds_Click(object sender, EventArgs e)
        {
            this.pwMgr.clearAllStoredPasswords();
            ClearPasswordBoxesInDataGrid();
            lblstatus.Text = "Cleared all stored Passwords";
        }

        /// <summary>
        /// Translates a grid row into its application through GridRowToAppMap and sets that
        /// service's update flag. Rows with no service are ignored.
        /// </summary>
        private void setUpdateByRow(int row, bool toUpdate) 
        {
            string appName = (string)GridRowToAppMap[row];
            IWebService ws = wm.GetWS(appName);
            if (ws != null) 
            {
                ws.UpdateMe = toUpdate;
            } 
        }

        /// <summary>
        /// Ticks every row in both the model and the services, then sets count to the row count.
        /// The buttons are switched so that only Select None and Update are enabled.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
           
	        int countrows = gridControl1.Items.Count;
                
            if (countrows <= 0) 
            {
               lblstatus.Text = MM.GetMessage(MM.ErrorCodes.msg_0018);
            }
            else 
            {
               for (int row = 0; row < countrows; row++) 
               {
                   apps[row].UpdateMe = true;
                   setUpdateByRow(row, true);
               }
            }
         
            // count is set even when the grid is empty, in which case it becomes 0 and the status
            // bar shows the message instead.
            count = countrows;
            btnUpdate.IsEnabled = true;
            btnSelectNone.IsEnabled = true;
            btnSelectAll.IsEnabled = false;
        }

        /// <summary>
        /// Clears every row's update flag in both the model and the services and resets count to 0.
        /// Update and Select None are disabled and Select All is enabled.
        /// </summary>
        private void btnSelectNone_Click(object sender, EventArgs e)
        {
	        int countrows = gridControl1.Items.Count;
                
            if (countrows <= 0) {
                lblstatus.Text = MM.GetMessage(MM.ErrorCodes.msg_0019);
            }
            else {
                for (int row = 0; row < countrows; row++) {
                    apps[row].UpdateMe = false;
                    setUpdateByRow(row, false);
                }
            }
            
            count = 0;
            btnSelectAll.IsEnabled = true;
            btnSelectNone.IsEnabled = false;
            btnUpdate.IsEnabled = false;
              
        }

        /// <summary>
        /// Same effect as minimising: the window is hidden and stays reachable from the tray icon.
        /// </summary>
        private void btnHide_Click(object sender, EventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized; 
            this.Hide();
        }

        /// <summary>
        /// Exits the application unless an exit is already running or the user refuses while
        /// applications are scheduled. The return value means "cancel the close": true if the user
        /// refused or m_exiting was already set, false otherwise, including after a logged
        /// exception.
        /// </summary>
        private bool doExit()
        {
            try
            {
                // A second request arriving while shutdown is in progress returns at once and does
                // not ask the user again.
                if (m_exiting)
                {
                    return true;
                }

                // The user is asked to confirm only when wm reports scheduled applications.
                // Answering No or Cancel keeps the program running.
                if (wm.AnyScheduled())
                {
                    System.Windows.Forms.DialogResult result = MM.ShowWarning(MM.ErrorCodes.msg_0020, QBWebConnector.MM.Buttons.YesNo, QBWebConnector.MM.Icons.Question);
                    if (result == System.Windows.Forms.DialogResult.No || result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return true;
                    }
                }

                // The flag is set before shutdown starts, so the Closing event raised during
                // shutdown takes the early return above.
                m_exiting = true;
                rm.setUpdateLock(false);
                this.notifyIcon1.Visible = false;
                notifyIcon1.Dispose();

                StopFlexConnector();
                // Shutdown begins only after the update lock is released and the tray icon is
                // hidden and disposed.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                QBWCLogger.Instance.LogError(0, "Error while exiting : \n" + e, "doExit", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 954);
            }
            // Reached both after a requested shutdown and after a logged exception; both return
            // false, so the close is not cancelled.
            return false;//handled
        }
        private void btnExit_Click(object sender, EventArgs e)
        {
            doExit();
        }
      
		/// <summary>
		/// Hides the window when a size change leaves it minimised. This repeats the StateChanged
		/// check.
		/// </summary>
		private void QBWebConnector_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (WindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }
        }
       
		private void menuItemRestore_Click(object sender, EventArgs e)
        {
            ShowWindow(true);
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            doExit();
        }

        private void menuItemNotification_Click(object sender, EventArgs e)
        {
            enableDisableNotification();
        }
        private void menuItemHelp_Click(object sender, EventArgs e)
        {
            showHelp();
        }
        private void menuItemClearLog_Click(object sender, EventArgs e)
        {
            Logger.getLogger().clearLog();
            lblstatus.Text = "Log file has been cleared.";
        }

        /// <summary>
        /// Only the left mouse button restores the window. It passes true, so the "-minimized" and
        /// "-keephidden" switches do not block it.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            // The cast relies on the tray icon passing MouseEventArgs to its DoubleClick handlers.
            System.Windows.Forms.MouseEventArgs me = (System.Windows.Forms.MouseEventArgs)e;
            if (me.Button == MouseButtons.Left)
            {
                this.ShowWindow(true);
            }
        }

       
        private void btnHelp_Click(object sender, EventArgs e)
        {
            showHelp();
        }

        /// <summary>
        /// Opens the help file with no parent control.
        /// </summary>
        private void showHelp()
        {
            System.Windows.Forms.Help.ShowHelp(null, helpFileName);
        }

        /// <summary>
        /// F1 opens help whenever the window receives the key.
        /// </summary>
        private void QBWebConnector_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                showHelp();
            }
        }

        /// <summary>
        /// Opens the troubleshooting page in the browser only when the user answers OK.
        /// </summary>
        private void troubleShoot()
        {
            System.Windows.Forms.DialogResult result = MM.ShowWarning(MM.ErrorCodes.msg_0057, QBWebConnector.MM.Buttons.OKCancel, QBWebConnector.MM.Icons.Asterisk);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                QBWebConnector.URLHandler.LaunchBrowser("http://test.developer.vendor.example/QBWC/TroubleshootQBWC/index.aspx");
            }
       }

        private void btnTroubleShoot_Click(object sender, EventArgs e)
        {
                troubleShoot();
        }

        private void menuItem_EnableDisableNotification_Click(object sender, EventArgs e)
        {
            enableDisableNotification();
        }
        private void menuItem_ClearLog_Click(object sender, EventArgs e)
        {
            Logger.getLogger().clearLog();
            lblstatus.Text = "Log file has been cleared.";
        }
        private void menuItem_Exit_Click(object sender, EventArgs e)
        {
            doExit();
        }
        private void menuItem_HelpOnQBWC_Click(object sender, EventArgs e)
        {
            showHelp();
        }
        private void menuItem_HelpAboutQBWC_Click(object sender, EventArgs e)
        {
            AboutQBWC aboutQBWC = new AboutQBWC();
            aboutQBWC.Show();
        }

        /// <summary>
        /// Errors from pwMgr.changeMK are logged and their message is shown in the status bar, so
        /// the menu click never raises an exception.
        /// </summary>
        private void menuItem_ChangeMK_Click(object sender, EventArgs e)
        {
            try
            {
                pwMgr.changeMK();
            }
            catch(Exception MKexception)
            {
                QBWCLogger.Instance.LogError(0, "Error menuItem_ChangeMK_Click : \n" + MKexception, "menuItem_ChangeMK_Click", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 1082);
				lblstatus.Text = MKexception.Message;
            }
            

        }

		private void menuItem_AddAnApp_Click(object sender, EventArgs e)
        {
           manualLoadOfWS(); 
        }
        /// <summary>
        /// Lets the user pick a .qwc file and reads it through wm. The password manager is handed
        /// to wm again after the read, whether or not the read succeeded.
        /// </summary>
        private void manualLoadOfWS()
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Title = "Select a .QWC file";
            openFileDialog1.InitialDirectory = "c:\\";
            // The filter has two identical entries, and FilterIndex is 1-based, so 2 selects the
            // second one.
            openFileDialog1.Filter = "All qwc files (*.qwc)|*.qwc|All qwc files (*.qwc)|*.qwc";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                
                // Select All is enabled only when ReadQWC reports success.
                if (wm.ReadQWC(openFileDialog1.FileName))
                {
                    btnSelectAll.IsEnabled = true;
                }
                wm.setPwdMgr(pwMgr);
                Cursor = System.Windows.Input.Cursors.Arrow;
                // Passes false, so a window started with "-minimized" or "-keephidden" is hidden
                // again after the file is loaded.
                ShowWindow(false);
            }
        
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            manualLoadOfWS();
        }
       
        /// <summary>
        /// Clears the box on focus so the user types a complete new password. passwordBox_LostFocus
        /// puts "BOGUSBOO" back if nothing is typed.
        /// </summary>
        private void passwordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = sender as PasswordBox;
            pb.Password = "";
        }
        /// <summary>
        /// Opens the last-result window for the row whose status text was clicked. Before that, it
        /// re-marks the row's password box when a stored password exists.
        /// </summary>
        private void statusTextRTB_Click(object sender, MouseButtonEventArgs e)
        {
            int row = getRowFromFE(sender as FrameworkElement);
           
            if (row < 0)
            {
                return;
            }

            string appName = (string)GridRowToAppMap[row];
            // Passing true here, and false in passwordBox_LostFocus, changes how pwMgr.getPassword
            // looks up the password.
            if ("" != pwMgr.getPassword(appName, true))
            {
                setPasswordBox(row, "BOGUSBOO");
            }

            IWebService ws = wm.GetWS(appName);
            if (ws == null)
            {
                return;
            }
            string shortLastResult = ws.Slr;
            string longLastResult = ws.Llr;
            string homePage = ws.AppSupport;
            string appVersion = ws.AppVersion;

            // The result window has this window as its owner and is shown without blocking.
            ShowLastResult result  = new ShowLastResult();
            result.Owner = this;
			result.set_lastResultWindow(appVersion, appName, homePage, shortLastResult, longLastResult);
            result.Show();
        }

        /// <summary>
        /// Used only around sm.validateRunEveryNSeconds, so interval_LostFocus returns at once if
        /// it is raised again while validation runs.
        /// </summary>
        private void SuspendUIEvents()
        {
            sendUIEvents = false;
        }

         
        private void ResumeUIEvents()
        {
            sendUIEvents = true;
        }

        /// <summary>
        /// Saves a newly typed password and puts "BOGUSBOO" back in the box. Example: typing "abc"
        /// calls wm.SetPassword(app, "abc") and the box then shows "BOGUSBOO". Leaving the box
        /// empty saves nothing and restores "BOGUSBOO" if a password is stored.
        /// </summary>
        private void passwordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = sender as PasswordBox;
            int row = getRowFromFE(pb);
           
            if (row <0)
            {
                return;
            }
            
            string appName = (string)GridRowToAppMap[row];
            string password = pb.Password;
            // An empty box never clears a stored password; only the displayed text is restored.
            if (password == "")
            {
                if ("" != pwMgr.getPassword(appName, false))
                {
                    pb.Password = "BOGUSBOO";
                }
                return;
            }
            // If the box still holds exactly "BOGUSBOO", it was not edited, and nothing is saved.
            if (password != "BOGUSBOO" && password.Length > 0)
            {
                wm.SetPassword(appName, password);
                pb.Password = "BOGUSBOO";
            }
        }

        /// <summary>
        /// Validates the minute value typed into a row's interval box and stores it on the service.
        /// Values that cannot be used are replaced with the previous minutes value, or with "1"
        /// when the computed interval is not positive.
        /// </summary>
        private void interval_LostFocus(object sender, RoutedEventArgs e)
        {
            // Returns while sendUIEvents is false, so a focus loss during validation does not
            // start a second run.
            if (!sendUIEvents)
            {
                return;
            }

            NumericUpDownControl.NumericBox nuc = sender as NumericUpDownControl.NumericBox;
            int row = getRowFromFE(nuc);
            if (row < 0)
            {
                return;
            }
            string backup;
            int intervalToSet = 0;
            string appName = (string)GridRowToAppMap[row];
            IWebService ws = wm.GetWS(appName);
            if (ws == null)
            {
                return;
            }
            // ws.Interval is treated as seconds, so the backup is in whole minutes: "300" gives
            // "5" and "90" gives "1". Non-numeric stored text throws here, before the try block.
            backup = Convert.ToString(Convert.ToInt32(ws.Interval) / 60);
            try
            {
                int minuteToSet;
                string MinuteString = nuc.Value.ToString();

                // An empty box leaves the stored interval unchanged.
                if (MinuteString.Equals(""))
                {
                    return;
                }

                minuteToSet = Convert.ToInt32(MinuteString);
                // Values above 525946 minutes are not stored. The else branch restores the backup
                // and shows an error.
                if (minuteToSet <= 525946)
                {
                    // Returns -1 when the change is not to be made. Otherwise it returns the value
                    // that is stored in ws.Interval below.
                    intervalToSet = sm.getActualInterval(appName, MinuteString);
                    if (intervalToSet == -1)
                    {
                        // user does not want to change value
                        return;
                    }

                    // A non-positive result shows an error and resets the box to "1"; the service
                    // itself is not changed.
                    if (intervalToSet <= 0)
                    {
                        MM.ShowError(MM.ErrorCodes.msg_0055,
                                     QBWebConnector.MM.Buttons.OK,
                                           QBWebConnector.MM.Icons.Warning);
                        apps[row].Interval = "1";
                    }
                    // Only a positive interval reaches the service, inside SuspendEvents and
                    // ResumeEvents, and is then checked by sm.validateRunEveryNSeconds.
                    if (intervalToSet > 0)
                    {
                        ws.SuspendEvents();
                        ws.Interval = Convert.ToString(intervalToSet);
                        SuspendUIEvents();
                        sm.validateRunEveryNSeconds(appName, true);
                        ResumeUIEvents();
                        ws.ResumeEvents();
                    }
                }
                else
                {
                    // to reset to backup value
                    apps[row].Interval = backup;
                    MM.ShowError(MM.ErrorCodes.msg_0086,
                                    QBWebConnector.MM.Buttons.OK,
                                    QBWebConnector.MM.Icons.Warning);
                }
            }
            catch (System.FormatException exception)
            {
                // Text such as "abc" makes Convert.ToInt32 throw FormatException; the box is then
                // reset to the backup minutes.
                QBWCLogger.Instance.LogError(1054, MM.GetMessage(MM.ErrorCodes.msg_0054) + exception, "interval_LostFocus", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 1277);	
                MM.ShowError(MM.ErrorCodes.msg_0054, QBWebConnector.MM.Buttons.OK, QBWebConnector.MM.Icons.Asterisk);

                 appName = (string)GridRowToAppMap[row];
                 ws = wm.GetWS(appName);
                 if (ws != null)
                 {
                     apps[row].Interval = backup;
                 }
                
            }
            catch (System.OverflowException exception)
            {
                // Digits beyond the int range make Convert.ToInt32 throw OverflowException. The
                // box is reset to the backup and the same error as the upper-limit check is shown.
                QBWCLogger.Instance.LogError(1086, MM.GetMessage(MM.ErrorCodes.msg_0086) + exception, "interval_LostFocus", "c:\\QBWC_syncfusion\\QBWebConnector\\image\\tools\\QBWebConnector\\QBWebConnector\\QBWebConnector.xaml.cs", 1289);	
               appName = (string)GridRowToAppMap[row];
                ws = wm.GetWS(appName);
                if (ws != null)
                {

                    apps[row].Interval = backup;
                }
                MM.ShowError(MM.ErrorCodes.msg_0086, QBWebConnector.MM.Buttons.OK, QBWebConnector.MM.Icons.Warning);
            }
        }

        /// <summary>
        /// Fills an empty interval box from the stored value when it receives focus. A box that
        /// shows "REAL TIME" is left as it is.
        /// </summary>
        private void interval_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericUpDownControl.NumericBox nuc = sender as NumericUpDownControl.NumericBox;
            int row = getRowFromFE(nuc);
            if (row < 0)
            {
                return;
            }
            string appName = (string)GridRowToAppMap[row];
            IWebService ws = wm.GetWS(appName);
            
            // The comparison ignores case, so any capitalisation of "real time" leaves the box
            // untouched.
            if (nuc.Value.ToString().ToUpper().Equals("REAL TIME"))
            {
                return;
            }

            // Example: a stored interval of "90" seconds gives 90 / 60 = 1 minute with integer
            // division. A stored value of 0, or no service, gives "1".
            if (nuc.Value.ToString().Trim().Equals(""))
            {
                int interval = 0;

                if (ws != null)
                {
                  interval = Convert.ToInt32(ws.Interval);
                    lblstatus.Text = "Fetched last stored interval for " + appName;
                }
                if (interval > 0)
                {
                    apps[row].Interval = Convert.ToString(interval / 60);
                   

                }
                else
                {
                    apps[row].Interval = "1";
                   

                }

            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the application through wm. When the removed row was
        /// ticked for update, count goes down and the button states are adjusted. The grid itself
        /// is redrawn by OnWSListChanged, not here.
        /// </summary>
        private void removeBtn_Click(object  sender, RoutedEventArgs e)
        {
            // The row to remove is the one whose button was clicked, whichever row is selected.
            int row = getRowFromFE(sender as FrameworkElement);
            if (row < 0)
            {
                return;
            }
            string appName = GridRowToAppMap[row].ToString();
            string msg = MM.GetMessage(MM.ErrorCodes.msg_0056);
            msg += "\r\n\r\n";
            msg += "Remove this application?";
            msg += "\r\n\r\n";
            // Only a Yes answer removes the application; any other answer leaves everything
            // unchanged.
            if (MM.ShowWarning(msg, QBWebConnector.MM.Buttons.YesNo, QBWebConnector.MM.Icons.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // The update flag is read before RemoveApp, because the service cannot be looked
                // up after it has been removed.
                bool updateChecked = false;
                IWebService ws = wm.GetWS(appName);
                if (ws.UpdateMe)
                {
                    updateChecked = true;
                }
                if (wm.RemoveApp(appName))
                {
                    if (updateChecked)
                    {
                        count--;
                        if (count == 0)
                        {
                            btnUpdate.IsEnabled =false;
                            btnSelectNone.IsEnabled = false;
                        }
                    }
                    // This compares count with the grid's current item count, which the removal
                    // has not yet refreshed.
                    if (count == gridControl1.Items.Count)
                    {
                        btnSelectAll.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the update flag of the grid's selected row and keeps count and the three buttons
        /// in step with it. The row comes from SelectedIndex, not from the check box that raised
        /// the event.
        /// </summary>
        private void updateCB_Changed(object sender, RoutedEventArgs e)
        {
            // Returns when no row is selected; otherwise GridRowToAppMap would be indexed with -1.
            int rowIndex = gridControl1.SelectedIndex;
            // if no row() selected exception occurs
            if (rowIndex < 0) return;
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            string appName = (string)GridRowToAppMap[rowIndex];
            QBWCLogger.Instance.setAppName(appName);
            IWebService ws = wm.GetWS(appName);
            if (ws == null)
            {
                return;
            }

            // Setting UpdateMe happens between SuspendEvents and ResumeEvents, the same pattern
            // used for every service property written from this form.
            ws.SuspendEvents();

			if (cb.IsChecked == true)
			{
                ws.UpdateMe = true;
                count++;
                if ("" != pwMgr.getPassword(appName, true))
                {
                    setPasswordBox(rowIndex, "BOGUSBOO");
                }
            }
			else
			{
                ws.UpdateMe = false;
                count--;
            }

            // Three button states: none ticked disables Update and Select None; all ticked
            // disables Select All; anything in between enables all three. Example with 3 rows:
            // count going from 2 to 3 disables Select All.
            if (count == 0)
            {
                btnUpdate.IsEnabled = false;
                btnSelectNone.IsEnabled = false;
                btnSelectAll.IsEnabled = true;
            }
            else if (count == gridControl1.Items.Count)
            {
                btnSelectAll.IsEnabled = false;
                btnUpdate.IsEnabled = true;
                btnSelectNone.IsEnabled = true;
            }
            else
            {
                btnSelectAll.IsEnabled = true;
                btnUpdate.IsEnabled = true;
                btnSelectNone.IsEnabled = true;
            }
           
            ws.ResumeEvents();
          

        }

        /// <summary>
        /// Writes the given text into the PasswordBox cells of one grid row. A row with no
        /// generated container makes the lookups throw; the exception is swallowed and nothing is
        /// written.
        /// </summary>
        private void setPasswordBox(int rowIndex, string password)
        {
            try
            {
                // ContainerFromIndex returns only rows that already have a generated container.
                DataGridRow row = (DataGridRow)gridControl1.ItemContainerGenerator.ContainerFromIndex(rowIndex);

                foreach (DataGridColumn column in gridControl1.Columns)
                {
                    DependencyObject dp = System.Windows.Media.VisualTreeHelper.GetChild(column.GetCellContent(row), 0);

                    if (dp is PasswordBox)
                    {
                        (dp as PasswordBox).Password = password;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Flips the selected application's scheduling based on its stored "Enabled" text rather
        /// than the check box's state. When scheduling is turned off, the status is reset to
        /// "Ready" and the interval cell is cleared; when it is turned on, the schedule data is
        /// shown again.
        /// </summary>
        private void autoRunCB_Changed(object sender, RoutedEventArgs e)
        {
            int row = gridControl1.SelectedIndex;
            // if no row() selected exception occurs
            if (row < 0) return;
            string appName = (string)GridRowToAppMap[row];
            IWebService ws = wm.GetWS(appName);
            if (ws == null)
            {
                return;
            }
            bool enabled = false;
            ws.SuspendEvents();

            // A null Enabled value means scheduling was never set up. That case goes to the else
            // branch, which also applies the default schedule.
            if (ws.Enabled != null)
            {
                // bool.TryParse ignores case, so "TRUE" disables scheduling. Unparsable text
                // leaves enabled false and turns scheduling on.
                bool.TryParse(ws.Enabled, out enabled);

                if (enabled)
                {
                    ws.Enabled = "false";
                    setStatus(appName, "", "Ready", "", "",WSStatus.Level.INFO);
                    set_RunEveryNumericUpDown(row, ws.Enabled, ws.Interval);
                    this.slog("gridControl1_CheckBoxClicked()", "Scheduling has been disabled for " + appName);
                }
                else
                {
                    ws.Enabled = "true";
                    showScheduleDataInGrid(appName);
                    if ("" != pwMgr.getPassword(appName, true))
                    {
                        setPasswordBox(row, "BOGUSBOO");
                    }
                }
           
            }
            else
            {
                // First-time enabling stores "true", lets sm apply the default schedule, and then
                // shows it in the grid.
                ws.Enabled = "true";
                sm.setDefaultScheduling(appName);
                showScheduleDataInGrid(appName);
            }

            ws.ResumeEvents();
        }



        /// <summary>
        /// Reads the current schedule through sm.GetScheduleData, then pushes the interval and the
        /// run data into the grid and logs the change in the status bar.
        /// </summary>
        private void showScheduleDataInGrid(string appName)
        {
            
            string l_interval = "";
            string l_lastRun = "";
            string l_lastResult = "";
            string l_nextRun = "";

            // The ref strings come back filled. Convert.ToInt32 on the interval throws if the
            // interval text is not numeric.
            sm.GetScheduleData(appName, ref l_interval, ref l_lastRun, ref l_lastResult, ref l_nextRun);
            this.setEveryMinInUI(appName, Convert.ToInt32(l_interval));
            this.setStatus(appName, l_lastRun, l_lastResult, "", l_nextRun,WSStatus.Level.INFO);
            this.slog("gridControl1_CheckBoxClicked()",
                "Scheduling has been enabled for '" +
                appName + "' with interval = " + sm.intervalToShow(l_interval) +
                ". Last and next run time will be updated after the next automatic update.");

        }

        /// <summary>
        /// UtilityManager returns the new setting. Any value other than "disabled" is treated as
        /// enabled by updateNotificationSettingInUI.
        /// </summary>
        private void enableDisableNotification()
        {
            string notified = UtilityManager.enableDisableNotification();
            updateNotificationSettingInUI(notified);
        }
        private void btnViewLog_Click(object sender, EventArgs e)
        {
            Logger.getLogger().viewLog();
        }
        //  Data event handler code

        private void QBWebConnector_Load(object sender, RoutedEventArgs e)
        {
            // The grid and the row maps are built before any EventManager handler is attached, so
            // incoming events find their rows.
            DisplayAllApps();

            InitializeScheduler();
            // From here on OnStartup returns a usable delegate for later startup requests.
            StartupHandler = new StartQBWCDelegate(StartQBWC);

			// These are static events, so the handlers stay attached for the life of the process.
			// Each handler marshals its work to the UI thread through Dispatcher.Invoke.
			EventManager.UpdateStatusChanged += new UpdateProcessHandler(OnUpdateStatusChanged);
            EventManager.ExitQBWC += new ExitQBWCHandler(OnExitQBWC);
            EventManager.StatusChanged += new StatusChangedHandler(OnStatusChanged);
            EventManager.ProgressChanged += new ProgressChangedHandler(OnProgressChanged);
            EventManager.TotalProgressChanged += new ProgressChangedHandler(OnTotalProgressChanged);
            EventManager.IntervalChanged += new IntervalChangedHandler(OnIntervalChanged);
            EventManager.NextWakeupTimeChanged += new NextWakeupTimeChangedHandler(OnNextWakeupTimeChanged);
            EventManager.WSListChanged += new WSListChangedHandler(OnWSListChanged);
            EventManager.UserAttentionNeeded += new UserAttentionNeededHandler(OnUserAttentionNeeded);
            EventManager.UIRenderNeeded += new UIRenderHandler(OnUIRenderNeeded);

            this.Title = "QuickBooks Web Connector " + productVersion;

            string title = this.Title + " has started.";
            title = title + "\n" + System.DateTime.Now.ToLongDateString() 
                + " at " + System.DateTime.Now.ToLongTimeString();
            
            Logger.getLogger().log("QBWebConnector_Load()", "\n" + title);

            lblstatus.Text = title;
            
            // StartMinimized hides the window even if an earlier ShowWindow call showed it.
            // Otherwise the hidden-start switches are honoured through ShowWindow(false).
            if (StartMinimized)
            {
                HideWindow();
            }
            else
            {
                ShowWindow(false);
            }
            
            Logger.getLogger().log("QBWebConnector_Load()", "QBWC Form Loaded");        
        }

        /// <summary>
        /// Creates the one-second clock that drives EventManager.OnClockTicked. Tick is attached
        /// after Start, which works because the first tick fires only after a full interval has
        /// passed.
        /// </summary>
        private void InitializeScheduler()
        {
            
            Clock = new System.Windows.Forms.Timer();
            Clock.Interval = 1000;
            Clock.Start();
           
            Clock.Tick += new EventHandler(Clock_Ticked);
        }

        /// <summary>
        /// Shared by Clock and Scheduler. The timer that fired is passed on as the sender.
        /// </summary>
        private void Clock_Ticked(Object sender, EventArgs args)
        {
            EventManager.OnClockTicked(sender);
        }
        // Inherited Method from IQBWCForm

        public System.Windows.Forms.DialogResult AuthorizeQWC(QWCReader QWC)
        {
            
			// Called from another thread, the method runs itself again on the UI thread through
			// the stored delegate and blocks until the dialog closes, then returns the dialog's
			// result.
			if (!Dispatcher.CheckAccess())
				return (System.Windows.Forms.DialogResult)Dispatcher.Invoke(myAuthorizeQWCDelegate,
                                                   new Object[] { QWC });

			QWCOpenDialog qwcodWindow = new QWCOpenDialog(QWC);
			return qwcodWindow.ShowDialog();
		}

        /// <summary>
        /// Same marshalling as AuthorizeQWC: the form is shown modally on the UI thread and the
        /// caller waits for its result.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowMessageDialog(System.Windows.Forms.Form md)
        {
			if (!Dispatcher.CheckAccess())
				return (System.Windows.Forms.DialogResult)Dispatcher.Invoke(myShowMessageDelegate,
                                                   new Object[] { md});
			return md.ShowDialog();
		}

        /// <summary>
        /// Rebuilds one row's name and description cell from the current service data, using the
        /// row from GridAppToRowMap.
        /// </summary>
        public void renderNameDesc(string AppName)
        {
            IWebService ws = wm.GetWS(AppName);
            if (ws == null)
            {
                return;
            }
            int row= (int)GridAppToRowMap[AppName];

            string displayName = ws.AppName;
            if (ws.AppDisplayName != "")
            {
                displayName = ws.AppDisplayName;
            }
            set_NameNDesc(row, displayName, ws.AppDescription, ws.AppSupport);

        }


        /// <summary>
        /// Render requests may arrive on another thread, so the redraw is marshalled to the UI
        /// thread.
        /// </summary>
        public void OnUIRenderNeeded(object sender, UIRender args)
        {

			Dispatcher.Invoke(new renderUIDelegate(renderNameDesc),
                                   new Object[] { args.AppName });
            
        }

        /// <summary>
        /// Turning blinking on replaces the 500 ms timer of an earlier call. Turning it off restores
        /// the first icon and keeps the tray icon visible.
        /// </summary>
        public void toggleBlinkingIcon(bool on)
        {
            if (on)
            {
                if (BlinkingIconClock != null) BlinkingIconClock.Dispose();
                BlinkingIconClock = new System.Windows.Forms.Timer();
                BlinkingIconClock.Interval = 500;
                BlinkingIconClock.Start();
                BlinkingIconClock.Tick += new EventHandler(blinkingIcon_Tick);
            }
            else
            {
                if (BlinkingIconClock != null)
                {
                    BlinkingIconClock.Stop();
                    BlinkingIconClock.Dispose();
                    notifyIcon1.Icon = icon1;
                    notifyIcon1.Visible = true;
                }
            }
        }

        /// <summary>
        /// Blinking starts or stops according to args.Needed, with the change made on the UI
        /// thread.
        /// </summary>
        public void OnUserAttentionNeeded(object sender, WSAttention args)
        {
			Dispatcher.Invoke(new toggleBlinkingIconDelegate(toggleBlinkingIcon), 
                                   new Object[] { args.Needed });
		}
        public void updateStatus(string text)
        {
            this.lblstatus.Text = text;
           
        }
        /// <summary>
        /// This is the status handler given to RegistryManager, so registry code can write to the
        /// status bar from any thread.
        /// </summary>
        public void showInlblStatus(string text)
        {
			Dispatcher.Invoke(new showInlblStatusDelegate(updateStatus), 
                                   new Object[] { text });
        }

        /// <summary>
        /// Decides whether a message pops up. An empty application name uses the global registry
        /// setting. For a named service, Notify "true" always shows the message, "false" never
        /// does, and null or "" falls back to the global setting. Any other value, or an unknown
        /// application, shows nothing.
        /// </summary>
        public void notify(string appName, string msg)
        {

            IWebService ws = null;

            // Messages not tied to an application are governed only by rm.getNotifyWindowOn().
            if (appName == null || appName == "")
            {
                if (rm.getNotifyWindowOn() == true)
                {
                    doNotify(msg);
                }
                return;
            }

            ws = wm.GetWS(appName);
            if (ws == null)
            {
                return;
            }

            // Example: Notify "" with the global setting on shows the popup; Notify "TRUE" shows
            // nothing, because the comparisons are exact and case-sensitive.
            if (ws.Notify == "true")
            {
                doNotify(msg);
            }
            else if (ws.Notify == "false")
            {
                return;
            }
            else if (ws.Notify == null || ws.Notify == "")
            {
                if (rm.getNotifyWindowOn() == true)
                {
                    doNotify(msg);
                }
            }
        }

        /// <summary>
        /// Shows a 210 by 130 popup that waits 5000 ms, with a white-to-highlight vertical gradient
        /// behind black text.
        /// </summary>
        private void doNotify(string msg)
        {
         
            Notification n = new Notification("     QuickBooks Web Connector", msg);
            n.SetDimensions(210, 130);
           
            n.TitleFont = new Font("Tahoma", 7.5F, System.Drawing.FontStyle.Bold);
            n.Font = new Font("Tahoma", 7.5F);
            n.WaitTime = 5000;
            n.BackgroundStyle = Notification.BackgroundStyles.VerticalGradient;
            n.ClockState = Notification.ClockStates.None;
            n.BackColor = System.Drawing.Color.White;
            n.GradientColor = System.Drawing.SystemColors.Highlight;
            n.TitleColor = System.Drawing.Color.Black;
            n.TextColor = System.Drawing.Color.Black;
            n.Notify();
            // Both progress bars are reset to 0 whenever a popup is shown.
            totalProgStatus.Value =  0;
            progBarStatus.Value = 0;
                       
        }

        /// <summary>
        /// Changes the model property; the binding updates the row's Remove button.
        /// </summary>
        private void setRemoveButton(int row, bool status)
        {
            apps[row].Remove = status;

        }
        /// <summary>
        /// Called from the update process, possibly off the UI thread. The row lookup and the
        /// model change are marshalled to the dispatcher, which redraws the row maps; a service
        /// without a row has no button to change.
        /// </summary>
        public void OnUpdateStatusChanged(object sender, string appName, bool status)
        {
			// removeButtonEnabled is stored before marshalling, so a later full redraw through
			// set_RemoveButton uses the same state.
			removeButtonEnabled = status;
			Dispatcher.Invoke(new Action(() =>
			{
				if (!GridAppToRowMap.ContainsKey(appName)) return;
				selectedAppRow = (int)GridAppToRowMap[appName];
				setRemoveButton(selectedAppRow, status);
			}));
		}

        /// <summary>
        /// Runs doExit on the UI thread; its return value is discarded.
        /// </summary>
        public void OnExitQBWC(object sender)
        {
			Dispatcher.Invoke(new QBWebConnectorWPF.ExitQBWCdelegate(doExit), new Object[] { });
        }

        /// <summary>
        /// Writes the status RTF of the named application's row. Names not in GridAppToRowMap are
        /// ignored. long_lastResult is accepted but not shown.
        /// </summary>
        public void setStatus(string appName, string strLastRun, 
            string short_lastResult, string  long_lastResult, string strNextRun,WSStatus.Level status)
        {
             if (!GridAppToRowMap.ContainsKey(appName))
            {
                return;
            }
            string lastResult = (short_lastResult != null ? short_lastResult : "");
            // The length test uses the trimmed text but the cut uses the untrimmed one. Example: a
            // 100-character result becomes its first 70 characters plus "...", 73 characters in
            // all.
            if (lastResult.Trim().Length > 70) 
            {
                lastResult = lastResult.Substring(0, 70) + "...";
            }
            int row = (int)GridAppToRowMap[appName];

            //long_lastResult set but not used

            string msg = GetFormattedRtfString(strLastRun, lastResult, strNextRun, status);
            apps[row].StatusText = msg;
            
        }
        
        /// <summary>
        /// Routes status by severity: MAX goes to the status bar, MIN goes through notify to a
        /// possible popup, and every other level updates the application's grid row with its
        /// severity colour.
        /// </summary>
        public void OnStatusChanged(object sender, WSStatus args)
        {
            switch (args.Severity)
            {
                case WSStatus.Level.MAX:
                   Dispatcher.Invoke(new showInlblStatusDelegate(updateStatus),
                                   new Object[] { args.ShortStatus });
                   break;
                case WSStatus.Level.MIN:
                        Dispatcher.Invoke(new notifyDelegate(notify), 
                            new Object[] {args.AppName, args.ShortStatus });
                    break;
                default:
                    Dispatcher.Invoke(new setStatusDelegate(setStatus),
                        new Object[] { args.AppName, args.strLastRun, args.ShortStatus,
                        args.LongStatus, args.strNextRun, args.Severity });
                    break;
            }
        }
        /// <summary>
        /// A negative argument means "leave unchanged". Example: value -1 with step 10 adds 10 to
        /// the bar, and value 40 with step -1 sets the bar to 40.
        /// </summary>
        public void setProgBarStatus(int valueForProgBarStatus, int stepForProgBarStatus)
        {
            if (valueForProgBarStatus >= 0)
            {
                progBarStatus.Value = valueForProgBarStatus;
            }
            if (stepForProgBarStatus >= 0)
            {
                progBarStatus.Value += stepForProgBarStatus;
            }
        }
        public void OnProgressChanged(object sender, WSProgress args)
        {
            Dispatcher.Invoke(new setProgBarStatusDelegate(setProgBarStatus), 
                                     new Object[] { args.Progress, args.Step });
        }
        /// <summary>
        /// Exit, Select None, Troubleshoot and Update are disabled while an update runs and enabled
        /// again afterwards.
        /// </summary>
        public void updateUIButtons(bool inUpdate)
        {
            bool newStatus = !inUpdate;
            btnExit.IsEnabled = newStatus; 
            btnSelectNone.IsEnabled = newStatus;
            btnTroubleShoot.IsEnabled = !inUpdate; 
            btnUpdate.IsEnabled = newStatus;
        }
        /// <summary>
        /// Shows the total progress bar and updates it with the same negative-means-unchanged rule
        /// as setProgBarStatus. Its percent value also switches the buttons: 0 to 99 means an
        /// update is running, 100 or more means it has finished.
        /// </summary>
        public void setTotalProgBarStatus(int percent, int step)
        {
            this.totalProgStatus.Visibility = Visibility.Visible ;
            this.tbTotalProgStatus.Visibility = Visibility.Visible;
            if (percent >= 0)
            {
                this.totalProgStatus.Value = percent;
            }
            if (step >= 0)
            {
               
                this.totalProgStatus.Value +=  step;
            }
            // A negative percent changes no button states. Example: percent -1 with step 5 only
            // moves the bar forward by 5.
            if (percent >= 0 && percent < 100)
            {
                updateUIButtons(true);
                
            }
            if (percent >= 100)
            {
                updateUIButtons(false);
            }
        }

        public void OnTotalProgressChanged(object sender, WSProgress args)
        {

            Dispatcher.Invoke(new setProgBarStatusDelegate(setTotalProgBarStatus), 
                                   new Object[] { args.Progress, args.Step });
        }

        /// <summary>
        /// Finds the row by a case-insensitive, trimmed match on the application name and shows the
        /// formatted interval there. Only the first match is updated, and an unknown name changes
        /// nothing.
        /// </summary>
        public void setEveryMinInUI(string appName, int interval)
        {
            for (int row = 0; row < gridControl1.Items.Count; row++)
            {
                string localApp = (string)GridRowToAppMap[row];
                if (localApp.ToUpper().Trim().Equals(appName.ToUpper().Trim()))
                {
                    apps[row].Interval = sm.intervalToShow(interval.ToString());
                    return;
                }
            }
        }

        public void OnIntervalChanged(object sender, WSIntervalChanged args)
        {
			Dispatcher.Invoke(new setEveryMinInUIDelegate(setEveryMinInUI), 
                                   new Object[] { args.AppName, args.Interval });
            
        }


        /// <summary>
        /// Sets the Scheduler timer period in milliseconds. Values of zero or below become 1
        /// second. Any exception from setting Interval is swallowed.
        /// </summary>
        public void setNextWakeupTime(int seconds)
        {
            try
            {
                if (seconds <= 0)
                {
                    seconds = 1;
                }
                // The product is computed as a long so the check itself cannot overflow. Example:
                // 100 seconds gives 100000 ms, while 3,000,000 seconds gives 3,000,000,000 ms,
                // which exceeds int.MaxValue and uses the fixed value.
                if ((long)seconds * 1000 > int.MaxValue)
                {
                    Scheduler.Interval = 2073600000;
                }
                else
                {
                    Scheduler.Interval = seconds * 1000;
                }
            }
            catch { }

        }
        public void OnNextWakeupTimeChanged(object sender, WSNextWakeupTimeChanged args)
        {

            Dispatcher.Invoke(new setNextWakeupTimeDelegate(setNextWakeupTime), 
                                   new Object[] { args.NextWakeupTime });
        }

        /// <summary>
        /// Any value other than "disabled" is treated as enabled. The flag and both menu labels are
        /// updated, and a message box confirms the change.
        /// </summary>
        public void updateNotificationSettingInUI(string notify)
        {
          
            if (notify == "disabled")
            {
                this.notifyWindowOn = false;
                notify = "disabled";
                this.menuItemNotification.Text = "Enable Notification";
                menuItem_EnableDisableNotification.Header = "Enable Notification";
            }
            else
            {
                this.notifyWindowOn = true;
                notify = "enabled";
                this.menuItemNotification.Text = "Disable Notification";
                menuItem_EnableDisableNotification.Header = "Disable Notification";
            }
            System.Windows.Forms.MessageBox.Show("Notification has been " + notify + ".", nameAndVersion(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// A change in the application list causes a full redraw, which rebuilds apps and both row
        /// maps on the UI thread.
        /// </summary>
        public void OnWSListChanged(object sender, ListChanged args)
        {

		   Dispatcher.Invoke(new DisplayAllDelegate(DisplayAllApps), new Object[] {});
           
        }

        /// <summary>
        /// The full text goes to the log file, and the status bar shows at most 300 characters
        /// followed by "...".
        /// </summary>
        public void slog(string method, string logText)
        {
            Logger.getLogger().log(method, logText);

            if (logText.Length > 300)
            {
                logText = logText.Substring(0, 300) + "...";
            }

            lblstatus.Text = logText;

        }

        /// <summary>
        /// Builds the status cell RTF from QBWCResources parts. The last result is coloured by
        /// severity: red for ERROR, blue for WARNING, green for INFO and black otherwise.
        /// </summary>
        private string GetFormattedRtfString(string strLastRun, 
            string strLastResult, string strNextRun, WSStatus.Level severity)
        {
            string rtfBox = null;
            string resultcolorFormat = QBWCResources.BLACK;

            switch (severity)
            {
                case WSStatus.Level.ERROR:
                    resultcolorFormat = QBWCResources.RED;
                    break;
                case WSStatus.Level.WARNING:
                    resultcolorFormat = QBWCResources.BLUE;
                    break;
                case WSStatus.Level.INFO:
                    resultcolorFormat = QBWCResources.GREEN;
                    break;

                default:
                    resultcolorFormat = QBWCResources.BLACK;
                    break;
            }

            // A blank next-run value leaves out the next-run line; both branches are otherwise the
            // same.
            if (strNextRun.Trim().Equals(""))
            {
                rtfBox = QBWCResources.RTF_HEADER + QBWCResources.FONTTABLE_ARIAL +
                    QBWCResources.COLORTABLE + QBWCResources.ARIALFONT_SIZE15 +
                    QBWCResources.LAST_RUN + strLastRun + QBWCResources.PLAIN_PARA +
                    QBWCResources.ARIALFONT_SIZE15 + QBWCResources.LAST_RESULT +
                    QBWCResources.PLAIN + QBWCResources.ARIALFONT_SIZE15 + resultcolorFormat +
                    strLastResult + QBWCResources.PLAIN_PARA +
                    QBWCResources.ARIALFONT_UL_SIZE15 + QBWCResources.BLUE + QBWCResources.MORE_INFO +
                    QBWCResources.PLAIN_PARA + QBWCResources.RTF_END;
            }
            else
            {
                rtfBox = QBWCResources.RTF_HEADER + QBWCResources.FONTTABLE_ARIAL + QBWCResources.COLORTABLE +
                    QBWCResources.ARIALFONT_SIZE15 + QBWCResources.LAST_RUN + strLastRun + QBWCResources.PLAIN_PARA +
                    QBWCResources.ARIALFONT_SIZE15 + QBWCResources.LAST_RESULT + QBWCResources.PLAIN +
                    QBWCResources.ARIALFONT_SIZE15 + resultcolorFormat + strLastResult + QBWCResources.PLAIN_PARA + 
                    QBWCResources.ARIALFONT_SIZE15 + QBWCResources.NEXT_RUN + strNextRun + QBWCResources.PLAIN_PARA +
                    QBWCResources.ARIALFONT_UL_SIZE15 + QBWCResources.BLUE + QBWCResources.MORE_INFO + QBWCResources.PLAIN_PARA +
                    QBWCResources.RTF_END;
            }
            return rtfBox;
        }
        /// <summary>
        /// Walks up the visual tree from the element's parent to its DataGridRow and returns that
        /// row item's index in apps. It returns -1 when no row is found or the row's item is not a
        /// QBWCApp.
        /// </summary>
        private int getRowFromFE(FrameworkElement fe)
        {
            DataGridRow row = null;
            for (DependencyObject obj = VisualTreeHelper.GetParent(fe); row == null && obj != null; obj = VisualTreeHelper.GetParent(obj))
                row = obj as DataGridRow;

            if (row == null) return -1;
            if ((row.Item as QBWCApp) == null) return -1;
            // apps is the ItemsSource, so its IndexOf gives the same index used by
            // GridRowToAppMap.
            return apps.IndexOf(row.Item as QBWCApp);
        }

    
        /// <summary>
        /// Row model bound to the grid. Each setter raises PropertyChanged only when the value
        /// actually changes, so assigning the same value causes no redraw.
        /// </summary>
        class QBWCApp : INotifyPropertyChanged
        {
               public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the calling property's name, so each setter raises the
            /// event for its own property.
            /// </summary>
            void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            private string nameValue = string.Empty;


            private bool updateMeValue;

            private bool enabledValue;

            private string intervalValue = string.Empty;

            private string statusTextValue = string.Empty;

            /// <summary>
            /// Remove defaults to true, so rows other than selectedAppRow keep an enabled Remove
            /// button.
            /// </summary>
            private bool removeValue = true;

            private string passwordValue = string.Empty;


            public string Name
            {
                get { return nameValue; }
                set
                {
                    if (value != nameValue)
                    {
                        nameValue = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public bool UpdateMe 
            {
                get { return updateMeValue; }
                set
                {
                    if (value != updateMeValue)
                    {                        
                        updateMeValue = value;
                        NotifyPropertyChanged();
                    }
                }
            }
        public bool Enabled
            {
                get { return enabledValue; }
                set
                {
                    if (value != enabledValue)
                    {
                        enabledValue = value;
                        NotifyPropertyChanged();
                    }
                }
            }

        public string Interval
        {
            get { return intervalValue; }
            set
            {
                if (value != intervalValue)
                {
                    intervalValue = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string StatusText
        {
            get { return statusTextValue; }
            set
            {
                if (value != statusTextValue)
                {
                    statusTextValue = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool Remove
        {
            get { return removeValue; }
            set
            {
                if (value != removeValue)
                {
                    removeValue = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Password
        {
            get { return passwordValue; }
            set
            {
                if (value != passwordValue)
                {
                    passwordValue = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }

        /// <summary>
        /// PasswordBox.Password cannot be bound in WPF, so when each box loads it copies the model
        /// state by hand. A row marked by set_PasswordTextBox shows "BOGUSBOO".
        /// </summary>
        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox pwdBox = sender as PasswordBox;
            int row = getRowFromFE(pwdBox);
            if (apps[row].Password.Length > 0)
            {
                pwdBox.Password = "BOGUSBOO";
            }
        }

    }
}
