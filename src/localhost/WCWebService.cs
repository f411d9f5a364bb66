/*
 * Gives callers a single client for a set of remote service calls that can be carried by any of
 * three proxy objects, one per WSStyle value. The style is fixed when the object is built, and
 * only the proxy for that style is created. Each public method then switches on the stored style
 * and hands its arguments, unchanged, to the matching proxy. It returns that proxy's result as is.
 * No state is kept between calls apart from the chosen proxy and, with the three-argument
 * constructor, the cookie container it holds.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace QBWebConnector.localhost {
    public class WCWebService {
        /// <summary>
        /// Set once by a constructor and never changed, so every call on one instance goes through
        /// the same proxy.
        /// </summary>
        private WSStyle m_style;
        /// <summary>
        /// The only proxy the one-argument and parameterless constructors create; the other two
        /// fields stay null on those instances.
        /// </summary>
        private WCWebServiceDoc wsdoc;
        private WCWebServiceRPC wsrpc;
        /// <summary>
        /// With the three-argument constructor, just the field for the given style is assigned and
        /// the other two remain null.
        /// </summary>
        private WCWebServiceDocWrapped wswrapped;

        /// <summary>
        /// Builds a Document-style client using the proxy's own parameterless constructor, so
        /// whatever URL that proxy defaults to is used.
        /// </summary>
        public WCWebService() {
            this.m_style = WSStyle.Document;
            this.wsdoc = new QBWebConnector.localhost.WCWebServiceDoc();
            // No CookieContainer is assigned here, unlike the three-argument constructor; only the
            // timeout is set.
            wsdoc.Timeout = 120000;
        }

        /// <summary>
        /// Same as the parameterless constructor but points the Document proxy at the given url;
        /// the style is still always Document and no cookie container is set.
        /// </summary>
        public WCWebService(string url) {
            this.m_style = WSStyle.Document;
            this.wsdoc = new QBWebConnector.localhost.WCWebServiceDoc(url);
            wsdoc.Timeout = 120000;
        }

        /// <summary>
        /// The only constructor that lets the caller pick DocWrapped or RPC and that gives the
        /// proxy a CookieContainer.
        /// </summary>
        public WCWebService(string url, WSStyle style) {
            this.m_style = style;
            // A new container is made for each instance, so cookies are not shared between
            // separate WCWebService objects.
            System.Net.CookieContainer cc = new System.Net.CookieContainer();
            // Each case creates one proxy and gives it the container and the same 120000 timeout.
            // A style not matched by any case leaves all three proxy fields unassigned.
            switch (m_style) {
                case WSStyle.Document:
                    this.wsdoc = new QBWebConnector.localhost.WCWebServiceDoc(url);
                    this.wsdoc.CookieContainer = cc;
                    wsdoc.Timeout = 120000;
                    break;
                case WSStyle.DocWrapped:
                    this.wswrapped = new QBWebConnector.localhost.WCWebServiceDocWrapped(url);
                    this.wswrapped.CookieContainer = cc;
                    wswrapped.Timeout = 120000;
                    break;
                case WSStyle.RPC:
                    this.wsrpc = new QBWebConnector.localhost.WCWebServiceRPC(url);
                    this.wsrpc.CookieContainer = cc;
                    wsrpc.Timeout = 120000;
                    break;
            }
        }

        /// <summary>
        /// Every public method below follows the same pattern: pick the proxy for m_style, forward
        /// the arguments in order, and return its reply unchanged.
        /// </summary>
        public string getInteractiveURL(string wcTicket, string sessionID) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.getInteractiveURL(wcTicket, sessionID);
                case WSStyle.DocWrapped:
                    return this.wswrapped.getInteractiveURL(wcTicket, sessionID);
                case WSStyle.RPC:
                    return this.wsrpc.getInteractiveURL(wcTicket, sessionID);
                // The default branch uses the Document proxy, the same one the first two
                // constructors create.
                default:
                    return this.wsdoc.getInteractiveURL(wcTicket, sessionID);
            }
        }

        public string interactiveRejected(string wcTicket, string reason) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.interactiveRejected(wcTicket, reason);
                case WSStyle.DocWrapped:
                    return this.wswrapped.interactiveRejected(wcTicket, reason);
                case WSStyle.RPC:
                    return this.wsrpc.interactiveRejected(wcTicket, reason);
                default:
                    return this.wsdoc.interactiveRejected(wcTicket, reason);
            }
        }

        public string isInteractiveDone(string wcTicket) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.isInteractiveDone(wcTicket);
                case WSStyle.DocWrapped:
                    return this.wswrapped.isInteractiveDone(wcTicket);
                case WSStyle.RPC:
                    return this.wsrpc.isInteractiveDone(wcTicket);
                default:
                    return this.wsdoc.isInteractiveDone(wcTicket);
            }
        }

        public string serverVersion() {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.serverVersion();
                case WSStyle.DocWrapped:
                    return this.wswrapped.serverVersion();
                case WSStyle.RPC:
                    return this.wsrpc.serverVersion();
                default:
                    return this.wsdoc.serverVersion();
            }
        }

        public string clientVersion(string strVersion) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.clientVersion(strVersion);
                case WSStyle.DocWrapped:
                    return this.wswrapped.clientVersion(strVersion);
                case WSStyle.RPC:
                    return this.wsrpc.clientVersion(strVersion);
                default:
                    return this.wsdoc.clientVersion(strVersion);
            }
        }

        /// <summary>
        /// Returns the string array produced by the chosen proxy with no checks or changes; an
        /// empty or null result reaches the caller as it is.
        /// </summary>
        public string[] authenticate(string strUserName, string strPassword) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.authenticate(strUserName, strPassword);
                case WSStyle.DocWrapped:
                    return this.wswrapped.authenticate(strUserName, strPassword);
                case WSStyle.RPC:
                    return this.wsrpc.authenticate(strUserName, strPassword);
                default:
                    return this.wsdoc.authenticate(strUserName, strPassword);
            }
        }

        public string connectionError(string ticket, string hresult, string message) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.connectionError(ticket, hresult, message);
                case WSStyle.DocWrapped:
                    return this.wswrapped.connectionError(ticket, hresult, message);
                case WSStyle.RPC:
                    return this.wsrpc.connectionError(ticket, hresult, message);
                default:
                    return this.wsdoc.connectionError(ticket, hresult, message);
            }
        }

        /// <summary>
        /// All six arguments, including the two integer version numbers, are passed through
        /// positionally. Their order must match the proxy method's parameter list, because the
        /// values are not checked here.
        /// </summary>
        public string sendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName, string qbXMLCountry, int qbXMLMajorVers, int qbXMLMinorVers) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.sendRequestXML(ticket, strHCPResponse, strCompanyFileName, qbXMLCountry, qbXMLMajorVers, qbXMLMinorVers);
                case WSStyle.DocWrapped:
                    return this.wswrapped.sendRequestXML(ticket, strHCPResponse, strCompanyFileName, qbXMLCountry, qbXMLMajorVers, qbXMLMinorVers);
                case WSStyle.RPC:
                    return this.wsrpc.sendRequestXML(ticket, strHCPResponse, strCompanyFileName, qbXMLCountry, qbXMLMajorVers, qbXMLMinorVers);
                default:
                    return this.wsdoc.sendRequestXML(ticket, strHCPResponse, strCompanyFileName, qbXMLCountry, qbXMLMajorVers, qbXMLMinorVers);
            }
        }

        /// <summary>
        /// The only method returning an int; the proxy's integer reply is returned directly with no
        /// range check.
        /// </summary>
        public int receiveResponseXML(string ticket, string response, string hresult, string message) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.receiveResponseXML(ticket, response, hresult, message);
                case WSStyle.DocWrapped:
                    return this.wswrapped.receiveResponseXML(ticket, response, hresult, message);
                case WSStyle.RPC:
                    return this.wsrpc.receiveResponseXML(ticket, response, hresult, message);
                default:
                    return this.wsdoc.receiveResponseXML(ticket, response, hresult, message);
            }
        }

        /// <summary>
        /// Forwards the ticket string as given. Any handling of an unknown or empty ticket is left
        /// to the proxy and the service.
        /// </summary>
        public string getLastError(string ticket) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.getLastError(ticket);
                case WSStyle.DocWrapped:
                    return this.wswrapped.getLastError(ticket);
                case WSStyle.RPC:
                    return this.wsrpc.getLastError(ticket);
                default:
                    return this.wsdoc.getLastError(ticket);
            }
        }

        /// <summary>
        /// Like the other methods, this has no state of its own to clear. The wrapper and its proxy
        /// can still be used for further calls after it returns.
        /// </summary>
        public string closeConnection(string ticket) {
            switch (m_style) {
                case WSStyle.Document:
                    return this.wsdoc.closeConnection(ticket);
                case WSStyle.DocWrapped:
                    return this.wswrapped.closeConnection(ticket);
                case WSStyle.RPC:
                    return this.wsrpc.closeConnection(ticket);
                default:
                    return this.wsdoc.closeConnection(ticket);
            }
        }
    }
}
