/*
 * Sends each of the service's eleven calls as one SOAP request to the address in Url and returns
 * the value the reply carries. Every method packs its arguments into an object array in parameter
 * order and passes that array, with its own name, to SoapHttpClientProtocol.Invoke. Invoke then
 * reads the method's SoapDocumentMethodAttribute to build the envelope and to parse the reply. As
 * far as this code goes, an instance holds no state beyond its URL, and the methods may be called
 * in any order. Invoke blocks until the reply arrives or the client's Timeout passes, and a SOAP
 * fault comes back as a thrown SoapException.
 */
namespace QBWebConnector.localhost {
    /// <summary>
    /// Client proxy for the WCWebServiceSoap binding, document style with wrapped parameters: the arguments are children of one element named after the operation.
    /// Synchronous calls only, as WCWebService uses them.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WCWebServiceSoap", Namespace="http://developer.intuit.com/")]
    public class WCWebServiceDocWrapped : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Without an argument the proxy targets the service on the local machine; to reach any
        /// other server, set Url or use the other constructor.
        /// </summary>
        public WCWebServiceDocWrapped() {
            this.Url = "http://localhost/WCWebService/WCWebService.asmx";
        }

        public WCWebServiceDocWrapped(string url) {
            this.Url = url;
        }

        /// <summary>
        /// The first argument is sent as the SOAPAction header. With Wrapped parameters, wcTicket
        /// and sessionID travel as child elements of a getInteractiveURL element in the given
        /// namespace, and the reply is read from getInteractiveURLResult inside
        /// getInteractiveURLResponse. The other methods' attributes follow the same pattern under
        /// their own names.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/getInteractiveURL", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string getInteractiveURL(string wcTicket, string sessionID) {
            // Invoke finds this method's SOAP settings by the name passed here, so the string must
            // stay equal to the method name if either is renamed. The values are matched to the
            // parameters by position, so their order must follow the parameter list.
            object[] results = this.Invoke("getInteractiveURL", new object[] {wcTicket, sessionID});
            // Invoke returns the reply's values in an array whose first slot holds the return
            // value, and the cast expects a string there.
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/interactiveRejected", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string interactiveRejected(string wcTicket, string reason) {
            object[] results = this.Invoke("interactiveRejected", new object[] {wcTicket, reason});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/isInteractiveDone", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string isInteractiveDone(string wcTicket) {
            object[] results = this.Invoke("isInteractiveDone", new object[] {wcTicket});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/serverVersion", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string serverVersion() {
            // The empty array sends a serverVersion element with no children.
            object[] results = this.Invoke("serverVersion", new object[] {});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/clientVersion", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string clientVersion(string strVersion) {
            object[] results = this.Invoke("clientVersion", new object[] {strVersion});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/authenticate", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] authenticate(string strUserName, string strPassword) {
            object[] results = this.Invoke("authenticate", new object[] {strUserName, strPassword});
            // authenticate is the only call here whose reply is an array; its items arrive as
            // string elements inside authenticateResult and are read back as string[].
            return ((string[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/connectionError", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string connectionError(string ticket, string hresult, string message) {
            object[] results = this.Invoke("connectionError", new object[] {ticket, hresult, message});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/sendRequestXML", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string sendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName, string qbXMLCountry, int qbXMLMajorVers, int qbXMLMinorVers) {
            // The two version numbers are sent as integer text and all other arguments as strings,
            // each in the element named after its parameter.
            object[] results = this.Invoke("sendRequestXML", new object[] {ticket, strHCPResponse, strCompanyFileName, qbXMLCountry, qbXMLMajorVers, qbXMLMinorVers});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/receiveResponseXML", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int receiveResponseXML(string ticket, string response, string hresult, string message) {
            object[] results = this.Invoke("receiveResponseXML", new object[] {ticket, response, hresult, message});
            // receiveResponseXML is the only call whose reply is an integer, so its result is
            // unboxed to int rather than cast to string.
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/getLastError", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string getLastError(string ticket) {
            object[] results = this.Invoke("getLastError", new object[] {ticket});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://developer.intuit.com/closeConnection", RequestNamespace="http://developer.intuit.com/", ResponseNamespace="http://developer.intuit.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string closeConnection(string ticket) {
            object[] results = this.Invoke("closeConnection", new object[] {ticket});
            return ((string)(results[0]));
        }
    }
}
