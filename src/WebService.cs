/*
 * Represents one registered web application. Its settings live in a name-to-text dictionary,
 * filled from the application's key in the settings store or from a parsed QWC. Each property
 * setter writes through Set, which updates the dictionary, the store once the key exists, and the
 * window. update runs one session from start to finish: it builds the transport, checks versions,
 * authenticates, opens an accounting-program session and locks the company file. It then trades
 * requests and responses until the service reports 100 percent, and whatever the outcome it
 * unlocks, ends the session and closes the ticket. Subclasses supply only the transport calls at
 * the bottom.
 */
using System;
using System.Collections.Generic;
using Interface.SessionManager;
using Interop.QBXMLRP2;
using Microsoft.Win32;

namespace QBWebConnector
{
    /// <summary>
    /// A registered web application: its settings, kept under its key in the settings store, and
    /// the calls of the update session, which each transport (SOAP, REST) makes its own way.
    /// </summary>
    public abstract class WebService : IWebService
    {
        /// <summary>
        /// Created without a status handler; every read and write of this service's key goes
        /// through it.
        /// </summary>
        protected RegistryManager rm = new RegistryManager();

        /// <summary>
        /// The settings by their names in the store. The interval is kept in seconds as
        /// IntervalInSeconds; an older Interval value is in minutes.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        /// <summary>
        /// The name of the service's key under Applications; it is fixed at construction, and
        /// AppUniqueName returns it whatever the stored settings say.
        /// </summary>
        private readonly string uniqueName;
        /// <summary>
        /// Held in memory only: it is not in values, so neither Set nor SerializeToRegistry ever
        /// stores it; update sends it to authenticate.
        /// </summary>
        private string password = "";
        /// <summary>
        /// Set by SuspendEvents. It silences only the render event in Set; the value is still kept
        /// and stored.
        /// </summary>
        private bool suspended;

        /// <summary>
        /// Loads the stored settings; for a name that has no key the settings stay empty.
        /// </summary>
        protected WebService(string appName)
        {
            uniqueName = appName;
            DeserializeFromRegistry(appName);
        }

        /// <summary>
        /// Takes the settings from a QWC without writing anything; the key appears only when
        /// SerializeToRegistry runs.
        /// </summary>
        protected WebService(string appName, QWCReader qwc)
        {
            uniqueName = appName;
            DeserializeFromQWC(qwc);
        }

        #region Settings

