// STAND-IN for the accounting program behind its request processors (an outside program that
// cannot be had here). Not the real program: a company file is a small XML document
//   <CompanyFile><CompanyName/><DataExtDef OwnerID Name Type/>...<DataExt OwnerID Name Value/>...</CompanyFile>
// and requests are answered from it. Settings (environment variables):
//   QBWC_STUB_OPEN_COMPANY       the company file "open now" (used for an empty path)
//   QBWC_STUB_QBXML_VERSIONS     qbXML versions served, comma separated (default 1.0,...,13.0)
//   QBWC_STUB_QBPOSXML_VERSIONS  qbposXML versions served (default 1.0,2.0,3.0)
//   QBWC_STUB_COUNTRY            the program's country edition (default US)
//   QBWC_STUB_POS_SERVERS        the servers document the point-of-sale processor returns
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Interop.QBXMLRP2
{
    internal static class CompanyFileStore
    {
        private static readonly object sync = new object();

        public static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static string[] Versions(string setting, string defaultValue)
        {
            return Setting(setting, defaultValue).Split(',').Select(v => v.Trim()).Where(v => v != "").ToArray();
        }

        /// <summary>
        /// The path of the company file a session opens; fails as the real program does when
        /// there is none.
        /// </summary>
        public static string Open(string path)
        {
            if (string.IsNullOrEmpty(path)) path = Setting("QBWC_STUB_OPEN_COMPANY", "");
            if (path == "" || !System.IO.File.Exists(path))
            {
                throw new COMException("Could not open the company file \"" + path + "\": it does not exist or no company file is open.", unchecked((int)0x80040408));
            }
            return path;
        }

        /// <summary>
        /// Answers each request element of the envelope with its response element.
        /// </summary>
        public static string ProcessRequest(string path, string requestXML, string country, string[] versions)
        {
            lock (sync)
            {
                XmlDocument company = new XmlDocument();
                company.Load(path);
                XmlDocument rq = new XmlDocument();
                rq.XmlResolver = null;
                rq.LoadXml(requestXML);

                bool pos = rq.DocumentElement.Name == "QBPOSXML";
                XmlDocument rs = new XmlDocument();
                rs.AppendChild(rs.CreateXmlDeclaration("1.0", null, null));
                XmlElement root = rs.CreateElement(pos ? "QBPOSXML" : "QBXML");
                rs.AppendChild(root);
                XmlElement msgs = rs.CreateElement(pos ? "QBPOSXMLMsgsRs" : "QBXMLMsgsRs");
                root.AppendChild(msgs);

                bool changed = false;
                XmlNode msgsRq = rq.DocumentElement.FirstChild;
                foreach (XmlNode node in msgsRq == null ? new XmlNode[0] : msgsRq.ChildNodes.Cast<XmlNode>().ToArray())
                {
                    XmlElement req = node as XmlElement;
                    if (req == null) continue;
                    string name = req.Name.EndsWith("Rq") ? req.Name.Substring(0, req.Name.Length - 2) : req.Name;
                    XmlElement res = rs.CreateElement(name + "Rs");
                    msgs.AppendChild(res);
                    if (req.HasAttribute("requestID")) res.SetAttribute("requestID", req.GetAttribute("requestID"));
                    int code = 0;
                    string message = "Status OK";
                    XmlElement body = req["DataExtDefAdd"] ?? req["DataExtAdd"] ?? req["DataExtMod"] ?? req["DataExtDel"] ?? req;
                    string owner = Text(body, "OwnerID"), extName = Text(body, "DataExtName");
                    XmlElement def = Find(company, "DataExtDef", owner, extName);
                    XmlElement ext = Find(company, "DataExt", owner, extName);
                    switch (req.Name)
                    {
                        case "HostQueryRq":
                            // The product name and version 33.0 are fixed in this stub, and the
                            // country and versions come from its settings, whereas the real
                            // program reports those of the product that is installed.
                            XmlElement host = Add(res, "HostRet", null);
                            Add(host, "ProductName", "Accounting program stand-in");
                            Add(host, "MajorVersion", "33");
                            Add(host, "MinorVersion", "0");
                            Add(host, "Country", country);
                            foreach (string v in versions) Add(host, "SupportedQBXMLVersion", (country == "US" ? "" : country) + v);
                            break;
                        case "CompanyQueryRq":
                            // The reply carries only the company name and the stored data
                            // extensions, whereas the real program's company query also returns
                            // the company's address and many other fields.
                            XmlElement ret = Add(res, "CompanyRet", null);
                            Add(ret, "CompanyName", Text(company.DocumentElement, "CompanyName"));
                            foreach (XmlElement e in company.DocumentElement.SelectNodes("DataExt"))
                            {
                                if (owner == null || !string.Equals(e.GetAttribute("OwnerID"), owner, StringComparison.OrdinalIgnoreCase)) continue;
                                XmlElement d = Add(ret, "DataExtRet", null);
                                Add(d, "OwnerID", e.GetAttribute("OwnerID"));
                                Add(d, "DataExtName", e.GetAttribute("Name"));
                                // Every value is reported as STR255TYPE in this stub, whatever
                                // type its definition holds, whereas the real program reports the
                                // definition's own type.
                                Add(d, "DataExtType", "STR255TYPE");
                                Add(d, "DataExtValue", e.GetAttribute("Value"));
                            }
                            break;
                        case "PreferencesQueryRq":
                            // The stub returns an empty PreferencesRet, unlike the real program,
                            // which fills it with the company file's preferences.
                            Add(res, "PreferencesRet", null);
                            break;
                        case "DataExtDefQueryRq":
                            int found = 0;
                            foreach (XmlElement e in company.DocumentElement.SelectNodes("DataExtDef"))
                            {
                                if (owner != null && !string.Equals(e.GetAttribute("OwnerID"), owner, StringComparison.OrdinalIgnoreCase)) continue;
                                found++;
                                XmlElement d = Add(res, "DataExtDefRet", null);
                                Add(d, "OwnerID", e.GetAttribute("OwnerID"));
                                Add(d, "DataExtName", e.GetAttribute("Name"));
                                Add(d, "DataExtType", e.GetAttribute("Type"));
                            }
                            if (found == 0) { code = 1; message = "A query request did not find a matching object."; }
                            break;
                        case "DataExtDefAddRq":
                            if (def != null) { code = 3100; message = "The name \"" + extName + "\" is already in use."; break; }
                            def = Store(company, "DataExtDef", owner, extName);
                            def.SetAttribute("Type", Text(body, "DataExtType"));
                            XmlElement defRet = Add(res, "DataExtDefRet", null);
                            Add(defRet, "OwnerID", owner);
                            Add(defRet, "DataExtName", extName);
                            changed = true;
                            break;
                        case "DataExtAddRq":
                            if (def == null) { code = 3120; message = "There is no data extension definition \"" + extName + "\" for this owner."; break; }
                            if (ext != null) { code = 3180; message = "The data extension \"" + extName + "\" already has a value."; break; }
                            Store(company, "DataExt", owner, extName).SetAttribute("Value", Text(body, "DataExtValue"));
                            changed = true;
                            break;
                        case "DataExtModRq":
                            if (ext == null) { code = 3120; message = "The data extension \"" + extName + "\" has no value to modify."; break; }
                            ext.SetAttribute("Value", Text(body, "DataExtValue"));
                            changed = true;
                            break;
                        case "DataExtDelRq":
                            if (ext == null) { code = 3120; message = "The data extension \"" + extName + "\" has no value to delete."; break; }
                            ext.ParentNode.RemoveChild(ext);
                            changed = true;
                            break;
                    }
                    res.SetAttribute("statusCode", code.ToString());
                    res.SetAttribute("statusSeverity", code == 0 || code == 1 ? "Info" : "Error");
                    res.SetAttribute("statusMessage", message);
                    if (code > 1 && msgsRq.Attributes["onError"] != null && msgsRq.Attributes["onError"].Value == "stopOnError") break;
                }
                if (changed) company.Save(path);
                return rs.OuterXml;
            }
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlElement e = parent == null ? null : parent[name];
            return e == null ? null : e.InnerText;
        }

        private static XmlElement Add(XmlElement parent, string name, string text)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            if (text != null) e.InnerText = text;
            parent.AppendChild(e);
            return e;
        }

        private static XmlElement Find(XmlDocument company, string kind, string owner, string name)
        {
            foreach (XmlElement e in company.DocumentElement.SelectNodes(kind))
            {
                if (string.Equals(e.GetAttribute("OwnerID"), owner, StringComparison.OrdinalIgnoreCase) && e.GetAttribute("Name") == name) return e;
            }
            return null;
        }

        private static XmlElement Store(XmlDocument company, string kind, string owner, string name)
        {
            XmlElement e = company.CreateElement(kind);
            e.SetAttribute("OwnerID", owner);
            e.SetAttribute("Name", name);
            company.DocumentElement.AppendChild(e);
            return e;
        }
    }

    /// <summary>
    /// A request processor's open sessions: each ticket and the company file it opened.
    /// </summary>
    internal sealed class SessionTable
    {
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public string Begin(string companyFile)
        {
            string path = CompanyFileStore.Open(companyFile);
            string ticket = Guid.NewGuid().ToString("B");
            sessions[ticket] = path;
            return ticket;
        }

        public string Path(string ticket)
        {
            string path;
            if (ticket == null || !sessions.TryGetValue(ticket, out path))
                throw new COMException("The ticket does not name an open session.", unchecked((int)0x80040401));
            return path;
        }

        public void End(string ticket)
        {
            Path(ticket);
            sessions.Remove(ticket);
        }
    }
}
