// STAND-IN for the accounting program's request processor (COM object QBXMLRP2.RequestProcessor2),
// an outside program that cannot be had here. It answers from a company file kept by
// CompanyFileStore; see that file for the settings it reads.
using System;

namespace Interop.QBXMLRP2
{
    public class RequestProcessor2
    {
        private readonly SessionTable sessions = new SessionTable();
        private readonly AuthPreferences authPreferences = new AuthPreferences();
        private bool connected;

        public object AuthPreferences
        {
            get { return authPreferences; }
        }

        public void OpenConnection(string appID, string appName)
        {
            connected = true;
        }

        public string BeginSession(string qbFileName, QBFileMode reqFileMode)
        {
            if (!connected) throw new InvalidOperationException("OpenConnection was not called.");
            return sessions.Begin(qbFileName);
        }

        public string[] get_QBXMLVersionsForSession(string ticket)
        {
            sessions.Path(ticket);
            return CompanyFileStore.Versions("QBWC_STUB_QBXML_VERSIONS", "1.0,2.0,3.0,4.0,5.0,6.0,7.0,8.0,9.0,10.0,11.0,12.0,13.0");
        }

        public string ProcessRequest(string ticket, string inputRequest)
        {
            return CompanyFileStore.ProcessRequest(sessions.Path(ticket), inputRequest, CompanyFileStore.Setting("QBWC_STUB_COUNTRY", "US"), get_QBXMLVersionsForSession(ticket));
        }

        public string GetCurrentCompanyFileName(string ticket)
        {
            return sessions.Path(ticket);
        }

        public void EndSession(string ticket)
        {
            sessions.End(ticket);
        }

        public void CloseConnection()
        {
            connected = false;
        }
    }

    /// <summary>
    /// What the application asks of the user's authorization; the stand-in keeps it.
    /// </summary>
    public class AuthPreferences
    {
        public QBXMLRPPersonalDataPrefType PersonalDataPref { get; private set; }
        public QBXMLRPUnattendedModePrefType UnattendedModePref { get; private set; }
        public bool IsReadOnly { get; private set; }
        public int AuthFlags { get; private set; }

        public void PutPersonalDataPref(QBXMLRPPersonalDataPrefType pref) { PersonalDataPref = pref; }
        public void PutUnattendedModePref(QBXMLRPUnattendedModePrefType pref) { UnattendedModePref = pref; }
        public void PutIsReadOnly(bool readOnly) { IsReadOnly = readOnly; }
        public void PutAuthFlags(int flags) { AuthFlags = flags; }
    }
}