        protected string Get(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Keeps the value, stores it at once when the service is registered, and tells the
        /// window unless events are suspended. A null value removes the setting.
        /// </summary>
        protected void Set(string name, string value)
        {
            // A null value removes the setting here and, through setValue, deletes it from the
            // store.
            if (value == null) values.Remove(name); else values[name] = value;
            // Until the key exists, getRegKey returns null and setValue ignores it, so a change to
            // an unregistered service stays in memory until SerializeToRegistry runs.
            rm.setValue(rm.getRegKey(uniqueName), name, value);
            if (!suspended)
            {
                EventManager.OnUIRenderNeeded(this, uniqueName);
            }
        }

        public virtual void DeserializeFromRegistry(string appName)
        {
            values.Clear();
            RegistryKey key = rm.getRegKey(appName);
            // A missing key leaves the settings empty; the getters then fall back to their
            // defaults or null.
            if (key == null) return;
            foreach (string name in key.GetValueNames())
            {
                // WSType and the rest_ URLs stay out of values, so SerializeToRegistry, which
                // writes only values, leaves them as they were written when the key was made.
                if (name == "WSType" || name.StartsWith("rest_")) continue;
                values[name] = rm.getValue(key, name);
            }
            string minutes;
            // An older key keeps Interval in minutes: with Interval 5 and no IntervalInSeconds,
            // the setting becomes IntervalInSeconds 300, and when both exist the seconds win. A
            // value Convert cannot read as a number throws FormatException out of the constructor.
            if (!values.ContainsKey("IntervalInSeconds") && values.TryGetValue("Interval", out minutes))
            {
                values["IntervalInSeconds"] = (Convert.ToInt32(minutes) * 60).ToString();
            }
            // Interval is dropped either way, so values never carries the minutes form, and
            // SerializeToRegistry deletes it from the store.
            values.Remove("Interval");
        }

        public virtual void DeserializeFromQWC(QWCReader qwc)
        {
            values.Clear();
            // QWCReader has already turned the scheduler's minutes or seconds into seconds, so
            // Interval is only renamed here; rest_ URLs are skipped, as in
            // DeserializeFromRegistry.
            foreach (KeyValuePair<string, string> pair in qwc.Values)
            {
                if (pair.Key.StartsWith("rest_")) continue;
                values[pair.Key == "Interval" ? "IntervalInSeconds" : pair.Key] = pair.Value;
            }
            // The unique name given to the constructor replaces any AppUniqueName from the QWC, so
            // the setting matches the key name.
            values["AppUniqueName"] = uniqueName;
            // A QWC with a scheduler interval starts as Auto-Run (Enabled true, which the store's
            // scheduled list checks), and DefaultInterval keeps the QWC's interval.
            if (values.ContainsKey("IntervalInSeconds"))
            {
                values["Enabled"] = "true";
                values["DefaultInterval"] = values["IntervalInSeconds"];
            }
        }

        /// <summary>
        /// Writes every setting under the service's key (made when missing), and moves an interval
        /// kept in minutes to seconds.
        /// </summary>
        public virtual bool SerializeToRegistry(bool showStatus)
        {
            try
            {
                // RESTWebService makes its key (as REST) before it calls this.
                RegistryKey key = rm.getRegKey(uniqueName) ?? rm.createRegKey(uniqueName, WSType.SOAP.ToString());
                // Every setting in values is written, changed or not; stored names that are not in
                // values, such as WSType, are left as they are.
                foreach (KeyValuePair<string, string> pair in values)
                {
                    rm.setValue(key, pair.Key, pair.Value);
                }
                // Deletes any stored Interval in minutes, now that IntervalInSeconds holds the
                // interval.
                rm.setValue(key, "Interval", null);
                // Save passes showStatus false, so only callers that ask for it see the 50 percent
                // step and the status text.
                ShowProgress(50, "Saved " + uniqueName, showStatus);
                return true;
            }
            catch (Exception ex)
            {
                // A store failure is logged and turned into false; nothing is shown to the user.
                global::Logger.QBWCLogger.Instance.LogError(0, "Error saving " + uniqueName + ": " + ex.Message, "SerializeToRegistry");
                return false;
            }
        }

        #endregion Settings

        #region Status

        public void slog(string method, string text)
        {
            Logger.getLogger().log(method, text);
        }

        /// <summary>
        /// A text for the window's status line.
        /// </summary>
        public void lblstatus(string text)
        {
            EventManager.OnStatusChanged(this, uniqueName, text);
        }

        public void ShowProgress(int percent, string text, bool show)
        {
            // Does nothing unless show is true; otherwise it raises the progress event with the
            // percent and then sets the status text.
            if (!show) return;
            EventManager.OnProgressChanged(this, uniqueName, percent, -1);
            lblstatus(text);
        }

        public void SuspendEvents()
        {
            suspended = true;
        }

        public void ResumeEvents()
        {
            suspended = false;
        }

        #endregion Status

        #region IWebService

        /// <summary>
        /// Each setter goes through Set, so one assignment updates values, the store when the
        /// service is registered, and the window unless events are suspended.
        /// </summary>
        public string CompanyFile { get { return Get("CompanyFile"); } set { Set("CompanyFile", value); } }
        /// <summary>
        /// Convert.ToInt32 of a missing setting (null) gives 0; update stores here each percent the
        /// service reports.
        /// </summary>
        public int UpdateStatus { get { return Convert.ToInt32(Get("UpdateStatus")); } set { Set("UpdateStatus", value.ToString()); } }
        public string DateOfCreation { get { return Get("DateOfCreation"); } set { Set("DateOfCreation", value); } }
        /// <summary>
        /// Flags are stored as the text true or false, and only the exact lowercase true reads as
        /// true.
        /// </summary>
        public bool DontRemindVersion { get { return Get("DontRemindVersion") == "true"; } set { Set("DontRemindVersion", value ? "true" : "false"); } }
        public string RequestedVersion { get { return Get("RequestedVersion"); } set { Set("RequestedVersion", value); } }
        public bool exitQBWC { get { return Get("exitQBWC") == "true"; } set { Set("exitQBWC", value ? "true" : "false"); } }
        /// <summary>
        /// Falls back to the unique name when the settings hold no AppName.
        /// </summary>
        public string AppName { get { return Get("AppName") ?? uniqueName; } }
        public string AppDisplayName { get { return Get("AppDisplayName") ?? ""; } }
        public string AppUniqueName { get { return uniqueName; } }
        public string AppID { get { return Get("AppID") ?? ""; } set { Set("AppID", value); } }
        public string ErrorMsg { get { return Get("ErrorMsg"); } set { Set("ErrorMsg", value); } }
        public string AppDescription { get { return Get("AppDescription") ?? ""; } set { Set("AppDescription", value); } }
        public string AppSupport { get { return Get("AppSupport") ?? ""; } set { Set("AppSupport", value); } }
        public string UserName { get { return Get("UserName"); } set { Set("UserName", value); } }
        public string OwnerID { get { return Get("OwnerID"); } set { Set("OwnerID", value); } }
        public string FileID { get { return Get("FileID"); } set { Set("FileID", value); } }
        public string QBType { get { return Get("QBType"); } set { Set("QBType", value); } }
        public string Notify { get { return Get("Notify"); } set { Set("Notify", value); } }
        public string CertURL { get { return Get("CertURL"); } set { Set("CertURL", value); } }
        public string PersonalDataPref { get { return Get("PersonalDataPref"); } set { Set("PersonalDataPref", value); } }
        public string IsReadOnly { get { return Get("IsReadOnly"); } set { Set("IsReadOnly", value); } }
        public string UnattendedModePref { get { return Get("UnattendedModePref"); } set { Set("UnattendedModePref", value); } }
        public string AuthFlags { get { return Get("AuthFlags"); } set { Set("AuthFlags", value); } }
        public string Enabled { get { return Get("Enabled"); } set { Set("Enabled", value); } }
        /// <summary>
        /// Reads and writes the seconds form; the minutes form never reaches values.
        /// </summary>
        public string Interval { get { return Get("IntervalInSeconds"); } set { Set("IntervalInSeconds", value); } }
        public string DefaultInterval { get { return Get("DefaultInterval"); } set { Set("DefaultInterval", value); } }
        public string MinInterval { get { return Get("MinInterval"); } set { Set("MinInterval", value); } }
        public string LastRun { get { return Get("LastRun"); } set { Set("LastRun", value); } }
        public string NextRun { get { return Get("NextRun"); } set { Set("NextRun", value); } }
        public string SecondsToWait { get { return Get("SecondsToWait"); } set { Set("SecondsToWait", value); } }
        public string Slr { get { return Get("Slr"); } set { Set("Slr", value); } }
        public string Llr { get { return Get("Llr"); } set { Set("Llr", value); } }
        /// <summary>
        /// Write-only; null becomes empty text, which is what authenticate receives when no
        /// password was given.
        /// </summary>
        public string Password { set { password = value ?? ""; } }
        public bool UpdateMe { get { return Get("UpdateMe") == "true"; } set { Set("UpdateMe", value ? "true" : "false"); } }
        public string AppVersion { get { return Get("AppVersion"); } }
        public WSStatus.Level MsgSeverity
        {
            // A missing or unreadable severity reads as INFO; Enum.TryParse matches
            // case-sensitively here.
            get { WSStatus.Level level; return Enum.TryParse(Get("MsgSeverity"), out level) ? level : WSStatus.Level.INFO; }
            set { Set("MsgSeverity", value.ToString()); }
        }

        protected string Style { get { return Get("Style"); } }
        protected string AppURL { get { return Get("AppURL"); } }
        protected string StoredPassword { get { return password; } }

        public bool Save()
        {
            // Writes every setting without any progress output and returns SerializeToRegistry's
            // result.
            return SerializeToRegistry(false);
        }

        public bool Remove()
        {
            // Deletes the key and everything under it; a missing key is not an error, and the
            // settings in memory are left untouched.
            rm.deleteRegKey(uniqueName);
            return true;
        }

        /// <summary>
        /// One update session: the service hands out requests, the accounting program answers
        /// them, the service gets the answers, until it says it is done. Interactive runs (Update
        /// Selected) show their errors; scheduled runs log them and report them in the row.
        /// </summary>
        public bool update(bool interactive)
        {
            // The shared session manager; every accounting-program call in this method goes
            // through it, using the session ID it hands out.
            ISessionManager sm = SessionManager.GetSessionManager();
            // ticket, sessID and locked record how far the run got, so the finally block and
            // closeConnection undo only what was actually done.
            string ticket = null, sessID = null, error = null;
            WSStatus.Level level = WSStatus.Level.INFO;
            CompanyFileLock cfl = null;
            bool locked = false, ok = false;
            // Raised with false here and with true as the last step, so the window sees the whole
            // session bracketed.
            EventManager.OnUpdateStatusChanged(this, uniqueName, false);
            // An interactive run clears any earlier call for the user's attention.
            if (interactive) EventManager.OnUserAttentionNeeded(this, false);
            Step(0, "Update session with application '" + AppName + "' started.");
            try
            {
                // Must come first, because it builds the transport object that every later call
                // uses; its result is not checked.
                instantiateWebService();
                // Stored through Set, so the application's version reaches the store and the
                // window at once.
                Set("AppVersion", serverVersion());
                string productVersion = typeof(WebService).Assembly.GetName().Version.ToString();
                // The reply's first two characters choose what happens. E: stops the run with its
                // text as an ERROR, W: is logged and lets an interactive user cancel, and O:
                // records the version the service asks for. A null reply, or any other text, lets
                // the update go on.
                string cv = clientVersion(productVersion) ?? "";
                if (cv.StartsWith("E:"))
                {
                    throw new UpdateStopped(cv.Substring(2), WSStatus.Level.ERROR);
                }
                if (cv.StartsWith("W:"))
                {
                    slog("update()", "Warning from the application: " + cv.Substring(2));
                    // Any answer but OK stops the run as a WARNING; a scheduled run only logs the
                    // warning and continues.
                    if (interactive && MM.ShowWarning(cv.Substring(2) + "\r\n\r\nContinue the update?", MM.Buttons.OKCancel, MM.Icons.Warning) != System.Windows.Forms.DialogResult.OK)
                        throw new UpdateStopped("The update was stopped after the application's warning: " + cv.Substring(2), WSStatus.Level.WARNING);
                }
                if (cv.StartsWith("O:"))
                {
                    // The text after O: is stored. The reminder box appears only in interactive
                    // runs while DontRemindVersion is false, and answering No sets that flag.
                    RequestedVersion = cv.Substring(2);
                    string msg = "The application asks for version " + RequestedVersion + " of the Web Connector; this is version " + productVersion + ".";
                    slog("update()", msg);
                    if (interactive && !DontRemindVersion &&
                        MM.ShowInformation(msg + "\r\n\r\nRemind me again next time?", MM.Buttons.YesNo, MM.Icons.INFORMATION) == System.Windows.Forms.DialogResult.No)
                        DontRemindVersion = true;
                }
                Step(10, "Authenticating to application '" + AppName + "'.");

                // The reply is read by position: [0] is the ticket, [1] the answer (a code or a
                // company file name), [2] the seconds to hold the schedule, and [3] the minimum
                // interval.
                string[] auth = authenticate(UserName, password);
                // Without a non-empty ticket no later call can be made, so the run stops as an
                // ERROR before any accounting-program session opens.
                if (auth == null || auth.Length == 0 || string.IsNullOrEmpty(auth[0]))
                    throw new UpdateStopped("The application did not authenticate the Web Connector.", WSStatus.Level.ERROR);
                ticket = auth[0];
                // A missing or null answer becomes empty text, which later selects the company
                // file open now.
                string answer = auth.Length > 1 ? auth[1] ?? "" : "";
                // The hold goes to the scheduler when one is running; otherwise it is kept in
                // SecondsToWait. Text that Convert cannot read as a number throws, and the run
                // ends as an ERROR.
                if (auth.Length > 2 && !string.IsNullOrEmpty(auth[2]))
                {
                    if (ScheduleManager.Current != null)
                        ScheduleManager.Current.placeHoldOnScheduledUpdate(uniqueName, Convert.ToInt32(auth[2]));
                    else
                        SecondsToWait = auth[2];
                }
                if (auth.Length > 3 && !string.IsNullOrEmpty(auth[3]))
                {
                    // Stored before the scheduler checks the service's interval against it.
                    MinInterval = auth[3];
                    if (ScheduleManager.Current != null) ScheduleManager.Current.validateRunEveryNSeconds(uniqueName, interactive);
                }
                // nvu and busy stop the run as ERROR and WARNING, and none stops it as INFO, which
                // counts as success. Any other answer, including empty text, names the company
                // file to open.
                switch (answer)
                {
                    case "nvu":
                        throw new UpdateStopped("The application refused the user name or password. Type the password again.", WSStatus.Level.ERROR);
                    case "none":
                        throw new UpdateStopped("No data exchange required", WSStatus.Level.INFO);
                    case "busy":
                        throw new UpdateStopped("The application is busy; it asks to be updated later.", WSStatus.Level.WARNING);
                }

                // The accounting program, on the company file the application named ("" is the
                // one open now); on failure the application may name another one.
                string cfn = answer;
                // Repeats until a session opens. Each failure is reported to the service, which
                // either answers done (or null) to give up, or names another company file to try.
                while (sessID == null)
                {
                    try
                    {
                        sessID = OpenSession(sm, cfn);
                    }
                    catch (Exception e)
                    {
                        // HResult is formatted as eight hex digits, using two's complement for
                        // negative values: -1 becomes 0xFFFFFFFF.
                        string hresult = "0x" + e.HResult.ToString("X8");
                        slog("update()", "Could not open a session with the accounting program: " + hresult + " " + e.Message);
                        string next = connectionError(ticket, hresult, e.Message);
                        if (next == null || next == "done")
                            throw new UpdateStopped("The accounting program could not be reached: " + e.Message, WSStatus.Level.ERROR);
                        cfn = next;
                    }
                }

                // locked is set only after lockFile succeeds, so the finally block releases only a
                // lock this run holds; a refused lock ends the run as a WARNING.
                cfl = new CompanyFileLock(sessID, OwnerID, QBType);
                if (!cfl.lockFile(sessID))
                    throw new UpdateStopped("The company file is being updated from another machine. Try again later.", WSStatus.Level.WARNING);
                locked = true;
                Step(20, "Reading the company file.");

                // A QBType of QBPOS gets the point-of-sale handler; any other QBType gets the
                // default one.
                IXMLHandler h = XMLHandlerFactory.GetHandler(QBType);
                string ver = sm.GetMaxQBXMLVersion(sessID);
                // The host query's response supplies the country and the version, and it is passed
                // to the service with the first sendRequestXML.
                string hcp = sm.ProcessRequest(sessID, h.buildHCPRequestXML(ver, OwnerID));
                // US stays when the response is not XML or has no non-empty HostRet/Country; only
                // an XmlException is swallowed.
                string country = "US";
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(hcp);
                    System.Xml.XmlNode node = doc.SelectSingleNode("//HostRet/Country");
                    if (node != null && node.InnerText.Trim() != "") country = node.InnerText.Trim();
                }
                catch (System.Xml.XmlException)
                {
                }
                // The highest version text is split at the dot: 5.2 gives {5, 2}, and 5 alone
                // gives {5, 0}. The handler may then change both values by ref.
                int[] vers = { 0, 0 };
                string[] parts = ver.Split('.');
                vers[0] = Convert.ToInt32(parts[0]);
                if (parts.Length > 1) vers[1] = Convert.ToInt32(parts[1]);
                h.processHCPResponseXML(hcp, country, ref vers);
                // The FileID in the company's data extension must equal the registered one; while
                // FileID is set, a company file without the extension fails the same way, as an
                // ERROR.
                string fileID = h.ParseCompanyQueryRsXMLGetDExt(hcp, OwnerID, "FileID");
                if (fileID != FileID)
                    throw new UpdateStopped("The company file open in the accounting program is not the one this application was registered with (its FileID differs).", WSStatus.Level.ERROR);
                // Recorded through Set, so the row shows the company file actually used.
                CompanyFile = sm.GetCurrentCompanyFileName(sessID);

                // Only the first request call carries the host response; later calls send empty
                // text in its place.
                bool first = true;
                while (true)
                {
                    string request = sendRequestXML(ticket, first ? hcp : "", CompanyFile, country, vers[0], vers[1]);
                    first = false;
                    // An empty request is not an error in itself: getLastError must answer
                    // Interactive mode. Otherwise its text, or a default when that text is empty,
                    // stops the run as an ERROR.
                    if (string.IsNullOrEmpty(request))
                    {
                        string last = getLastError(ticket) ?? "";
                        if (last != "Interactive mode")
                            throw new UpdateStopped(last == "" ? "The application sent no request." : last, WSStatus.Level.ERROR);
                        // A scheduled run declines interactive mode through interactiveRejected
                        // and stops as a WARNING.
                        if (!interactive)
                        {
                            interactiveRejected(ticket, "The update was started by the scheduler; nobody is there to take part.");
                            throw new UpdateStopped("The application asked for interactive mode during a scheduled update.", WSStatus.Level.WARNING);
                        }
                        URLHandler.LaunchBrowser(getInteractiveURL(ticket, sessID));
                        // Polls once a second, on the calling thread, until the service answers
                        // Done; the exchange then ends as a success.
                        while (isInteractiveDone(ticket) != "Done")
                            System.Threading.Thread.Sleep(1000);
                        break;
                    }
                    // A failing request does not stop the loop here: its HRESULT and message go to
                    // the service with an empty response, and the percent the service returns
                    // decides what follows.
                    string response = "", hr = "", message = "";
                    try
                    {
                        response = sm.ProcessRequest(sessID, request);
                    }
                    catch (Exception e)
                    {
                        hr = "0x" + e.HResult.ToString("X8");
                        message = e.Message;
                    }
                    int percent = receiveResponseXML(ticket, response, hr, message);
                    UpdateStatus = percent;
                    // A negative percent stops the run as an ERROR, with the service's last error
                    // text.
                    if (percent < 0)
                        throw new UpdateStopped(getLastError(ticket), WSStatus.Level.ERROR);
                    // Maps the service's 0 to 100 onto the bar's 20 to 100: 55 percent gives 20 +
                    // 55*8/10 = 64, and any value over 100 counts as 100.
                    Step(20 + Math.Min(percent, 100) * 8 / 10, "Application '" + AppName + "' is " + percent + "% done.");
                    // 100 or more ends the exchange; anything from 0 to 99 asks for the next
                    // request.
                    if (percent >= 100) break;
                }
                ok = true;
            }
            catch (UpdateStopped stop)
            {
                error = stop.Message;
                level = stop.Level;
                // A stop at INFO level, such as none, still counts as success; WARNING and ERROR
                // do not.
                ok = level == WSStatus.Level.INFO;
            }
            catch (Exception e)
            {
                error = e.Message;
                // Any other exception, including a Convert or transport error, is an ERROR.
                level = WSStatus.Level.ERROR;
            }
            finally
            {
                // The lock was taken through this session, so it is released before the session
                // ends; both steps run whatever the outcome.
                if (locked) cfl.unlockFile();
                if (sessID != null) sm.EndSession(sessID);
            }

            string closing = null;
            // closeConnection needs a ticket, so it is called only after authentication succeeded.
            // Its failure makes the run an ERROR but keeps any earlier error text.
            if (ticket != null)
            {
                try
                {
                    closing = closeConnection(ticket);
                }
                catch (Exception e)
                {
                    error = error ?? e.Message;
                    level = WSStatus.Level.ERROR;
                    ok = false;
                }
            }
            // The service's closing text wins for the short result; without it the short result is
            // the error or Update completed. The long result is the error or a completion
            // sentence.
            Slr = string.IsNullOrEmpty(closing) ? (error ?? "Update completed") : closing;
            Llr = error == null ? "The update with application '" + AppName + "' completed." : error;
            MsgSeverity = level;
            slog("update()", "Update of '" + AppName + "' ended: " + Slr + (error != null ? " (" + error + ")" : ""));
            // INFO stops such as none are neither logged as errors nor shown. For other failures
            // an interactive run shows an error box, and a scheduled run calls for the user's
            // attention.
            if (error != null && level != WSStatus.Level.INFO)
            {
                global::Logger.QBWCLogger.Instance.LogError(1000 + (int)MM.ErrorCodes.UpdateError, error, "update");
                if (interactive) MM.ShowError(error, MM.Buttons.OK, MM.Icons.Error);
                else EventManager.OnUserAttentionNeeded(this, true);
            }
            EventManager.OnStatusChanged(this, uniqueName, Slr, Llr, level);
            Step(100, "Update session with application '" + AppName + "' has ended.");
            EventManager.OnUpdateStatusChanged(this, uniqueName, true);
            // True when the exchange completed or stopped at INFO level; false after any WARNING
            // or ERROR.
            return ok;
        }

