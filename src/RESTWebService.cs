/*
 * Runs a set of session calls (authenticate, version checks, sending and receiving request XML,
 * error reporting, closing) by HTTP, with a separate URL for each call. Each protected override
 * forwards to a private rest_ method. That method URL-encodes its arguments, sends them through
 * CallTheService with GET or POST, and reads the XML reply with RESTHelper.ParseRestResponseXML.
 * The eleven URL fields start null and are filled by the deserialize overrides or the property
 * setters, and written back by SerializeToRegistry. RichTextExt is a WPF RichTextBox whose Text
 * property holds RTF; each change reloads the document and turns http/https URLs into clickable
 * hyperlinks.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows;
using Logger;

namespace QBWebConnector
{
    /// <summary>
    /// The overrides are protected, so only this class hierarchy calls them. Every call blocks on
    /// the HTTP round trip, for up to two minutes per request.
    /// </summary>
    public class RESTWebService : WebService, IWebService
    {
        /// <summary>
        /// One endpoint per call. For GET the value is used as the base URL and "?" plus the
        /// parameters is appended; for POST it is used unchanged and the parameters go in the body.
        /// </summary>
        private string m_rest_getInteractiveURLURL;
        private string m_rest_InteractiveRejectedURL;
        private string m_rest_isInteractiveDoneURL;
        private string m_rest_serverVersionURL;
        private string m_rest_clientVersionURL;
        private string m_rest_authenticateURL;
        private string m_rest_connectionErrorURL;
        private string m_rest_sendRequestXMLURL;
        private string m_rest_receiveResponseXMLURL;
        private string m_rest_getLastErrorURL;
        private string m_rest_closeConnectionURL;

        /// <summary>
        /// Holds no state, so one instance serves every reply this object parses.
        /// </summary>
        private RESTHelper rh = new RESTHelper();

        #region Constructors

        public RESTWebService(string appName) : base(appName) { }
        public RESTWebService(string appName, QWCReader qwc) : base(appName, qwc) { }

        #endregion Constructors

        #region API invocations

        /// <summary>
        /// Sends wcTicket and sessionID by GET and returns the first value of the reply.
        /// WebUtility.UrlEncode turns a space into "+", so a ticket "a b" is sent as
        /// "wcTicket=a+b".
        /// </summary>
        private string rest_getInteractiveURL(string wcTicket, string sessionID)
        {
            String serviceURL = rest_getInteractiveURLURL;
            String paramString = "wcTicket=" + WebUtility.UrlEncode(wcTicket);
            paramString = paramString + "&sessionID=" + WebUtility.UrlEncode(sessionID);


            // On a WebException CallTheService returns "", and parsing "" as XML throws. So a
            // failed request reaches the caller as an exception from the parse, not as an empty
            // result.
            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

         

        /// <summary>
        /// Reports a rejection reason for a ticket by GET; the reply's first value is returned.
        /// </summary>
        private string rest_interactiveRejected(string wcTicket, string reason)
        {
            String serviceURL = rest_InteractiveRejectedURL;
            String paramString = "wcTicket=" + WebUtility.UrlEncode(wcTicket);
            paramString = paramString + "&reason=" + WebUtility.UrlEncode(reason);


            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// Asks by GET whether the interactive step for a ticket has finished; the first reply
        /// value is returned as text.
        /// </summary>
        private string rest_isInteractiveDone(string wcTicket)
        {
            String serviceURL = rest_isInteractiveDoneURL;
            String paramString = "wcTicket=" + WebUtility.UrlEncode(wcTicket);


            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// The parameter string is empty, so CallTheService requests the URL with no "?" appended.
        /// </summary>
        private string rest_serverVersion()
        {
            String serviceURL = rest_serverVersionURL;
            String paramString = "";


            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// The caller's productVersion goes to the server under the parameter name strVersion.
        /// </summary>
        private string rest_clientVersion(string productVersion)
        {
            String serviceURL = rest_clientVersionURL;
            String paramString = "strVersion=" + WebUtility.UrlEncode(productVersion);


            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// Returns the whole parsed array (up to four values) rather than just the first, so the
        /// caller can read every value the server sends back for a login.
        /// </summary>
        private string[] rest_authenticate(string userName, string password)
        {

            String serviceURL = rest_authenticateURL;
            String paramString = "strUserName=" + WebUtility.UrlEncode(userName);
            paramString = paramString + "&strPassword=" + WebUtility.UrlEncode(password);


            // POST puts the user name and password in the request body instead of the query
            // string.
            string ret = CallTheService(serviceURL, "POST", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);            
            // These log lines use the name instantiateWebService() as their source label, though
            // they run here after each authenticate call.
            slog("instantiateWebService()", "Initiated connection to the following application.");
            slog("instantiateWebService()", "AppName: " + AppName);
            slog("instantiateWebService()", "AppUniqueName (if available): " + AppUniqueName);
            slog("instantiateWebService()", "AppURL: " + serviceURL);
            return respArray;




        }

        /// <summary>
        /// Sends the ticket, hresult and message by GET and returns the first value of the reply.
        /// </summary>
        private string rest_connectionError(string ticket, string hresult, string message)
        {
            String serviceURL = rest_connectionErrorURL;
            String paramString = "ticket=" + WebUtility.UrlEncode(ticket) + "&hresult=" + WebUtility.UrlEncode(hresult) + "&message=" + WebUtility.UrlEncode(message);

            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// The arguments are mapped to the server's parameter names strHCPResponse,
        /// strCompanyFileName and Country.
        /// </summary>
        private string rest_sendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName,
                                           string Country, int qbXMLMajorVers, int qbXMLMinorVers)
        {


            String serviceURL = rest_sendRequestXMLURL;

            // The two version numbers are appended as plain integers without encoding, since
            // digits and a minus sign need none. Versions 13 and 0 give
            // "&qbXMLMajorVers=13&qbXMLMinorVers=0".
            String paramString = "ticket=" + WebUtility.UrlEncode(ticket) + "&strHCPResponse=" + WebUtility.UrlEncode(strHCPResponse) + "&strCompanyFileName=" + WebUtility.UrlEncode(strCompanyFileName) + "&Country=" + WebUtility.UrlEncode(Country) + "&qbXMLMajorVers=" + qbXMLMajorVers + "&qbXMLMinorVers=" + qbXMLMinorVers;

            string ret = CallTheService(serviceURL, "POST", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// Posts the response XML with its hresult and message, and returns the server's first
        /// value as an int.
        /// </summary>
        private int rest_receiveResponseXML(string ticket, string response, string hresult, string message)
        {

            String serviceURL = rest_receiveResponseXMLURL;
            String paramString = "ticket=" + WebUtility.UrlEncode(ticket) + "&response=" + WebUtility.UrlEncode(response) + "&hresult=" + WebUtility.UrlEncode(hresult) + "&message=" + WebUtility.UrlEncode(message);

            string ret = CallTheService(serviceURL, "POST", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            // Convert.ToInt32 turns "100" into 100 and a null entry into 0; text that is not a
            // number throws FormatException.
            return Convert.ToInt32(respArray[0]);



        }

        /// <summary>
        /// Fetches by GET the last error text for a ticket.
        /// </summary>
        private string rest_getLastError(string ticket)
        {

            String serviceURL = rest_getLastErrorURL;
            String paramString = "ticket=" + WebUtility.UrlEncode(ticket);

            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// Ends the session for a ticket by GET and returns the first reply value.
        /// </summary>
        private string rest_closeConnection(string ticket)
        {

            String serviceURL = rest_closeConnectionURL;
            String paramString = "ticket=" + WebUtility.UrlEncode(ticket);

            string ret = CallTheService(serviceURL, "GET", paramString);

            //Parsing the response
            string[] respArray = rh.ParseRestResponseXML(ret);
            return respArray[0];
        }

        /// <summary>
        /// Handles only GET and POST, in any letter case; any other verb falls through both
        /// branches and returns "". Each branch catches only WebException: it logs the error, shows
        /// a message box and returns "". Any other exception passes up to the caller.
        /// </summary>
        private string CallTheService(string serviceURL, string verb, string paramString)
        {


            string resp = "";

            if (verb.ToUpper().Equals("GET"))
            {
                HttpWebRequest request = null;
                HttpWebResponse response = null;
                try
                {
                    // Appending "?" only for a non-empty string keeps parameterless calls such as
                    // serverVersion from ending in a bare "?".
                    if (paramString != "")
                    {
                        serviceURL = serviceURL + "?" + paramString;
                    }


                    request = WebRequest.Create(serviceURL) as HttpWebRequest;
                    request.Method = verb;

                    request.Timeout = 120000; // 2min 

                    response = request.GetResponse() as HttpWebResponse;
                    HttpStatusCode status = response.StatusCode;

                    // GetResponse throws WebException for error statuses, so this branch only sees
                    // other success codes such as 204. Those yield an empty string, like a failed
                    // call, and their response is closed to free its connection.
                    if (status != HttpStatusCode.OK)
                    {
                        resp = "";
                        response.Close();
                    }
                    else
                    {
                        // The using block disposes the response even if reading the stream throws
                        // partway.
                        using (response)
                        {
                            StreamReader sr = new StreamReader(response.GetResponseStream());
                            // Peek returns -1 once the stream is exhausted. ReadToEnd consumes
                            // everything on the first pass, so the loop body runs at most once.
                            while (sr.Peek() >= 0)
                            {
                                resp += sr.ReadToEnd();
                            }
                            sr.Close();
                            response.Close();
                        }
                    }
                 }
                catch (WebException webEx)
                {
                    global::Logger.QBWCLogger.Instance.LogError(0, "WebException: \n" + webEx, "CallTheService");
                    MM.ShowError("WebException:\r\n" + webEx.Message, MM.Buttons.OK, MM.Icons.Error);

                    resp = "";

                }
            }

            // The body is the same URL-encoded string that GET would put in the query, sent as
            // form data.
            if (verb.ToUpper().Equals("POST"))
            {
                try
                {
                    //get a WebRequest object
                    WebRequest req = WebRequest.Create(serviceURL);


                    //set POST data type and method
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Method = "POST";

                    req.Timeout = 120000; // 2min 


                    //data type conversion
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(paramString);
                    // ContentLength takes the UTF-8 byte count and must be set before
                    // GetRequestStream is called. The parameters are already percent-encoded
                    // ASCII, so the byte count equals the character count here.
                    req.ContentLength = data.Length;

                    //getting a stream object associated with our WebRequest object
                    Stream reqStrm = req.GetRequestStream();

                    //write the current data (in byte s) to the stream
                    reqStrm.Write(data, 0, data.Length);

                    //close the stream
                    reqStrm.Close();

                    //get the response for the request
                    WebResponse res = req.GetResponse();

                    if (res == null) { resp = null; }

                    StreamReader sr = new StreamReader(res.GetResponseStream());

                    //read service response - return the result to the user interface
                    resp = sr.ReadToEnd().Trim();
                    // Closing the response frees its connection; without it the third POST waits
                    // for a free connection until it times out.
                    res.Close();
                }
                catch (WebException webEx)
                {
                    global::Logger.QBWCLogger.Instance.LogError(0, "WebException:: \n" + webEx, "CallTheService");
                    MM.ShowError("WebException:\r\n" + webEx.Message, MM.Buttons.OK, MM.Icons.Error);
                    resp = "";

                }
            }

            // Returns "" after a caught WebException or an unhandled verb, and otherwise the raw
            // reply text.
            return resp;



        }
        #endregion API invocations

        #region Serialize REST properties
        /// <summary>
        /// These property names match the registry value names and the QWCReader members used
        /// below, so a renamed property must also be renamed in those places.
        /// </summary>
        public string rest_getInteractiveURLURL { get => m_rest_getInteractiveURLURL; set => m_rest_getInteractiveURLURL = value; }
        public string rest_InteractiveRejectedURL { get => m_rest_InteractiveRejectedURL; set => m_rest_InteractiveRejectedURL = value; }
        public string rest_isInteractiveDoneURL { get => m_rest_isInteractiveDoneURL; set => m_rest_isInteractiveDoneURL = value; }
        public string rest_serverVersionURL { get => m_rest_serverVersionURL; set => m_rest_serverVersionURL = value; }
        public string rest_clientVersionURL { get => m_rest_clientVersionURL; set => m_rest_clientVersionURL = value; }
        public string rest_authenticateURL { get => m_rest_authenticateURL; set => m_rest_authenticateURL = value; }
        public string rest_connectionErrorURL { get => m_rest_connectionErrorURL; set => m_rest_connectionErrorURL = value; }
        public string rest_sendRequestXMLURL { get => m_rest_sendRequestXMLURL; set => m_rest_sendRequestXMLURL = value; }
        public string rest_receiveResponseXMLURL { get => m_rest_receiveResponseXMLURL; set => m_rest_receiveResponseXMLURL = value; }
        public string rest_getLastErrorURL { get => m_rest_getLastErrorURL; set => m_rest_getLastErrorURL = value; }
        public string rest_closeConnectionURL { get => m_rest_closeConnectionURL; set => m_rest_closeConnectionURL = value; }



        #endregion Serialize REST properties

        #region API invocation overrides

        /// <summary>
        /// Each override passes its arguments straight through to the matching rest_ method, adding
        /// nothing of its own.
        /// </summary>
        protected override string getInteractiveURL(string wcTicket, string sessionID)
        {
            return rest_getInteractiveURL(wcTicket, sessionID);
        }

        protected override string interactiveRejected(string wcTicket, string reason)
        {
            return rest_interactiveRejected(wcTicket, reason);
        }

        protected override string isInteractiveDone(string wcTicket)
        {
            return rest_isInteractiveDone(wcTicket); 
        }

        protected override string serverVersion()
        {
            return rest_serverVersion();
        }

        protected override string clientVersion(string productVersion)
        {
            return rest_clientVersion(productVersion);
        }

        protected override string[] authenticate(string UserName, string Password)
        {
            return rest_authenticate(UserName, Password);
        }

        protected override string connectionError(string wcTicket, string hresult, string connErrorMsg)
        {
            return rest_connectionError(wcTicket, hresult, connErrorMsg);
        }

        /// <summary>
        /// The base's parameter names differ from the wire names: cfn goes out as
        /// strCompanyFileName and qbNationality as Country.
        /// </summary>
        protected override string sendRequestXML(string wcTicket, string HCPResponseXML, string cfn, string qbNationality, int qbXMLMajorVers, int qbXMLMinorVers)
        {
            return rest_sendRequestXML(wcTicket, HCPResponseXML, cfn, qbNationality, qbXMLMajorVers, qbXMLMinorVers);
        }

        /// <summary>
        /// The int comes from parsing the first reply value, so the conversion rules of
        /// rest_receiveResponseXML apply here.
        /// </summary>
        protected override int receiveResponseXML(string wcTicket, string response, string hresult, string message)
        {
            return rest_receiveResponseXML(wcTicket, response, hresult, message);
        }

        protected override string getLastError(string wcTicket)
        {
            return rest_getLastError(wcTicket);
        }

        protected override string closeConnection(string wcTicket)
        {
            return rest_closeConnection(wcTicket);
        }

        #endregion API invocation overrides

        #region Serialization Methods

        // Overrides  

        public override void DeserializeFromRegistry(string appName)
        {
            // The base reads its own settings first. The REST URLs are then read from the key for
            // appName, using the same value names that SerializeToRegistry writes.
            base.DeserializeFromRegistry(appName);

            RegistryKey regKey = rm.getRegKey(appName);

            // REST properties                        
            m_rest_getInteractiveURLURL = rm.getValue(regKey, "rest_getInteractiveURLURL");
            m_rest_InteractiveRejectedURL = rm.getValue(regKey, "rest_InteractiveRejectedURL");
            m_rest_isInteractiveDoneURL = rm.getValue(regKey, "rest_isInteractiveDoneURL");
            m_rest_serverVersionURL = rm.getValue(regKey, "rest_serverVersionURL");
            m_rest_clientVersionURL = rm.getValue(regKey, "rest_clientVersionURL");
            m_rest_authenticateURL = rm.getValue(regKey, "rest_authenticateURL");
            m_rest_connectionErrorURL = rm.getValue(regKey, "rest_connectionErrorURL");
            m_rest_sendRequestXMLURL = rm.getValue(regKey, "rest_sendRequestXMLURL");
            m_rest_receiveResponseXMLURL = rm.getValue(regKey, "rest_receiveResponseXMLURL");
            m_rest_getLastErrorURL = rm.getValue(regKey, "rest_getLastErrorURL");
            m_rest_closeConnectionURL = rm.getValue(regKey, "rest_closeConnectionURL");
        }

        /// <summary>
        /// Copies all eleven URLs from the QWCReader after the base has taken its own values from
        /// it.
        /// </summary>
        public override void DeserializeFromQWC(QWCReader qwc)
        {
            base.DeserializeFromQWC(qwc);

            //REST properties
            m_rest_getInteractiveURLURL = qwc.rest_getInteractiveURLURL;
            m_rest_InteractiveRejectedURL = qwc.rest_InteractiveRejectedURL;
            m_rest_isInteractiveDoneURL = qwc.rest_isInteractiveDoneURL;
            m_rest_serverVersionURL = qwc.rest_serverVersionURL;
            m_rest_clientVersionURL = qwc.rest_clientVersionURL;
            m_rest_authenticateURL = qwc.rest_authenticateURL;
            m_rest_connectionErrorURL = qwc.rest_connectionErrorURL;
            m_rest_sendRequestXMLURL = qwc.rest_sendRequestXMLURL;
            m_rest_receiveResponseXMLURL = qwc.rest_receiveResponseXMLURL;
            m_rest_getLastErrorURL = qwc.rest_getLastErrorURL;
            m_rest_closeConnectionURL = qwc.rest_closeConnectionURL;


        }

        /// <summary>
        /// Writes under AppUniqueName and creates that key, with type "REST", when it is missing.
        /// The base writes its values first and the REST URLs follow. The finally block closes the
        /// key on every path, including both early returns of false.
        /// </summary>
        public override bool SerializeToRegistry(bool showStatus)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = rm.getRegKey(AppUniqueName);

                if (regKey == null)
                    regKey = rm.createRegKey(AppUniqueName, "REST");

                // When the base write fails, no REST value is written and false is returned; the
                // status text is shown only if showStatus is true.
                if (!base.SerializeToRegistry(showStatus))
                {
                    if (showStatus)
                    {
                        lblstatus("Error saving " + AppUniqueName + " to registry");
                    }
                    return false;

                }

                //REST properties

                rm.setValue(regKey, "rest_getInteractiveURLURL", m_rest_getInteractiveURLURL);
                rm.setValue(regKey, "rest_InteractiveRejectedURL", m_rest_InteractiveRejectedURL);
                rm.setValue(regKey, "rest_isInteractiveDoneURL", m_rest_isInteractiveDoneURL);
                rm.setValue(regKey, "rest_serverVersionURL", m_rest_serverVersionURL);
                rm.setValue(regKey, "rest_clientVersionURL", m_rest_clientVersionURL);
                rm.setValue(regKey, "rest_authenticateURL", m_rest_authenticateURL);
                rm.setValue(regKey, "rest_connectionErrorURL", m_rest_connectionErrorURL);
                rm.setValue(regKey, "rest_sendRequestXMLURL", m_rest_sendRequestXMLURL);
                rm.setValue(regKey, "rest_receiveResponseXMLURL", m_rest_receiveResponseXMLURL);
                rm.setValue(regKey, "rest_getLastErrorURL", m_rest_getLastErrorURL);
                rm.setValue(regKey, "rest_closeConnectionURL", m_rest_closeConnectionURL);


                // Reported only after all eleven values are set, so 100 marks the end of the save.
                ShowProgress(100, "Set REST parameters", showStatus);
            }
            catch (Exception ex)
            {
                // The same failure text goes to both loggers and to the status label, and false is
                // returned.
                global::Logger.QBWCLogger.Instance.LogError(0, "Error saving " + AppName + " to registry: " + ex.Message, "SerializeToRegistry");
                Logger.getLogger().log("Error saving " + AppName + " to registry: " + ex.Message);
                lblstatus("Error saving " + AppName + " to registry");
                return false;
            }
            finally
            {
                if (regKey != null) regKey.Close();
            }

            return true;

        }

        // Not used - was needed in MFC code
        protected override bool instantiateWebService()
        {
            return true;
        }

        #endregion Serialization Methods

    }
 
    /// <summary>
    /// Converts between a parameter string and XML: it builds a QBWCRestParams document from
    /// name=value pairs and reads the values out of an ArrayOfString reply.
    /// </summary>
    internal class RESTHelper
    {
        /// <summary>
        /// Splits on '&amp;' and cuts each pair at its first '='. The name becomes an element and
        /// the value its text, unchanged, so percent-encoding stays in the text.
        /// "ticket=abc&amp;reason=x" yields a QBWCRestParams root with a ticket child holding abc
        /// and a reason child holding x. A pair with no '=' (an empty string included) makes
        /// IndexOf return -1 and Substring throw.
        /// </summary>
        public string BuildXMLToPOST(string paramString)
        {
            string response = null;
            string[] paramNameValue = paramString.Split('&');

            XmlDocument xmlDocToPOST = new XmlDocument();
            XmlElement xmlNodeRoot = xmlDocToPOST.CreateElement("QBWCRestParams");
            xmlDocToPOST.AppendChild(xmlNodeRoot);

            // This one two-slot array is overwritten on each pass; its contents are copied into
            // the element before the next pair.
            string[] NameValue = new string[2];
            for (int i = 0; i < paramNameValue.Length; i++)
            {
                int position = paramNameValue[i].IndexOf("=");
                NameValue[0] = paramNameValue[i].Substring(0, position);
                NameValue[1] = paramNameValue[i].Substring(position + 1);
                XmlElement element = xmlDocToPOST.CreateElement(NameValue[0]);
                xmlNodeRoot.AppendChild(element);
                element.InnerText = NameValue[1];
            }
            response = xmlDocToPOST.OuterXml;
            return response;
        }

        /// <summary>
        /// Returns four slots filled in document order with the trimmed text of string and int
        /// elements; unused slots stay null. Matching uses LocalName, so namespace declarations on
        /// the reply do not matter. An ArrayOfString root with children " abc " and "1" gives
        /// ["abc", "1", null, null].
        /// </summary>
        public string[] ParseRestResponseXML(string resp)
        {
            StringReader reader = new StringReader(resp);
            XPathDocument doc = new XPathDocument(reader);
            //Create the XPathNavigator object.
            XPathNavigator nav = doc.CreateNavigator();
            string[] returnVal = new string[4];


            //Select the root element.
            if (nav != null)
            {
                // The navigator starts on the document root. Moving to its first child and
                // skipping comments lands on the top element.
                nav.MoveToFirstChild();
                while (nav.NodeType == XPathNodeType.Comment)
                    nav.MoveToNext();
            }

            bool hasNode = true;

            int i = 0;
            // An ArrayOfString element makes the loop descend into its children. The continue
            // skips MoveToNext so that the first child is examined; an empty ArrayOfString ends
            // the loop.
            while (hasNode)
            {
                while (nav.NodeType == XPathNodeType.Comment)
                    nav.MoveToNext();

                switch (nav.LocalName)
                {
                    case "ArrayOfString":
                        hasNode = nav.MoveToFirstChild();
                        continue;

                    // A reply whose top element is a bare string or int element is also captured
                    // here, so a single-value reply fills slot 0.
                    case "string":
                        returnVal[i] = nav.Value.Trim();
                        i++;
                        break;

                    case "int":
                        returnVal[i] = nav.Value.Trim();
                        i++;
                        break;

                    default:
                        break;

                }
                // Moves across siblings until none is left, which ends the loop; names other than
                // string and int are passed over.
                hasNode = nav.MoveToNext();

            }

            return returnVal;
        }

    }


    /// <summary>
    /// Replacement for default TextBox control, which supports two-way databindings for Text property (default TextBox 
    /// databinds Text property with TwoWay source setting, but doesn't update binding when modifying text manually).
    /// Supports long scrollable contents.
    /// </summary>
    public class RichTextExt : RichTextBox
    {
        /// <summary>
        /// Registered with OnTextChanged as its change callback. Setting Text rebuilds the
        /// document, but the shown code never writes text typed into the box back into Text.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(RichTextExt),
                new PropertyMetadata(
                    new PropertyChangedCallback(OnTextChanged)));

        public RichTextExt()
        {

        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Loads the new RTF into the document, then searches the raw Text (RTF markup included)
        /// for URLs. Each URL is located in the rendered text and wrapped in a Hyperlink. A match
        /// that does not appear in the rendered text yields no range and is skipped.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { 
            var source = d as RichTextExt;
            if (source == null)
                return;

            ReadText(source.Text, source.Document);

            // Needs http or https, a host with at least one dotted part and an optional path. The
            // path's last character may not be a period, comma or colon, so a URL ending a
            // sentence loses the trailing punctuation.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex
                (@"((http|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            foreach (System.Text.RegularExpressions.Match match in regex.Matches(source.Text))
            {

                // Each search starts at ContentStart. For a URL that occurs more than once, the
                // first occurrence is the one found.
                TextRange wordRange = FindWordFromPosition(source.Document.ContentStart, match.ToString());
                TextPointer start = null;
                TextPointer end = null;

                if (wordRange != null)
                {
                    start = wordRange.Start;
                    end = wordRange.End;
                }
                if (start != null && end != null)
                {
                    // A bad URI or a failed Hyperlink construction is swallowed, so one bad match
                    // does not stop the remaining links from being made.
                    try
                    {
                        Hyperlink hyperlink = new Hyperlink(start, end);
                        // The quote-to-space replacement matches the one made in
                        // FindWordFromPosition, so the link target agrees with the searched text.
                        hyperlink.NavigateUri = new Uri(match.ToString().Replace('\'', ' '));
                        hyperlink.Click += new RoutedEventHandler(OnUrlClick);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty text leaves the current document as it is. Any other text replaces the
        /// whole content, decoded from the system default code page as RTF.
        /// </summary>
        private static void ReadText(string text, FlowDocument inFlowDocument)
        {
            if (!string.IsNullOrEmpty(text))
            {
                TextRange range = new TextRange(inFlowDocument.ContentStart, inFlowDocument.ContentEnd);
                MemoryStream stream = new MemoryStream(System.Text.Encoding.Default.GetBytes(text));
                range.Load(stream, DataFormats.Rtf);
                stream.Close();
            }
        }

        /// <summary>
        /// Opens the link's URI through Process.Start. Marking the event handled stops it from
        /// routing further.
        /// </summary>
        private static void OnUrlClick(object sender, RoutedEventArgs e)
        {

            Hyperlink hyperLink = e.Source as Hyperlink;
            if (hyperLink != null)
            {
                System.Diagnostics.Process.Start(hyperLink.NavigateUri.ToString());
                e.Handled = true;
            }
        }

        /// <summary>
        /// To find the text of type Hyperlink in RichTextBox content.
        /// </summary>
        private static TextRange FindWordFromPosition(TextPointer position, string word)
        {
            // Steps forward through context positions and tests only text runs. The URL has to lie
            // wholly inside one run; one split by formatting is not found, and null is returned.
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string nextTextInRun = position.GetTextInRun(LogicalDirection.Forward);
                    int indexInRun = nextTextInRun.IndexOf(word.Replace('\'', ' '));

                    if (indexInRun >= 0)
                    {
                        // Inside a run each character counts as one symbol, so the offset of the
                        // URL's length ends right after its last character.
                        TextPointer start = position.GetPositionAtOffset(indexInRun);
                        TextPointer end = start.GetPositionAtOffset(word.Length);
                        return new TextRange(start, end);
                    }

                }

                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }

            return null;
        }
    }
}
