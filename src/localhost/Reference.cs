/*
 * Provides a SOAP client for a remote web service, plus a serializable type for an authentication
 * reply. Each remote operation has a synchronous method that passes its arguments, in declaration
 * order, to the inherited Invoke and casts the first returned element to the declared type. Each
 * also has a Begin/End pair that does the same through BeginInvoke and EndInvoke. The proxy keeps
 * no session state of its own beyond Url and inherited settings, so calls are independent and any
 * link between them rests on the ticket string the caller passes to each. AuthResponse maps three
 * nullable string elements in the service namespace.
 */
namespace QBWebConnector.localhost {
    
    
    /// <summary>
    /// The debugger steps over these members, and the designer category makes the IDE open the
    /// class as code rather than as a component surface. The binding attribute names the SOAP
    /// binding and namespace that the RPC attributes below belong to.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WCWebServiceSoap", Namespace="http://developer.intuit.com")]
    public class WCWebServiceRPC : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// With no argument, the endpoint is a fixed service path on the local machine; use the
        /// other constructor, or set Url before calling, to reach any other host.
        /// </summary>
        public WCWebServiceRPC() {
            this.Url = "http://localhost/WCWebService/WCWebService.asmx";
        }
        
        /// <summary>
        /// The url is stored as given and not checked here, so a bad value only surfaces when the
        /// first call is made.
        /// </summary>
        public WCWebServiceRPC(string url) {
            this.Url = url;
        }
        
