using System;
using System.Runtime.Remoting;
using Microsoft.Win32;

namespace QBWebConnector
{
    /// <summary>
    /// What FrmMain.OnStartUp gets: whether this is the first launch, and the command line.
    /// </summary>
    public class StartUpEventArgs : EventArgs
    {
        public StartUpEventArgs(bool newInstance, string[] args)
        {
            NewInstance = newInstance;
            Args = args;
        }

        public bool NewInstance { get; private set; }
        public string[] Args { get; private set; }
    }

    /// <summary>
    /// The running instance's door for later launches: published on the program's remoting
    /// channel, its URL kept in the settings as QBWCStartup.
    /// </summary>
    public class StartupListener : MarshalByRefObject
    {
        private readonly FrmMain frmMain;

        public StartupListener(FrmMain frm)
        {
            frmMain = frm;
        }

        public void Start(string[] args)
        {
            frmMain.OnStartUp(this, new StartUpEventArgs(false, args));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // A later launch hands its arguments to the running instance and ends.
            UtilityManager.GetRemotingChannel();
            RegistryManager rm = new RegistryManager();
            string url = rm.getProgParameter("QBWCStartup", null) as string;
            if (url != null)
            {
                try
                {
                    ((StartupListener)Activator.GetObject(typeof(StartupListener), url)).Start(args);
                    return;
                }
                catch (Exception)
                {
                    // Nobody answers there: this is the first instance.
                }
            }

            System.Windows.Application app = new System.Windows.Application();
            app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            FrmMain frm = new FrmMain();

            rm.InitializeRegistry(false);
            StartupListener listener = new StartupListener(frm);
            RemotingServices.Marshal(listener, "QBWCStartup", typeof(StartupListener));
            rm.setValue(rm.getProgKey(), "QBWCStartup", UtilityManager.GetRemotingChannel().GetUrlsForUri("QBWCStartup")[0]);

            // Other programs open sessions with the accounting program through this one.
            SessionManager.GetSessionManager();

            frm.OnStartUp(frm, new StartUpEventArgs(true, args));
            app.Run();

            rm.setValue(rm.getProgKey(), "QBWCStartup", null);
        }
    }
}
