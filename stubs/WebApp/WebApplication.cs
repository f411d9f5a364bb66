// STAND-IN for a web application the connector serves (the real ones are other companies' web
// sites). It serves the connector's eleven calls on a loopback port, over SOAP (document,
// document-wrapped and RPC, as the connector's three proxies send them) at /soap and over REST
// (GET and POST forms) at /rest/<call>, and computes its answers from what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace StubWebApp
{
    public class WebApplication : IDisposable
    {
        const string NS = "http://developer.intuit.com/";

        /// <summary>
        /// Signature of each call: its parameter names in order.
        /// </summary>
        static readonly Dictionary<string, string[]> Calls = new Dictionary<string, string[]>
        {
            { "serverVersion", new string[0] },
            { "clientVersion", new[] { "strVersion" } },
            { "authenticate", new[] { "strUserName", "strPassword" } },
            { "connectionError", new[] { "ticket", "hresult", "message" } },
            { "sendRequestXML", new[] { "ticket", "strHCPResponse", "strCompanyFileName", "qbXMLCountry", "qbXMLMajorVers", "qbXMLMinorVers" } },
            { "receiveResponseXML", new[] { "ticket", "response", "hresult", "message" } },
            { "getLastError", new[] { "ticket" } },
            { "closeConnection", new[] { "ticket" } },
            { "getInteractiveURL", new[] { "wcTicket", "sessionID" } },
            { "interactiveRejected", new[] { "wcTicket", "reason" } },
            { "isInteractiveDone", new[] { "wcTicket" } },
        };

        /// <summary>REST call names the connector uses for Country (sendRequestXML).</summary>
        static readonly Dictionary<string, string> RestNames = new Dictionary<string, string> { { "qbXMLCountry", "Country" } };

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        public string User = "user";
        public string Password = "secret";
        /// <summary>authenticate's [1]: "" (the open company file) or a company file path.</summary>
        public string CompanyFile = "";
        /// <summary>authenticate's [2] and [3] when set.</summary>
        public string SecondsToWait, MinInterval;
        /// <summary>clientVersion's answer ("", "W:...", "E:...", "O:...").</summary>
        public string ClientVersionAnswer = "";
        /// <summary>Ask for interactive mode instead of handing out requests.</summary>
        public bool Interactive;
        /// <summary>The qbXML requests handed out one by one.</summary>
        public readonly List<string> Requests = new List<string>();

        /// <summary>What the connector sent: each call's name and its arguments.</summary>
        public readonly List<KeyValuePair<string, Dictionary<string, string>>> Received = new List<KeyValuePair<string, Dictionary<string, string>>>();
        public readonly List<string> Responses = new List<string>();

        private readonly string ticket = Guid.NewGuid().ToString();
        private int next;
        private string lastError = "";
        private bool interactiveStarted;

        public WebApplication(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public int Port { get; private set; }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Write(context, "text/plain", e.ToString());
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            if (path.StartsWith("/rest/"))
            {
                string call = path.Substring(6);
                string query = context.Request.RawUrl, raw = context.Request.HttpMethod == "POST" ? body : query.Substring(query.IndexOf('?') + 1);
                object result = Answer(call, ParseParams(call, raw));
                string tag = result is string[] ? "ArrayOfString" : result is int ? "int" : "string";
                Write(context, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + tag + ">" + Literal(result) + "</" + tag + ">");
                return;
            }
            if (path == "/interactive")
            {
                Write(context, "text/html", "<html><body>Done.</body></html>");
                return;
            }
            SoapCall(context, body);
        }

        /// <summary>
        /// A form, "name=value&amp;name=value" with each name and value URL-encoded, as a web
        /// application reads it; names the call does not take are passed over.
        /// </summary>
        private static Dictionary<string, string> ParseParams(string call, string raw)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string pair in raw.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                string name = WebUtility.UrlDecode(pair.Substring(0, eq));
                foreach (string n in Calls[call])
                    if ((RestNames.ContainsKey(n) ? RestNames[n] : n) == name) args[n] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return args;
        }

        private void SoapCall(HttpListenerContext context, string body)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(body);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlNode soapBody = doc.SelectSingleNode("/soap:Envelope/soap:Body", ns);
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            XmlElement first = null;
            foreach (XmlNode n in soapBody.ChildNodes) if (n is XmlElement) { first = (XmlElement)n; break; }

            string call, style;
            XmlNode paramsParent;
            if (action == "")
            {
                style = "rpc"; call = first.LocalName; paramsParent = first;
            }
            else
            {
                call = action.Substring(action.LastIndexOf('/') + 1);
                bool wrapped = first != null && first.LocalName == call;
                style = wrapped ? "wrapped" : "bare";
                paramsParent = wrapped ? first : soapBody;
            }
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (XmlNode n in paramsParent.ChildNodes)
                if (n is XmlElement) args[n.LocalName] = n.InnerText;

            object result = Answer(call, args);
            string resultXml;
            if (style == "rpc")
            {
                string value = result is string[]
                    ? " xsi:type=\"soapenc:Array\" soapenc:arrayType=\"xsd:string[" + ((string[])result).Length + "]\">" +
                      string.Concat(Array.ConvertAll((string[])result, v => "<Item xsi:type=\"xsd:string\">" + SecurityElement.Escape(v) + "</Item>"))
                    : result is int ? " xsi:type=\"xsd:int\">" + result : " xsi:type=\"xsd:string\">" + SecurityElement.Escape((string)result);
                resultXml = "<q1:" + call + "Response xmlns:q1=\"" + NS + "\"><" + call + "Result" + value + "</" + call + "Result></q1:" + call + "Response>";
            }
            else
            {
                string element = "<" + call + "Result" + (style == "bare" ? " xmlns=\"" + NS + "\"" : "") + ">" + Literal(result) + "</" + call + "Result>";
                resultXml = style == "bare" ? element : "<" + call + "Response xmlns=\"" + NS + "\">" + element + "</" + call + "Response>";
            }
            string encoding = style == "rpc" ? " soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" : "";
            Write(context, "text/xml; charset=utf-8",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                "xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body" + encoding + ">" + resultXml + "</soap:Body></soap:Envelope>");
        }

        /// <summary>
        /// A result as literal XML content: a string array as string elements, other values as text.
        /// </summary>
        private static string Literal(object result)
        {
            return result is string[]
                ? string.Concat(Array.ConvertAll((string[])result, v => "<string>" + SecurityElement.Escape(v) + "</string>"))
                : result is int ? result.ToString() : SecurityElement.Escape((string)result);
        }

        private static void Write(HttpListenerContext context, string type, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = type;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The application's side of the session.
        /// </summary>
        private object Answer(string call, Dictionary<string, string> args)
        {
            lock (Received) Received.Add(new KeyValuePair<string, Dictionary<string, string>>(call, args));
            string Arg(string name) { string v; return args.TryGetValue(name, out v) ? v : ""; }
            switch (call)
            {
                case "serverVersion":
                    return "Stand-in web application 1.0";
                case "clientVersion":
                    return ClientVersionAnswer;
                case "authenticate":
                    List<string> auth = new List<string> { ticket };
                    if (Arg("strUserName") != User || Arg("strPassword") != Password) auth.Add("nvu");
                    else auth.Add(next >= Requests.Count && !Interactive ? "none" : CompanyFile);
                    if (SecondsToWait != null || MinInterval != null) auth.Add(SecondsToWait ?? "");
                    if (MinInterval != null) auth.Add(MinInterval);
                    return auth.ToArray();
                case "connectionError":
                    lastError = "The connector could not reach the accounting program: " + Arg("hresult") + " " + Arg("message");
                    return "done";
                case "sendRequestXML":
                    if (Arg("ticket") != ticket) { lastError = "Unknown ticket."; return ""; }
                    if (Interactive) { lastError = "Interactive mode"; return ""; }
                    return next < Requests.Count ? Requests[next] : "";
                case "receiveResponseXML":
                    if (Arg("ticket") != ticket) { lastError = "Unknown ticket."; return -1; }
                    Responses.Add(Arg("response"));
                    if (Arg("hresult") != "") { lastError = "The accounting program failed: " + Arg("message"); return -1; }
                    XmlDocument rs = new XmlDocument();
                    rs.LoadXml(Arg("response"));
                    foreach (XmlElement e in rs.SelectNodes("//*[@statusSeverity='Error']"))
                    {
                        lastError = "Request " + (next + 1) + " failed: " + e.GetAttribute("statusMessage");
                        return -1;
                    }
                    next++;
                    return next * 100 / Requests.Count;
                case "getLastError":
                    return lastError;
                case "closeConnection":
                    return "OK: " + Responses.Count + " of " + Requests.Count + " requests answered";
                case "getInteractiveURL":
                    interactiveStarted = true;
                    return "http://127.0.0.1:" + Port + "/interactive";
                case "interactiveRejected":
                    lastError = "Interactive mode rejected: " + Arg("reason");
                    return "";
                case "isInteractiveDone":
                    return interactiveStarted ? "Done" : "";
                default:
                    throw new ArgumentException("Unknown call " + call);
            }
        }
    }
}