        /// <summary>
        /// RPC style with an empty SOAPAction. Request and response elements are qualified with the
        /// service namespace, which differs from the binding namespace only by a trailing slash, so
        /// both strings must stay exactly as the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string getInteractiveURL(string wcTicket, string sessionID) {
            // The string passed to Invoke must match this method's name, because the protocol
            // looks the method up by that name to read its SOAP attribute and parameter names. The
            // array must list arguments in the same order as the parameters.
            object[] results = this.Invoke("getInteractiveURL", new object[] {
                        wcTicket,
                        sessionID});
            // Only the first element of the results array is read. A return value that is not a
            // string throws InvalidCastException here, while a null return passes through as null.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the same call without blocking. The operation name again refers to the
        /// synchronous method, which supplies the attribute, so this method needs none of its own.
        /// Pass the returned IAsyncResult to EndgetInteractiveURL.
        /// </summary>
        public System.IAsyncResult BegingetInteractiveURL(string wcTicket, string sessionID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getInteractiveURL", new object[] {
                        wcTicket,
                        sessionID}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call started by the matching Begin method finishes, rethrows any
        /// failure from that call, and casts the first result as the synchronous method does.
        /// </summary>
        public string EndgetInteractiveURL(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Same pattern as above: the two strings are sent as the operation's two parameters and
        /// the string reply is returned.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string interactiveRejected(string wcTicket, string reason) {
            object[] results = this.Invoke("interactiveRejected", new object[] {
                        wcTicket,
                        reason});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegininteractiveRejected(string wcTicket, string reason, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("interactiveRejected", new object[] {
                        wcTicket,
                        reason}, callback, asyncState);
        }
        
        public string EndinteractiveRejected(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends only the ticket; the returned string is passed to the caller without
        /// interpretation.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string isInteractiveDone(string wcTicket) {
            object[] results = this.Invoke("isInteractiveDone", new object[] {
                        wcTicket});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginisInteractiveDone(string wcTicket, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("isInteractiveDone", new object[] {
                        wcTicket}, callback, asyncState);
        }
        
        public string EndisInteractiveDone(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string serverVersion() {
            // The operation takes no parameters, so the argument array is empty; the reply is
            // still read from element zero.
            object[] results = this.Invoke("serverVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginserverVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("serverVersion", new object[0], callback, asyncState);
        }
        
        public string EndserverVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The caller's version string is sent as the single parameter, and the reply string is
        /// returned unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string clientVersion(string strVersion) {
            object[] results = this.Invoke("clientVersion", new object[] {
                        strVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginclientVersion(string strVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("clientVersion", new object[] {
                        strVersion}, callback, asyncState);
        }
        
        public string EndclientVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string[] authenticate(string strUserName, string strPassword) {
            object[] results = this.Invoke("authenticate", new object[] {
                        strUserName,
                        strPassword});
            // Unlike the other operations, the reply is cast to a string array. Its length and the
            // meaning of each element are set by the service, and the cast throws if the service
            // returns a single string instead.
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult Beginauthenticate(string strUserName, string strPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("authenticate", new object[] {
                        strUserName,
                        strPassword}, callback, asyncState);
        }
        
        public string[] Endauthenticate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// The three strings are sent in the order ticket, hresult, message; the hresult travels as
        /// text, not as a number.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string connectionError(string ticket, string hresult, string message) {
            object[] results = this.Invoke("connectionError", new object[] {
                        ticket,
                        hresult,
                        message});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginconnectionError(string ticket, string hresult, string message, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("connectionError", new object[] {
                        ticket,
                        hresult,
                        message}, callback, asyncState);
        }
        
        public string EndconnectionError(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string sendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName, string qbXMLCountry, int qbXMLMajorVers, int qbXMLMinorVers) {
            // Six arguments are sent in parameter order. The two version numbers are int and so
            // are serialized as integers, while the rest are strings. Reordering these entries
            // would send values under the wrong parameter names.
            object[] results = this.Invoke("sendRequestXML", new object[] {
                        ticket,
                        strHCPResponse,
                        strCompanyFileName,
                        qbXMLCountry,
                        qbXMLMajorVers,
                        qbXMLMinorVers});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName, string qbXMLCountry, int qbXMLMajorVers, int qbXMLMinorVers, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendRequestXML", new object[] {
                        ticket,
                        strHCPResponse,
                        strCompanyFileName,
                        qbXMLCountry,
                        qbXMLMajorVers,
                        qbXMLMinorVers}, callback, asyncState);
        }
        
        public string EndsendRequestXML(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public int receiveResponseXML(string ticket, string response, string hresult, string message) {
            object[] results = this.Invoke("receiveResponseXML", new object[] {
                        ticket,
                        response,
                        hresult,
                        message});
            // The reply is unboxed to int, so a null or non-integer return value throws here,
            // NullReferenceException or InvalidCastException respectively, instead of yielding a
            // default.
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginreceiveResponseXML(string ticket, string response, string hresult, string message, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("receiveResponseXML", new object[] {
                        ticket,
                        response,
                        hresult,
                        message}, callback, asyncState);
        }
        
        /// <summary>
        /// The same unboxing as in receiveResponseXML applies to the asynchronous result.
        /// </summary>
        public int EndreceiveResponseXML(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string getLastError(string ticket) {
            // Sends only the ticket and returns the service's string reply as is.
            object[] results = this.Invoke("getLastError", new object[] {
                        ticket});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetLastError(string ticket, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLastError", new object[] {
                        ticket}, callback, asyncState);
        }
        
        public string EndgetLastError(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/")]
        public string closeConnection(string strTicket) {
            object[] results = this.Invoke("closeConnection", new object[] {
                        strTicket});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The Begin parameter is named ticket while the synchronous one is strTicket. Only
        /// position matters in the array, and the element name on the wire comes from the
        /// synchronous method's parameter.
        /// </summary>
        public System.IAsyncResult BegincloseConnection(string ticket, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("closeConnection", new object[] {
                        ticket}, callback, asyncState);
        }
        
        public string EndcloseConnection(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    /// <summary>
    /// Serialized in the service namespace. The proxy methods above return plain strings or string
    /// arrays, not this type.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://developer.intuit.com/")]
    public class AuthResponse {
        
        /// <summary>
        /// IsNullable makes a null field serialize as an element marked nil rather than being left
        /// out, and a nil element reads back as null; the same holds for the two fields below.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SessionTicket;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CompanyFile;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AuthResult;
    }
}
