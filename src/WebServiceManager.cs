/*
 * Keeps one process-wide table of registered web applications, keyed by unique name, that every
 * manager instance reads and changes under a single lock. Each constructor adds any names found in
 * the registry that are not loaded yet. ReadQWC and RemoveApp change the table and raise the
 * list-changed event. Update runs the chosen services one after another on a background thread,
 * and a shared flag allows only one such run at a time. The last service updated and its result
 * are kept in static fields, so any instance can report them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// The registered web applications, by their unique name. Every WebServiceManager (the
    /// window's, the scheduler's) sees the same services and the same last update.
    /// </summary>
    public class WebServiceManager
    {
        /// <summary>
        /// Static, so a service loaded or added through one instance is the same object seen by all
        /// the others; every read and write goes through sync.
        /// </summary>
        private static readonly Dictionary<string, IWebService> services = new Dictionary<string, IWebService>();
        private static readonly object sync = new object();
        private static IWebService lastUpdateWS;
        private static bool lastUpdateSuccess;
        /// <summary>
        /// True from the moment Update claims the run until its worker's finally block clears it; a
        /// second Update call made while it is set returns null.
        /// </summary>
        private static bool updating;

        private RegistryManager rm = new RegistryManager();
        private PasswordManager pwMgr;

        public WebServiceManager(PasswordManager pm)
        {
            pwMgr = pm;
            lock (sync)
            {
                foreach (string name in rm.getAppNamesFromRegistry(false))
                {
                    // Names already in the table keep their existing object, so building a new
                    // manager never replaces a loaded service or loses its state.
                    if (services.ContainsKey(name)) continue;
                    string type = rm.getValue(rm.getRegKey(name), "WSType");
                    // Only the exact text of WSType.REST selects the REST class; any other stored
                    // value, including none at all, gives a SOAP service.
                    services[name] = type == WSType.REST.ToString() ? (IWebService)new RESTWebService(name) : new SOAPWebService(name);
                }
            }
        }

        public IWebService LastUpdateWS
        {
            get { return lastUpdateWS; }
        }

        public bool LastUpdateSuccess
        {
            get { return lastUpdateSuccess; }
        }

        public void setPwdMgr(PasswordManager pm)
        {
            pwMgr = pm;
        }

        /// <summary>
        /// Registers the application a .QWC file describes, once the user authorizes it, and
        /// registers it with the accounting program. Returns whether it was added.
        /// </summary>
        public bool ReadQWC(string fileName)
        {
            QWCReader qwc;
            try
            {
                qwc = new QWCReader(fileName);
            }
            catch (Exception e)
            {
                global::Logger.QBWCLogger.Instance.LogError(0, e.Message, "ReadQWC");
                MM.ShowError(e.Message, MM.Buttons.OK, MM.Icons.Error);
                return false;
            }

            string name = qwc.AppUniqueName;
            // The name comes from the file, so a second file with the same unique name is refused
            // before the user is asked to authorize it.
            if (GetWS(name) != null)
            {
                string msg = "An application named '" + name + "' is already registered. Remove it before adding it again.";
                Logger.getLogger().log("ReadQWC()", msg);
                MM.ShowError(msg, MM.Buttons.OK, MM.Icons.Warning);
                return false;
            }

            if (QBWCController.GetController().AuthorizeQWC(qwc) != DialogResult.OK)
            {
                Logger.getLogger().log("ReadQWC()", "The user did not authorize the application '" + name + "' (" + fileName + ").");
                return false;
            }

            WebService ws = qwc.IsREST ? (WebService)new RESTWebService(name, qwc) : new SOAPWebService(name, qwc);
            // Events stay suspended while the service is dated, saved, put in the table and
            // registered with the accounting program, and are resumed only after that; the
            // list-changed event is raised last.
            ws.SuspendEvents();
            // The creation date is stored as the tick count of the local time, written as a
            // decimal string.
            ws.DateOfCreation = DateTime.Now.Ticks.ToString();
            ws.Save();
            lock (sync) services[name] = ws;
            Logger.getLogger().log("ReadQWC()", "Registered the application '" + name + "' from " + fileName + ".");
            ws.AddToQuickBooks();
            ws.ResumeEvents();
            EventManager.OnWSListChanged(this);
            return true;
        }

        public int CountApps()
        {
            lock (sync) return services.Count;
        }

        public IWebService GetWS(string name)
        {
            IWebService ws;
            lock (sync) return name != null && services.TryGetValue(name, out ws) ? ws : null;
        }

        /// <summary>
        /// Removes the service, its settings and its stored password.
        /// </summary>
        public bool RemoveApp(string name)
        {
            IWebService ws = GetWS(name);
            if (ws == null) return false;
            // The service clears its own settings first; it leaves the table only after that call
            // returns.
            ws.Remove();
            lock (sync) services.Remove(name);
            if (pwMgr != null) pwMgr.removePassword(name);
            Logger.getLogger().log("RemoveApp()", "Removed the application '" + name + "'.");
            EventManager.OnWSListChanged(this);
            return true;
        }

        public bool AnyScheduled()
        {
            lock (sync)
            {
                foreach (IWebService ws in services.Values)
                {
                    // A service counts as scheduled only when its Enabled string equals "true",
                    // ignoring case.
                    if (string.Equals(ws.Enabled, "true", StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the password and hands it to the service.
        /// </summary>
        public void SetPassword(string app, string password)
        {
            // pwMgr is used here without a null check, unlike in RemoveApp and Update.
            pwMgr.setPassword(app, password);
            IWebService ws = GetWS(app);
            if (ws != null) ws.Password = password;
        }

        /// <summary>
        /// Updates the named service, or (name null) every service whose UpdateMe is set, on a
        /// worker thread that holds the update lock. Returns the thread, or null when an update
        /// is already running.
        /// </summary>
        public Thread Update(string name, bool interactive)
        {
            List<IWebService> chosen = new List<IWebService>();
            lock (sync)
            {
                // The check and the setting of updating happen under the same lock, so two callers
                // cannot both start a run.
                if (updating)
                {
                    Logger.getLogger().log("Update()", "An update is already running; " + (name ?? "the selected applications") + " not started.");
                    return null;
                }
                updating = true;
                foreach (IWebService ws in services.Values)
                {
                    // With a name, only the service whose unique name matches is chosen. An
                    // unknown name gives an empty list, and the worker then only reports 100
                    // percent and releases the flags.
                    if (name == null ? ws.UpdateMe : ws.AppUniqueName == name) chosen.Add(ws);
                }
            }
            Thread worker = new Thread(() =>
            {
                try
                {
                    rm.setUpdateLock(true);
                    for (int i = 0; i < chosen.Count; i++)
                    {
                        IWebService ws = chosen[i];
                        // Progress is the share of services begun so far. With three chosen
                        // services it reports 0, 33 and 66, and the finally block reports 100.
                        EventManager.OnTotalProgressChanged(this, ws.AppUniqueName, i * 100 / chosen.Count, -1);
                        // The password is read again from the password manager just before each
                        // update, so a change made since loading is used.
                        if (pwMgr != null) ws.Password = pwMgr.getPassword(ws.AppUniqueName, false);
                        bool success = ws.update(interactive);
                        lastUpdateWS = ws;
                        lastUpdateSuccess = success;
                    }
                }
                catch (Exception e)
                {
                    global::Logger.QBWCLogger.Instance.LogError(0, "Update failed: " + e, "Update");
                    lastUpdateSuccess = false;
                }
                finally
                {
                    rm.setUpdateLock(false);
                    lock (sync) updating = false;
                    // For a run over all selected services, name is null here.
                    EventManager.OnTotalProgressChanged(this, name, 100, -1);
                }
            });
            // A background thread does not keep the process alive on exit.
            worker.IsBackground = true;
            worker.Start();
            return worker;
        }

        public void SaveAll()
        {
            lock (sync)
            {
                foreach (IWebService ws in services.Values) ws.Save();
            }
        }
    }
}
