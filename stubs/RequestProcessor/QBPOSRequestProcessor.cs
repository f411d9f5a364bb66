// STAND-IN for the point-of-sale program's request processor (COM object QBPOSXMLRPLIB), an
// outside program that cannot be had here. Answers from the same kind of company file as
// RequestProcessor2 (see CompanyFileStore); a "Company Data=<path>" part of the company string
// names the file.
using Interop.QBXMLRP2;

namespace Interop.QBPOSXMLRPLIB
{
    public interface IRequestProcessor
    {
        void OpenConnection(string appID, string appName);
        string POSServers(bool refresh);
        string BeginSession(string companyData);
        object get_QBPOSXMLVersionsForSession(string ticket);
        string GetCurrentCompanyFileName(string ticket);
        string ProcessRequest(string ticket, string request);
        void EndSession(string ticket);
        void CloseConnection();
    }

    public class RequestProcessor : IRequestProcessor
    {
        private readonly SessionTable sessions = new SessionTable();

        /// <summary>
        /// OpenConnection and CloseConnection do nothing in this stub, so BeginSession works
        /// without an open connection, unlike the real processor, which needs one.
        /// </summary>
        public void OpenConnection(string appID, string appName)
        {
        }

        public string POSServers(bool refresh)
        {
            return CompanyFileStore.Setting("QBWC_STUB_POS_SERVERS", "<POSServers/>");
        }

        public string BeginSession(string companyData)
        {
            string path = companyData ?? "";
            foreach (string part in path.Split(';'))
            {
                if (part.Trim().StartsWith("Company Data=")) path = part.Trim().Substring("Company Data=".Length);
            }
            return sessions.Begin(path);
        }

        public object get_QBPOSXMLVersionsForSession(string ticket)
        {
            sessions.Path(ticket);
            return CompanyFileStore.Versions("QBWC_STUB_QBPOSXML_VERSIONS", "1.0,2.0,3.0");
        }

        public string GetCurrentCompanyFileName(string ticket)
        {
            return sessions.Path(ticket);
        }

        public string ProcessRequest(string ticket, string request)
        {
            return CompanyFileStore.ProcessRequest(sessions.Path(ticket), request, "US", (string[])get_QBPOSXMLVersionsForSession(ticket));
        }

        public void EndSession(string ticket)
        {
            sessions.End(ticket);
        }

        public void CloseConnection()
        {
        }
    }
}