        private void Step(int percent, string text)
        {
            // Logs the text and always shows progress, since it passes true for show.
            slog("update()", text);
            ShowProgress(percent, text, true);
        }

        /// <summary>
        /// Ends an update session early, with the result to report.
        /// </summary>
        private class UpdateStopped : Exception
        {
            /// <summary>
            /// The severity that update records in MsgSeverity and uses to decide success.
            /// </summary>
            public readonly WSStatus.Level Level;

            public UpdateStopped(string message, WSStatus.Level level) : base(message)
            {
                Level = level;
            }
        }

        /// <summary>
        /// Registers the application with the accounting program: a session as the application
        /// (the user authorizes it there), the FileID data extension defined for its OwnerID and
        /// holding the QWC's FileID, and the company file name kept.
        /// </summary>
        public bool AddToQuickBooks()
        {
            ISessionManager sm = SessionManager.GetSessionManager();
            string sessID = null;
            try
            {
                // A null CompanyFile becomes empty text, which opens the company file that is open
                // now.
                sessID = OpenSession(sm, CompanyFile ?? "");
                IXMLHandler h = XMLHandlerFactory.GetHandler(QBType);
                string ver = sm.GetMaxQBXMLVersion(sessID);
                string severity = "", message = "";

                // The FileID field is defined for OwnerID only when the definition query finds it
                // missing; a nonzero status code aborts with the handler's message.
                string defs = sm.ProcessRequest(sessID, h.BuildDataExtDefQueryRqXML(ver, OwnerID));
                if (!h.ParseDataExtDefQueryRsXMLCheckForFileID(defs))
                {
                    string rs = sm.ProcessRequest(sessID, h.BuildDataExtDefAddRqXML(ver, OwnerID, "FileID"));
                    if (h.ParseDataExtDefAddRsXMLGetStatusCode(rs, ref severity, ref message) != 0)
                        throw new Exception("The FileID field could not be defined: " + message);
                }

                // A null result means the company has no FileID value yet, so one is added; a
                // different stored value is modified, and an equal one is left alone.
                string stored = h.ParseCompanyQueryRsXMLGetDExt(sm.ProcessRequest(sessID, h.BuildCompanyQueryRqXML(ver, OwnerID)), OwnerID, "FileID");
                if (stored == null)
                {
                    string rs = sm.ProcessRequest(sessID, h.BuildDataExtAddRqXML(ver, OwnerID, "FileID", FileID));
                    if (h.ParseDataExtAddRsXMLGetStatusCode(rs, ref severity, ref message) != 0)
                        throw new Exception("The FileID could not be written: " + message);
                }
                else if (stored != FileID)
                {
                    string rs = sm.ProcessRequest(sessID, h.BuildDataExtModRqXML(ver, OwnerID, "FileID", FileID));
                    if (h.ParseDataExtModRsXMLGetStatusCode(rs, ref severity, ref message) != 0)
                    {
                        // The value cannot be changed in place: delete it and write it anew.
                        h.ParseDataExtDelRsXMLGetStatusCode(sm.ProcessRequest(sessID, h.BuildDataExtDelRqXML(ver, OwnerID)), ref severity, ref message);
                        // After the delete the value is added afresh, and only the add's status
                        // code decides success.
                        rs = sm.ProcessRequest(sessID, h.BuildDataExtAddRqXML(ver, OwnerID, "FileID", FileID));
                        if (h.ParseDataExtAddRsXMLGetStatusCode(rs, ref severity, ref message) != 0)
                            throw new Exception("The FileID could not be written: " + message);
                    }
                }

                // Taken from the open session and kept through Set, so it reaches the store once
                // the service is registered.
                CompanyFile = sm.GetCurrentCompanyFileName(sessID);
                slog("AddToQuickBooks()", "Application '" + AppName + "' is authorized with company file " + CompanyFile + " (OwnerID " + OwnerID + ").");
                return true;
            }
            catch (Exception e)
            {
                // Any failure, from opening the session to a status code, is logged and shown in
                // an error box, and the method returns false.
                string msg = "The application '" + AppName + "' could not be registered with the accounting program.\r\n\r\nReason: " + e.Message;
                global::Logger.QBWCLogger.Instance.LogError(0, msg, "AddToQuickBooks");
                MM.ShowError(msg, MM.Buttons.OK, MM.Icons.Error);
                return false;
            }
            finally
            {
                // The session ends whether the registration worked or not.
                if (sessID != null) sm.EndSession(sessID);
            }
        }

