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
        protected RegistryManager rm = new RegistryManager();

        /// <summary>
        /// The settings by their names in the store. The interval is kept in seconds as
        /// IntervalInSeconds; an older Interval value is in minutes.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly string uniqueName;
        private string password = "";
        private bool suspended;

        protected WebService(string appName)
        {
            uniqueName = appName;
            DeserializeFromRegistry(appName);
        }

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
            if (value == null) values.Remove(name); else values[name] = value;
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
            if (key == null) return;
            foreach (string name in key.GetValueNames())
            {
                if (name == "WSType" || name.StartsWith("rest_")) continue;
                values[name] = rm.getValue(key, name);
            }
            string minutes;
            if (!values.ContainsKey("IntervalInSeconds") && values.TryGetValue("Interval", out minutes))
            {
                values["IntervalInSeconds"] = (Convert.ToInt32(minutes) * 60).ToString();
            }
            values.Remove("Interval");
        }

        public virtual void DeserializeFromQWC(QWCReader qwc)
        {
            values.Clear();
            foreach (KeyValuePair<string, string> pair in qwc.Values)
            {
                if (pair.Key.StartsWith("rest_")) continue;
                values[pair.Key == "Interval" ? "IntervalInSeconds" : pair.Key] = pair.Value;
            }
            values["AppUniqueName"] = uniqueName;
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
                foreach (KeyValuePair<string, string> pair in values)
                {
                    rm.setValue(key, pair.Key, pair.Value);
                }
                rm.setValue(key, "Interval", null);
                ShowProgress(50, "Saved " + uniqueName, showStatus);
                return true;
            }
            catch (Exception ex)
            {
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

        public string CompanyFile { get { return Get("CompanyFile"); } set { Set("CompanyFile", value); } }
        public int UpdateStatus { get { return Convert.ToInt32(Get("UpdateStatus")); } set { Set("UpdateStatus", value.ToString()); } }
        public string DateOfCreation { get { return Get("DateOfCreation"); } set { Set("DateOfCreation", value); } }
        public bool DontRemindVersion { get { return Get("DontRemindVersion") == "true"; } set { Set("DontRemindVersion", value ? "true" : "false"); } }
        public string RequestedVersion { get { return Get("RequestedVersion"); } set { Set("RequestedVersion", value); } }
        public bool exitQBWC { get { return Get("exitQBWC") == "true"; } set { Set("exitQBWC", value ? "true" : "false"); } }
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
        public string Interval { get { return Get("IntervalInSeconds"); } set { Set("IntervalInSeconds", value); } }
        public string DefaultInterval { get { return Get("DefaultInterval"); } set { Set("DefaultInterval", value); } }
        public string MinInterval { get { return Get("MinInterval"); } set { Set("MinInterval", value); } }
        public string LastRun { get { return Get("LastRun"); } set { Set("LastRun", value); } }
        public string NextRun { get { return Get("NextRun"); } set { Set("NextRun", value); } }
        public string SecondsToWait { get { return Get("SecondsToWait"); } set { Set("SecondsToWait", value); } }
        public string Slr { get { return Get("Slr"); } set { Set("Slr", value); } }
        public string Llr { get { return Get("Llr"); } set { Set("Llr", value); } }
        public string Password { set { password = value ?? ""; } }
        public bool UpdateMe { get { return Get("UpdateMe") == "true"; } set { Set("UpdateMe", value ? "true" : "false"); } }
        public string AppVersion { get { return Get("AppVersion"); } }
        public WSStatus.Level MsgSeverity
        {
            get { WSStatus.Level level; return Enum.TryParse(Get("MsgSeverity"), out level) ? level : WSStatus.Level.INFO; }
            set { Set("MsgSeverity", value.ToString()); }
        }

        protected string Style { get { return Get("Style"); } }
        protected string AppURL { get { return Get("AppURL"); } }
        protected string StoredPassword { get { return password; } }

        public bool Save()
        {
            return SerializeToRegistry(false);
        }

        public bool Remove()
        {
            rm.deleteRegKey(uniqueName);
            return true;
        }

        public bool update(bool interactive)
        {
            throw new NotImplementedException();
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
                sessID = OpenSession(sm, CompanyFile ?? "");
                IXMLHandler h = XMLHandlerFactory.GetHandler(QBType);
                string ver = sm.GetMaxQBXMLVersion(sessID);
                string severity = "", message = "";

                string defs = sm.ProcessRequest(sessID, h.BuildDataExtDefQueryRqXML(ver, OwnerID));
                if (!h.ParseDataExtDefQueryRsXMLCheckForFileID(defs))
                {
                    string rs = sm.ProcessRequest(sessID, h.BuildDataExtDefAddRqXML(ver, OwnerID, "FileID"));
                    if (h.ParseDataExtDefAddRsXMLGetStatusCode(rs, ref severity, ref message) != 0)
                        throw new Exception("The FileID field could not be defined: " + message);
                }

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
                        rs = sm.ProcessRequest(sessID, h.BuildDataExtAddRqXML(ver, OwnerID, "FileID", FileID));
                        if (h.ParseDataExtAddRsXMLGetStatusCode(rs, ref severity, ref message) != 0)
                            throw new Exception("The FileID could not be written: " + message);
                    }
                }

                CompanyFile = sm.GetCurrentCompanyFileName(sessID);
                slog("AddToQuickBooks()", "Application '" + AppName + "' is authorized with company file " + CompanyFile + " (OwnerID " + OwnerID + ").");
                return true;
            }
            catch (Exception e)
            {
                string msg = "The application '" + AppName + "' could not be registered with the accounting program.\r\n\r\nReason: " + e.Message;
                global::Logger.QBWCLogger.Instance.LogError(0, msg, "AddToQuickBooks");
                MM.ShowError(msg, MM.Buttons.OK, MM.Icons.Error);
                return false;
            }
            finally
            {
                if (sessID != null) sm.EndSession(sessID);
            }
        }

        /// <summary>
        /// A session as this application on the company file ("" is the one open now); a
        /// point-of-sale session for QBType QBPOS.
        /// </summary>
        protected string OpenSession(ISessionManager sm, string companyFile)
        {
            if (string.Equals(QBType, "QBPOS", StringComparison.OrdinalIgnoreCase))
            {
                return sm.NewSession(AppID, AppName, companyFile).ToString();
            }
            string flags = (AuthFlags ?? "").Trim();
            int authFlags = flags == "" ? 0 : flags.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(flags.Substring(2), 16) : Convert.ToInt32(flags);
            return sm.NewSession(AppID, AppName, companyFile, QBFileMode.qbFileOpenDoNotCare, authFlags,
                PersonalDataPref ?? "", IsReadOnly ?? "", UnattendedModePref ?? "").ToString();
        }

        #endregion IWebService

        #region The web service's calls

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
