/*
 * Implements the transport for a SOAP web application. instantiateWebService builds a generated
 * proxy for the stored AppURL and Style and logs which application it will call. Each session call
 * then passes straight through to that proxy, and its reply goes back unchanged to
 * WebService.update. The two constructors load the settings from the store or from a QWC, as
 * WebService does.
 */
using System;
using QBWebConnector.localhost;

namespace QBWebConnector
{
    /// <summary>
    /// A web application reached over SOAP at its AppURL, in the QWC's Style (Document,
    /// DocWrapped or RPC; Document when none is given).
    /// </summary>
    public class SOAPWebService : WebService
    {
        /// <summary>
        /// Null until instantiateWebService runs; update calls that first, and every call below
        /// uses the proxy it leaves here.
        /// </summary>
        private WCWebService proxy;

        public SOAPWebService(string appName) : base(appName) { }
        public SOAPWebService(string appName, QWCReader qwc) : base(appName, qwc) { }

        protected override bool instantiateWebService()
        {
            WSStyle style;
            // Style is matched ignoring case; a missing or unknown Style falls back to Document.
            if (!Enum.TryParse(Style, true, out style)) style = WSStyle.Document;
            // A new proxy is built on each call, so a changed AppURL or Style takes effect on the
            // next update.
            proxy = new WCWebService(AppURL, style);
            slog("instantiateWebService()", "Initiated connection to the following application.");
            slog("instantiateWebService()", "AppName: " + AppName);
            slog("instantiateWebService()", "AppUniqueName (if available): " + AppUniqueName);
            slog("instantiateWebService()", "AppURL: " + AppURL);
            return true;
        }

        /// <summary>
        /// Each call forwards its arguments unchanged; an exception from the proxy reaches update,
        /// which reports it as an ERROR.
        /// </summary>
        protected override string getInteractiveURL(string wcTicket, string sessionID) { return proxy.getInteractiveURL(wcTicket, sessionID); }
        protected override string interactiveRejected(string wcTicket, string reason) { return proxy.interactiveRejected(wcTicket, reason); }
        protected override string isInteractiveDone(string wcTicket) { return proxy.isInteractiveDone(wcTicket); }
        protected override string serverVersion() { return proxy.serverVersion(); }
        protected override string clientVersion(string productVersion) { return proxy.clientVersion(productVersion); }
        protected override string[] authenticate(string UserName, string Password) { return proxy.authenticate(UserName, Password); }
        protected override string connectionError(string wcTicket, string hresult, string connErrorMsg) { return proxy.connectionError(wcTicket, hresult, connErrorMsg); }
        protected override string sendRequestXML(string wcTicket, string HCPResponseXML, string cfn, string qbNationality, int qbXMLMajorVers, int qbXMLMinorVers)
        {
            return proxy.sendRequestXML(wcTicket, HCPResponseXML, cfn, qbNationality, qbXMLMajorVers, qbXMLMinorVers);
        }
        protected override int receiveResponseXML(string wcTicket, string response, string hresult, string message) { return proxy.receiveResponseXML(wcTicket, response, hresult, message); }
        protected override string getLastError(string wcTicket) { return proxy.getLastError(wcTicket); }
        protected override string closeConnection(string wcTicket) { return proxy.closeConnection(wcTicket); }
    }
}
