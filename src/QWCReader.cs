/*
 * Loads a QWC document without resolving external resources and checks that its root is QBWCXML.
 * It then copies each listed child element with non-empty trimmed text into Values, by name, and
 * folds the scheduler's minutes or seconds into one Interval in seconds. Last it enforces the
 * required elements, demanding AppURL only when no rest_ URL is present, and fills in
 * AppUniqueName from AppName. The properties read Values and give null for anything absent.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace QBWebConnector
{
    /// <summary>
    /// Reads a .QWC file: the description of a web application (root QBWCXML). A file that is
    /// missing or is not a valid QWC throws, with a message that says why.
    /// </summary>
    public class QWCReader
    {
        /// <summary>
        /// The REST endpoint elements: they are read into Values like the other names, and the
        /// presence of any one of them makes IsREST true.
        /// </summary>
        public static readonly string[] RestURLs =
        {
            "rest_getInteractiveURLURL", "rest_InteractiveRejectedURL", "rest_isInteractiveDoneURL",
            "rest_serverVersionURL", "rest_clientVersionURL", "rest_authenticateURL", "rest_connectionErrorURL",
            "rest_sendRequestXMLURL", "rest_receiveResponseXMLURL", "rest_getLastErrorURL", "rest_closeConnectionURL"
        };

        /// <summary>
        /// The other child elements copied into Values; an element named neither here nor in
        /// RestURLs is ignored.
        /// </summary>
        private static readonly string[] Names =
        {
            "AppName", "AppID", "AppURL", "AppDescription", "AppSupport", "UserName", "OwnerID", "FileID",
            "QBType", "IsReadOnly", "Notify", "PersonalDataPref", "UnattendedModePref", "AuthFlags", "CertURL",
            "AppDisplayName", "AppUniqueName", "Style"
        };

        /// <summary>
        /// The elements read, by name; Interval holds the scheduler's interval in seconds.
        /// </summary>
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public QWCReader(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities named in the file are not fetched while
            // it loads.
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileName);
            }
            catch (Exception e)
            {
                // Any load failure, a missing file or malformed XML alike, becomes a
                // FormatException whose text names the file; the original error stays as the inner
                // exception.
                throw new FormatException("The file '" + fileName + "' could not be read as a QWC file: " + e.Message, e);
            }
            XmlElement root = doc.DocumentElement;
            if (root.Name != "QBWCXML")
                throw new FormatException("The file '" + fileName + "' is not a QWC file: its root element is not QBWCXML.");

            // Only the first direct child of the root with each name counts, and each name is read
            // once.
            foreach (string name in Names)
                Read(root, name);
            foreach (string name in RestURLs)
                Read(root, name);

            XmlElement scheduler = root["Scheduler"];
            if (scheduler != null)
            {
                // An absent element gives null and an empty one gives empty text; the next line
                // treats both as not given.
                string minutes = scheduler["RunEveryNMinutes"] == null ? null : scheduler["RunEveryNMinutes"].InnerText.Trim();
                string seconds = scheduler["RunEveryNSeconds"] == null ? null : scheduler["RunEveryNSeconds"].InnerText.Trim();
                // Seconds win over minutes: RunEveryNMinutes 5 alone gives 300, and with
                // RunEveryNSeconds 90 beside it the result is 90. Text that Convert cannot read as
                // a number throws FormatException.
                int interval = !string.IsNullOrEmpty(seconds) ? Convert.ToInt32(seconds) : !string.IsNullOrEmpty(minutes) ? Convert.ToInt32(minutes) * 60 : 0;
                // A zero or negative interval stores no Interval, so WebService does not set the
                // application to Auto-Run.
                if (interval > 0) Values["Interval"] = interval.ToString();
            }

            // Checked after reading, so an element that is present but blank counts as missing.
            foreach (string required in new[] { "AppName", "OwnerID", "FileID", "QBType", "UserName" })
            {
                if (!Values.ContainsKey(required))
                    throw new FormatException("The QWC file '" + fileName + "' has no " + required + ".");
            }
            // A REST service may omit AppURL; a SOAP service must have it.
            if (!IsREST && !Values.ContainsKey("AppURL"))
                throw new FormatException("The QWC file '" + fileName + "' has no AppURL.");
            // After construction AppUniqueName always has a value: the AppName when the file gives
            // none.
            if (!Values.ContainsKey("AppUniqueName"))
                Values["AppUniqueName"] = Values["AppName"];
        }

        private void Read(XmlElement root, string name)
        {
            // Whitespace-only text counts as absent, the same as a missing element.
            XmlElement e = root[name];
            if (e != null && e.InnerText.Trim() != "")
                Values[name] = e.InnerText.Trim();
        }

        private string Get(string name)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// A QWC with rest_*URL elements describes a REST service.
        /// </summary>
        public bool IsREST
        {
            // Computed from Values on each read, so it reflects only the rest_ elements that had
            // text.
            get { return Array.Exists(RestURLs, n => Values.ContainsKey(n)); }
        }

        public string AppName { get { return Get("AppName"); } }
        public string AppUniqueName { get { return Get("AppUniqueName"); } }
        public string AppURL { get { return Get("AppURL"); } }
        public string AppDescription { get { return Get("AppDescription"); } }
        public string AppSupport { get { return Get("AppSupport"); } }

        public string rest_getInteractiveURLURL { get { return Get("rest_getInteractiveURLURL"); } }
        public string rest_InteractiveRejectedURL { get { return Get("rest_InteractiveRejectedURL"); } }
        public string rest_isInteractiveDoneURL { get { return Get("rest_isInteractiveDoneURL"); } }
        public string rest_serverVersionURL { get { return Get("rest_serverVersionURL"); } }
        public string rest_clientVersionURL { get { return Get("rest_clientVersionURL"); } }
        public string rest_authenticateURL { get { return Get("rest_authenticateURL"); } }
        public string rest_connectionErrorURL { get { return Get("rest_connectionErrorURL"); } }
        public string rest_sendRequestXMLURL { get { return Get("rest_sendRequestXMLURL"); } }
        public string rest_receiveResponseXMLURL { get { return Get("rest_receiveResponseXMLURL"); } }
        public string rest_getLastErrorURL { get { return Get("rest_getLastErrorURL"); } }
        public string rest_closeConnectionURL { get { return Get("rest_closeConnectionURL"); } }
    }
}