        /// <summary>
        /// A session as this application on the company file ("" is the one open now); a
        /// point-of-sale session for QBType QBPOS.
        /// </summary>
        protected string OpenSession(ISessionManager sm, string companyFile)
        {
            // A point-of-sale session takes only the ID, name and file; AuthFlags and the
            // preferences apply to the other kind of session.
            if (string.Equals(QBType, "QBPOS", StringComparison.OrdinalIgnoreCase))
            {
                return sm.NewSession(AppID, AppName, companyFile).ToString();
            }
            string flags = (AuthFlags ?? "").Trim();
            // AuthFlags may be hex with 0x or decimal: 0x10 and 16 both give 16, and empty or
            // missing gives 0. Text that Convert cannot read throws to the caller.
            int authFlags = flags == "" ? 0 : flags.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(flags.Substring(2), 16) : Convert.ToInt32(flags);
            // Missing preferences are passed as empty text, and the file is opened with
            // qbFileOpenDoNotCare.
            return sm.NewSession(AppID, AppName, companyFile, QBFileMode.qbFileOpenDoNotCare, authFlags,
                PersonalDataPref ?? "", IsReadOnly ?? "", UnattendedModePref ?? "").ToString();
        }

        #endregion IWebService

        #region The web service's calls

        /// <summary>
        /// update calls this before any of the other calls below.
        /// </summary>
        protected abstract bool instantiateWebService();
        protected abstract string getInteractiveURL(string wcTicket, string sessionID);
        protected abstract string interactiveRejected(string wcTicket, string reason);
        protected abstract string isInteractiveDone(string wcTicket);
        protected abstract string serverVersion();
        protected abstract string clientVersion(string productVersion);
        protected abstract string[] authenticate(string UserName, string Password);
        protected abstract string connectionError(string wcTicket, string hresult, string connErrorMsg);
        protected abstract string sendRequestXML(string wcTicket, string HCPResponseXML, string cfn, string qbNationality, int qbXMLMajorVers, int qbXMLMinorVers);
        protected abstract int receiveResponseXML(string wcTicket, string response, string hresult, string message);
        protected abstract string getLastError(string wcTicket);
        protected abstract string closeConnection(string wcTicket);

        #endregion The web service's calls
    }
}
