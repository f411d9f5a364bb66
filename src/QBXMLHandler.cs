/*
 * Builds qbXML and qbPOSXML request strings and reads the response strings that come back. The
 * abstract XMLHandler holds the shared builders: each one makes a fresh XmlDocument, calls
 * BuildRqEnvelope once to get the message-set element, and appends a single request with requestID
 * "1". QBXMLHandler and QBPOSXMLHandler supply the envelope and the combined host/company query.
 * The parsers load the response with XmlResolver set to null, find response elements by tag name,
 * and read status attributes or child values. No state is kept between calls; every method works
 * only on its arguments.
 */
using System;
using System.IO;
using System.Xml;
using Logger;
using System.Xml.XPath;

namespace QBWebConnector
{
    /// <summary>
    /// Shared request builders and response parsers. A subclass decides which envelope wraps the
    /// requests by overriding BuildRqEnvelope.
    /// </summary>
    public abstract class XMLHandler : IXMLHandler
    {
        /// <summary>
        /// Contract for subclasses: append the declaration, processing instruction and root into
        /// the empty document passed in, and return the element under which requests go. The
        /// builders below call it first, once per new document.
        /// </summary>
        protected abstract System.Xml.XmlElement BuildRqEnvelope(System.Xml.XmlDocument doc, string QBVer);
        /// <summary>
        /// Builds the first request of a session, with OwnerID going into a CompanyQueryRq. Returns
        /// null instead of throwing if building fails.
        /// </summary>
        public abstract string buildHCPRequestXML(string QBVer, string ownerID);   
        #region IXMLHandler implementation

        /// <summary>
        /// Sets the value of a company-level data extension owned by ownerID. Children go in the
        /// fixed order OwnerID, DataExtName, OtherDataExtType, DataExtValue, and swapping
        /// statements changes the emitted order. ownerID.ToString() throws NullReferenceException
        /// when ownerID is null.
        /// </summary>
        public virtual string BuildDataExtAddRqXML(string QBVer, string ownerID,
                                 string dextName, string dextValue)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);

            XmlElement dataExtAddRq = doc.CreateElement("DataExtAddRq");
            RqEnvelope.AppendChild(dataExtAddRq);
            // Every builder here emits one request per document, so the constant id "1" is enough
            // to pair the request with its response.
            dataExtAddRq.SetAttribute("requestID", "1");

            XmlElement dataExtadd = doc.CreateElement("DataExtAdd");
            dataExtAddRq.AppendChild(dataExtadd);

            XmlElement OwnerID = doc.CreateElement("OwnerID");
            dataExtadd.AppendChild(OwnerID).InnerText = ownerID.ToString();

            XmlElement DataExtName = doc.CreateElement("DataExtName");
            dataExtadd.AppendChild(DataExtName).InnerText = dextName;

            XmlElement OtherDataExtType = doc.CreateElement("OtherDataExtType");
            // "Company" makes the value attach to the company record rather than to a list or
            // transaction object.
            dataExtadd.AppendChild(OtherDataExtType).InnerText = "Company";

            XmlElement DataExtValue = doc.CreateElement("DataExtValue");
            dataExtadd.AppendChild(DataExtValue).InnerText = dextValue;

            return doc.OuterXml;
        }


        /// <summary>
        /// Defines a data extension named dextName of type STR255TYPE on the Company object, for
        /// ownerID. It is usually needed before BuildDataExtAddRqXML can set a value under that
        /// name.
        /// </summary>
        public virtual string BuildDataExtDefAddRqXML(string QBVer, string ownerID, string dextName)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);

            XmlElement dataExtDefAddRq = doc.CreateElement("DataExtDefAddRq");
            RqEnvelope.AppendChild(dataExtDefAddRq);
            dataExtDefAddRq.SetAttribute("requestID", "1");

            XmlElement dataExtDefAdd = doc.CreateElement("DataExtDefAdd");
            dataExtDefAddRq.AppendChild(dataExtDefAdd);

            XmlElement OwnerID = doc.CreateElement("OwnerID");
            dataExtDefAdd.AppendChild(OwnerID).InnerText = ownerID.ToString();

            XmlElement DataExtName = doc.CreateElement("DataExtName");
            dataExtDefAdd.AppendChild(DataExtName).InnerText = dextName;

            XmlElement DataExtType = doc.CreateElement("DataExtType");
            dataExtDefAdd.AppendChild(DataExtType).InnerText = "STR255TYPE";

            XmlElement AssignToObject = doc.CreateElement("AssignToObject");
            dataExtDefAdd.AppendChild(AssignToObject).InnerText = "Company";

            return doc.OuterXml;
        }

        /// <summary>
        /// Queries the data-extension definitions for one owner. The response goes to
        /// ParseDataExtDefQueryRsXMLGetStatusCode, ParseDataExtDefQueryRsXMLCheckOwnerID or
        /// ParseDataExtDefQueryRsXMLCheckForFileID.
        /// </summary>
        public virtual string BuildDataExtDefQueryRqXML(string QBVer, string ownerID)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);
            // SetAttribute replaces any onError value the envelope already set. With both shown
            // envelopes, the result is stopOnError either way.
            RqEnvelope.SetAttribute("onError", "stopOnError");

            XmlElement DataExtDefQueryRq = doc.CreateElement("DataExtDefQueryRq");
            RqEnvelope.AppendChild(DataExtDefQueryRq);
            DataExtDefQueryRq.SetAttribute("requestID", "1");

            XmlElement OwnerID = doc.CreateElement("OwnerID");
            DataExtDefQueryRq.AppendChild(OwnerID).InnerText = ownerID;

            return doc.OuterXml;

        }

        /// <summary>
        /// Deletes the company-level data extension for ownerID. The name is fixed to "FileID", so
        /// this method cannot target any other extension name.
        /// </summary>
        public virtual string BuildDataExtDelRqXML(string QBVer, string ownerID)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);

            XmlElement dataExtDelRq = doc.CreateElement("DataExtDelRq");
            RqEnvelope.AppendChild(dataExtDelRq);

            XmlElement dataExtdel = doc.CreateElement("DataExtDel");
            dataExtDelRq.AppendChild(dataExtdel);

            // Setting the attribute after the child was appended does not affect element order;
            // only the attribute lands on DataExtDelRq.
            dataExtDelRq.SetAttribute("requestID", "1");

            XmlElement OwnerID = doc.CreateElement("OwnerID");
            dataExtdel.AppendChild(OwnerID).InnerText = ownerID;

            XmlElement DataExtName = doc.CreateElement("DataExtName");
            dataExtdel.AppendChild(DataExtName).InnerText = "FileID";

            XmlElement OtherDataExtType = doc.CreateElement("OtherDataExtType");
            dataExtdel.AppendChild(OtherDataExtType).InnerText = "Company";

            return doc.OuterXml;
        }

        /// <summary>
        /// Same layout as BuildDataExtAddRqXML, but wrapped in DataExtModRq/DataExtMod, so it
        /// changes an existing value instead of adding one.
        /// </summary>
        public virtual string BuildDataExtModRqXML(string QBVer, string ownerID,
                                string dextName, string dextValue)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);

            XmlElement dataExtModRq = doc.CreateElement("DataExtModRq");
            RqEnvelope.AppendChild(dataExtModRq);

            dataExtModRq.SetAttribute("requestID", "1");


            XmlElement dataExtMod = doc.CreateElement("DataExtMod");
            dataExtModRq.AppendChild(dataExtMod);

            XmlElement OwnerID = doc.CreateElement("OwnerID");
            dataExtMod.AppendChild(OwnerID).InnerText = ownerID.ToString();

            XmlElement DataExtName = doc.CreateElement("DataExtName");
            dataExtMod.AppendChild(DataExtName).InnerText = dextName;

            XmlElement OtherDataExtType = doc.CreateElement("OtherDataExtType");
            dataExtMod.AppendChild(OtherDataExtType).InnerText = "Company";

            XmlElement DataExtValue = doc.CreateElement("DataExtValue");
            dataExtMod.AppendChild(DataExtValue).InnerText = dextValue;

            return doc.OuterXml;
        }

        /// <summary>
        /// Company query carrying OwnerID, so the CompanyRet in the response can hold DataExtRet
        /// entries for that owner. ParseCompanyQueryRsXMLGetDExt reads those entries.
        /// </summary>
        public virtual string BuildCompanyQueryRqXML(string QBVer, string ownerID)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);
            RqEnvelope.SetAttribute("onError", "stopOnError");

            XmlElement CQRq = doc.CreateElement("CompanyQueryRq");
            RqEnvelope.AppendChild(CQRq);
            CQRq.SetAttribute("requestID", "1");

            XmlElement OwnerID = doc.CreateElement("OwnerID");
            CQRq.AppendChild(OwnerID).InnerText = ownerID;

            return doc.OuterXml;
        }

        /// <summary>
        /// request is used directly as the element name, for example "CustomerQueryRq". An invalid
        /// XML name makes CreateElement throw. No requestID is set, and ParseRsForCount reads the
        /// matching response.
        /// </summary>
        public virtual string BuildDataCountQuery(string QBVer, string request)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement RqEnvelope = BuildRqEnvelope(doc, QBVer);

            XmlElement IR = doc.CreateElement(request);
            // MetaDataOnly asks for a response that carries the retCount attribute without the
            // records themselves.
            IR.SetAttribute("metaData", "MetaDataOnly");

            RqEnvelope.AppendChild(IR);

            return doc.OuterXml;
        }

        /// <summary>
        /// Returns the retCount attribute from the response to BuildDataCountQuery, or -1 on any
        /// failure. A failure includes malformed XML, no matching element (Item(0) is null), a
        /// missing attribute or a non-integer value; each one is logged before -1 is returned.
        /// </summary>
        public virtual int ParseRsForCount(string xml, string request)
        {
            int count = -1;
            try
            {
                System.Xml.XmlNodeList nodeList = null;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, external resources referenced by the response text are not
                // loaded during LoadXml.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // Derives the response tag from the request tag: "CustomerQueryRq" becomes
                // "CustomerQueryRs". Replace changes every "Rq" in the string, not just the
                // suffix.
                string res = request.Replace("Rq", "Rs");
                nodeList = doc.GetElementsByTagName(res);

                // Only the first matching element is read; any further ones are ignored.
                XmlAttributeCollection attributeCollection = nodeList.Item(0).Attributes;
                XmlNode statusCodeAttrib = attributeCollection.GetNamedItem("retCount");
                count = Convert.ToInt32(statusCodeAttrib.Value);

            }
            catch (Exception ex)
            {
                QBWCLogger.Instance.LogError("Error ParseRsForCount : \n" + ex);
                Logger.getLogger().log("XMLHandler.ParseRsForCount()", "Error encountered: " + ex.Message);
                count = -1;
            }
            return count;
        }

        /// <summary>
        /// Reads the statusCode, statusSeverity and statusMessage attributes of the element named
        /// tagname. It returns -1 and leaves both ref strings unchanged unless exactly one such
        /// element exists, so zero or duplicate elements give -1. Unlike ParseRsForCount, it does
        /// not catch anything: bad XML, a missing attribute (GetNamedItem returns null) or a
        /// non-integer code throws to the caller.
        /// </summary>
        protected virtual int ParseRsForStatus(string xml, string tagname, ref string statusSeverity,
                                 ref string statusMessage)
        {
            int statusCode = -1;

            System.Xml.XmlNodeList nodeList = null;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            nodeList = doc.GetElementsByTagName(tagname);

            if (nodeList.Count == 1)
            {
                XmlAttributeCollection attributeCollection = nodeList.Item(0).Attributes;
                XmlNode statusCodeAttrib = attributeCollection.GetNamedItem("statusCode");
                statusCode = Convert.ToInt32(statusCodeAttrib.Value);

                XmlNode statusSeverityAttrib = attributeCollection.GetNamedItem("statusSeverity");
                statusSeverity = statusSeverityAttrib.Value;

                XmlNode statusMessageAttrib = attributeCollection.GetNamedItem("statusMessage");
                statusMessage = statusMessageAttrib.Value;
            }
            return statusCode;
        }

        /// <summary>
        /// Status of the response to BuildDataExtAddRqXML. The ParseRsForStatus rules hold,
        /// including -1 when DataExtAddRs is missing or repeated.
        /// </summary>
        public virtual int ParseDataExtAddRsXMLGetStatusCode(string xml, ref string statusSeverity,
                                            ref string statusMessage)
        {
            return ParseRsForStatus(xml, "DataExtAddRs", ref statusSeverity, ref statusMessage);
        }

        /// <summary>
        /// Status of the response to BuildDataExtModRqXML, read from its single DataExtModRs
        /// element.
        /// </summary>
        public virtual int ParseDataExtModRsXMLGetStatusCode(string xml, ref string statusSeverity,
                                            ref string statusMessage)
        {
            return ParseRsForStatus(xml, "DataExtModRs", ref statusSeverity, ref statusMessage);
        }

        /// <summary>
        /// Status of the response to BuildDataExtDefAddRqXML, read from its single DataExtDefAddRs
        /// element.
        /// </summary>
        public virtual int ParseDataExtDefAddRsXMLGetStatusCode(string xml, ref string statusSeverity,
                                            ref string statusMessage)
        {
            return ParseRsForStatus(xml, "DataExtDefAddRs", ref statusSeverity, ref statusMessage);
        }


        /// <summary>
        /// Returns true only if the first child of the first DataExtDefQueryRs is a DataExtDefRet
        /// whose OwnerID equals ownerID, ignoring case. Later DataExtDefRet entries are never
        /// checked. No DataExtDefQueryRs element makes Item(0) null, which throws
        /// NullReferenceException, and a null ownerID throws once an OwnerID child is reached.
        /// </summary>
        public virtual bool ParseDataExtDefQueryRsXMLCheckOwnerID(string xml, string ownerID)
        {
            XmlNodeList nodeList = null;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            nodeList = doc.GetElementsByTagName("DataExtDefQueryRs");

            System.Xml.XmlNodeList dextDefnodeList = nodeList.Item(0).ChildNodes;

            if (dextDefnodeList.Count >= 1)
            {
                // If the first child is anything other than DataExtDefRet, the method returns
                // false without looking at later children.
                if (dextDefnodeList.Item(0).Name.Equals("DataExtDefRet") == true)
                {
                    System.Xml.XmlNodeList childnodelist = dextDefnodeList.Item(0).ChildNodes;

                    string lname = null;
                    foreach (System.Xml.XmlNode thisChildNode in childnodelist)
                    {
                        // Child names are upper-cased and trimmed before the comparison, so only
                        // the node value comparison below depends on ownerID's case.
                        lname = thisChildNode.Name.ToUpper().Trim();
                        if (lname.Equals("OWNERID") == true)
                        {
                            string value = thisChildNode.InnerText;
                            if (value.ToUpper().Equals(ownerID.ToUpper()) == true)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Walks the CompanyQueryRs response with an XPathNavigator and returns the trimmed
        /// DataExtValue of the extension whose OwnerID matches ownerID (trimmed, ignoring case) and
        /// whose DataExtName equals DExtName exactly. It returns null when none is found. Container
        /// elements are entered through their first child; any other node is skipped by moving to
        /// its next sibling. The loop ends as soon as a move fails. Since the walk climbs back up
        /// only from a non-matching OwnerID, it stops at the end of the first sibling list it runs
        /// through.
        /// </summary>
        public virtual string ParseCompanyQueryRsXMLGetDExt(string xml, string ownerID, string DExtName)
        {
            string value = null;

            StringReader sr = new StringReader(xml);
            XmlReaderSettings settings = new XmlReaderSettings();
            // A DTD in the input is parsed rather than rejected. With the resolver set to null,
            // external references it names are not fetched.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            XPathDocument xdoc = new XPathDocument(XmlReader.Create(sr, settings));
            XPathNavigator nav = xdoc.CreateNavigator();
            if (nav != null)
            {
                // Moves from the root to its first child. A leading processing instruction falls
                // to the default case and is stepped over to reach the root element.
                nav.MoveToFirstChild();
            }
            bool moved = true;
            while (moved)
            {
                switch (nav.LocalName)
                {
                    // Each container case descends into the first child, so the walk goes QBXML or
                    // QBPOSXML, then the messages element, then CompanyQueryRs, CompanyRet and
                    // DataExtRet.
                    case "QBXML":
                        moved = nav.MoveToFirstChild();
                        continue;
                    case"QBPOSXML":
                        moved = nav.MoveToFirstChild();
                        continue;
                    case "QBPOSXMLMsgsRs":
                        moved = nav.MoveToFirstChild();
                        continue;
                    case "QBXMLMsgsRs":
                        moved = nav.MoveToFirstChild();
                        continue;
                    case "CompanyQueryRs":
                        moved = nav.MoveToFirstChild();
                        continue;
                    case "CompanyRet":
                        moved = nav.MoveToFirstChild();
                        continue;
                    case "DataExtRet":
                        moved = nav.MoveToFirstChild();
                        continue;
                    // Matching is positional: it assumes the siblings after OwnerID are
                    // DataExtName, then one more, then the value. For OwnerID X, DataExtName
                    // FileID, DataExtType STR255TYPE, DataExtValue abc, the moves land on FileID,
                    // STR255TYPE and then abc, so "abc" is returned.
                    case "OwnerID":
                        if (nav.Value.Trim().ToUpper() == ownerID.Trim().ToUpper())
                        {
                            nav.MoveToNext();
                            // Unlike the OwnerID check, this comparison is exact and
                            // case-sensitive.
                            if (nav.Value.Equals(DExtName))
                            {
                                nav.MoveToNext();
                                nav.MoveToNext();
                                value = nav.Value.Trim();
                                // After a match, the walk goes on only among the remaining
                                // siblings inside this DataExtRet. When DataExtValue is the last
                                // child, this move fails and the loop ends with value set.
                                moved = nav.MoveToNext();
                                continue;
                            }
                        }
                        // When there is no match, the walk returns to the DataExtRet and goes to
                        // its next sibling, which is normally the next DataExtRet. If there is
                        // none, the move fails and the walk ends. The result of MoveToParent is
                        // overwritten and never checked.
                        moved = nav.MoveToParent();
                        moved = nav.MoveToNext();
                        continue;
                    default:
                        moved = nav.MoveToNext();
                        continue;
                }
            }
            return value;
        }

        /// <summary>
        /// Status of the response to BuildDataExtDefQueryRqXML, read from its single
        /// DataExtDefQueryRs element.
        /// </summary>
        public virtual int ParseDataExtDefQueryRsXMLGetStatusCode(string xml, ref string statusSeverity,
                               ref string statusMessage)
        {
            return ParseRsForStatus(xml, "DataExtDefQueryRs", ref statusSeverity, ref statusMessage);
        }


        /// <summary>
        /// Returns true if any child of the first DataExtDefQueryRs has a DataExtName child whose
        /// text is "FileID" in any case. The owner is ignored. All children are scanned only when
        /// the first one is a DataExtDefRet; later children are scanned without checking their own
        /// names. No DataExtDefQueryRs element throws NullReferenceException at Item(0).
        /// </summary>
        public virtual bool ParseDataExtDefQueryRsXMLCheckForFileID(string xml)
        {
            XmlNodeList nodeList = null;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            nodeList = doc.GetElementsByTagName("DataExtDefQueryRs");

            System.Xml.XmlNodeList dextDefnodeList = nodeList.Item(0).ChildNodes;

            if (dextDefnodeList.Count >= 1)
            {
                if (dextDefnodeList.Item(0).Name.Equals("DataExtDefRet") == true)
                {
                    for (int n = 0; n < dextDefnodeList.Count; n++)
                    {
                        System.Xml.XmlNodeList childnodelist = dextDefnodeList.Item(n).ChildNodes;

                        string lname = null;
                        foreach (System.Xml.XmlNode thisChildNode in childnodelist)
                        {
                            lname = thisChildNode.Name.ToUpper().Trim();
                            if (lname.ToUpper().Equals("DATAEXTNAME") == true)
                            {
                                string value = thisChildNode.InnerText;
                                if (value.ToUpper().Equals("FILEID") == true)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Status of the response to BuildDataExtDelRqXML, read from its single DataExtDelRs
        /// element.
        /// </summary>
        public virtual int ParseDataExtDelRsXMLGetStatusCode(string xml, ref string statusSeverity,
                                            ref string statusMessage)
        {
            return ParseRsForStatus(xml, "DataExtDelRs", ref statusSeverity, ref statusMessage);
        }


        /// <summary>
        /// Writes the MajorVersion and MinorVersion text of the single HostRet under HostQueryRs
        /// into qbXMLVers[0] and qbXMLVers[1]. The array must already exist with at least two
        /// slots, and a missing version element leaves its slot unchanged. For input MajorVersion
        /// 13 and MinorVersion 0, the array becomes {13, 0}. Any exception sets both slots to 0 and
        /// is logged; with an array shorter than two, the writes in the catch throw again.
        /// </summary>
        public virtual void processHCPResponseXML(string HCPResponseXML, ref int[] qbXMLVers)
        {
            string versionStr = null;
            try
            {
                // The code starts at 0, so a response with no HostQueryRs still enters the branch
                // below. Item(0) then returns null and the resulting exception leads to the catch,
                // which zeroes both slots.
                int statusCode = 0;
                System.Xml.XmlNodeList nodeList = null;

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(HCPResponseXML);
                nodeList = doc.GetElementsByTagName("HostQueryRs");

                if (nodeList.Count == 1)
                {
                    XmlAttributeCollection attributeCollection = nodeList.Item(0).Attributes;

                    XmlNode statusCodeAttrib = attributeCollection.GetNamedItem("statusCode");
                    statusCode = Convert.ToInt32(statusCodeAttrib.Value);

                    XmlNode statusSeverityAttrib = attributeCollection.GetNamedItem("statusSeverity");
                    // Severity and message are read only into locals and are not returned. A
                    // missing attribute still throws here, because Value is read on a null node.
                    string statusSeverity = statusSeverityAttrib.Value;

                    XmlNode statusMessageAttrib = attributeCollection.GetNamedItem("statusMessage");
                    string statusMessage = statusMessageAttrib.Value;
                }

                if (statusCode == 0)
                {
                    System.Xml.XmlNodeList hostRetnodeList = nodeList.Item(0).ChildNodes;

                    if (hostRetnodeList.Count == 1)
                    {
                        // Versions are read only when HostQueryRs has exactly one child and it is
                        // HostRet.
                        if (hostRetnodeList.Item(0).Name.Equals("HostRet") == true)
                        {
                            System.Xml.XmlNodeList childnodelist = hostRetnodeList.Item(0).ChildNodes;
                            foreach (System.Xml.XmlNode thisChildNode in childnodelist)
                            {
                                if (thisChildNode.Name.Equals("MajorVersion"))
                                {
                                    versionStr = thisChildNode.InnerText;
                                    qbXMLVers[0] = Convert.ToInt32(versionStr);
                                }
                                else if (thisChildNode.Name.Equals("MinorVersion"))
                                {
                                    versionStr = thisChildNode.InnerText;
                                    qbXMLVers[1] = Convert.ToInt32(versionStr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception hcpex)
            {
                qbXMLVers[0] = 0;
                qbXMLVers[1] = 0;
                QBWCLogger.Instance.LogError("XMLHandler.processHCPResponseXML(), unable to get QBMajorVersion",
                                                "Error encountered: " + hcpex);
                Logger.getLogger().log("XMLHandler.processHCPResponseXML(), unable to get QBMajorVersion",
                                        "Error encountered: " + hcpex.Message);
            }
        }

        /// <summary>
        /// Parses the response to buildHCPRequestXML. It returns the first CompanyName under the
        /// single CompanyRet of CompanyQueryRs, and replaces qbXMLVers with the versions read from
        /// HostRet's SupportedQBXMLVersion. Every exception is swallowed by the empty catch. In
        /// that case the method returns whatever company name was already found, and qbXMLVers
        /// keeps its old value unless the assignment near the end has already run.
        /// </summary>
        public virtual string processHCPResponseXML(string HCPResponseXML, string qbNationality, 
            ref int[] qbXMLVers)
        {
            string companyName = null;
            try
            {
                int statusCode = 0;
                System.Xml.XmlNodeList nodeList = null;

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(HCPResponseXML);
                nodeList = doc.GetElementsByTagName("CompanyQueryRs");

                // When CompanyQueryRs is missing or repeated, statusCode stays 0, so the next
                // branch runs and Item(0) on an empty list throws. The empty catch then returns
                // null.
                if (nodeList.Count == 1)
                {
                    XmlAttributeCollection attributeCollection = nodeList.Item(0).Attributes;

                    XmlNode statusCodeAttrib = attributeCollection.GetNamedItem("statusCode");
                    statusCode = Convert.ToInt32(statusCodeAttrib.Value);

                    XmlNode statusSeverityAttrib = attributeCollection.GetNamedItem("statusSeverity");
                    string statusSeverity = statusSeverityAttrib.Value;

                    XmlNode statusMessageAttrib = attributeCollection.GetNamedItem("statusMessage");
                    string statusMessage = statusMessageAttrib.Value;
                }

                if (statusCode == 0)
                {
                    System.Xml.XmlNodeList CompanyRetnodeList = nodeList.Item(0).ChildNodes;

                    //we are expecting only one response for this request
                    if (CompanyRetnodeList.Count == 1)
                    {
                        if (CompanyRetnodeList.Item(0).Name.Equals("CompanyRet") == true)
                        {

                            System.Xml.XmlNodeList childnodelist = CompanyRetnodeList.Item(0).ChildNodes;
                            foreach (System.Xml.XmlNode thisChildNode in childnodelist)
                            {
                                if (thisChildNode.Name.Equals("CompanyName") == true)
                                {
                                    companyName = thisChildNode.InnerText;
                                    break;
                                }
                            }
                        }
                    }
                }
                // statusCode is reused here. If HostQueryRs is missing, the CompanyQueryRs status
                // stays in effect; when that status is 0, Item(0) below is null and the exception
                // ends the method with the company name already found. A response to the POS
                // builder, which sends no HostQueryRq, takes this path.
                nodeList = doc.GetElementsByTagName("HostQueryRs");
                if (nodeList.Count == 1)
                {
                    XmlAttributeCollection attributeCollection = nodeList.Item(0).Attributes;

                    XmlNode statusCodeAttrib = attributeCollection.GetNamedItem("statusCode");
                    statusCode = Convert.ToInt32(statusCodeAttrib.Value);

                    XmlNode statusSeverityAttrib = attributeCollection.GetNamedItem("statusSeverity");
                    string statusSeverity = statusSeverityAttrib.Value;

                    XmlNode statusMessageAttrib = attributeCollection.GetNamedItem("statusMessage");
                    string statusMessage = statusMessageAttrib.Value;
                }

                string qbXMLver = null;

                if (statusCode == 0)
                {
                    System.Xml.XmlNodeList hostRetnodeList = nodeList.Item(0).ChildNodes;

                    if (hostRetnodeList.Count == 1)
                    {
                        if (hostRetnodeList.Item(0).Name.Equals("HostRet") == true)
                        {

                            System.Xml.XmlNodeList childnodelist = hostRetnodeList.Item(0).ChildNodes;
                            // There is no break, so when several SupportedQBXMLVersion elements
                            // appear, the last one read wins.
                            foreach (System.Xml.XmlNode thisChildNode in childnodelist)
                            {
                                if (thisChildNode.Name.Equals("SupportedQBXMLVersion") == true)
                                {
                                    qbXMLver = thisChildNode.InnerText;
                                }
                            }
                        }
                    }

                    // US leaves the string as it is. CA, UK and AU drop the first two characters,
                    // so an input such as "CA3.0" becomes "3.0". Any other value is passed on
                    // unchanged. A null qbNationality, or a missing version string with a non-US
                    // nationality, throws and is swallowed.
                    if (qbNationality.ToUpper().Trim().Equals("US"))
                    {
                        //do nothing
                    }
                    else if (qbNationality.ToUpper().Trim().Equals("CA"))
                    {
                        qbXMLver = qbXMLver.Substring(2);
                    }
                    else if (qbNationality.ToUpper().Trim().Equals("UK"))
                    {
                        qbXMLver = qbXMLver.Substring(2);
                    }
                    else if (qbNationality.ToUpper().Trim().Equals("AU"))
                    {
                        qbXMLver = qbXMLver.Substring(2);
                    }
                    // This replaces the caller's array with a new two-slot array. It runs only
                    // when the HostQueryRs status is 0 and nothing above threw.
                    qbXMLVers = extractQBXMLVers(qbXMLver);
                }
            }
            catch
            {
            }

            return companyName;
        }

        /// <summary>
        /// Turns a dotted version string into {major, minor}: "13.0" gives {13, 0}. Parts are
        /// converted one at a time, so a failure keeps the parts already parsed: "13" gives {13, 0}
        /// once index 1 is out of range, and "abc" gives {0, 0}. Null input gives {0, 0} after
        /// Split throws. Every failure is logged, and the array is returned either way.
        /// </summary>
        private int[] extractQBXMLVers(string verString)
        {
            int[] qbXMLver = new int[2];
            try
            {
                string[] retStr = verString.Split('.');
                for (int i = 0; i < qbXMLver.Length; i++)
                {
                    if (retStr[i] == null)
                    {
                        qbXMLver[i] = 0;
                    }
                    else
                    {
                        qbXMLver[i] = Convert.ToInt32(retStr[i]);
                    }

                    if (i == 2)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                QBWCLogger.Instance.LogError("XMLHandler.extractQBXMLVers()",
                                    "Error encountered: " + ex);
                Logger.getLogger().log("XMLHandler.extractQBXMLVers()", 
                                        "Error encountered: " + ex.Message);
            }
            return qbXMLver;
        }

        /// <summary>
        /// Only QBPOSXMLHandler overrides this; calling it on any other handler always throws.
        /// </summary>
        public virtual string[] ParseServersXML(string serversXML)
        {
            throw new Exception("No generic implementation.");
        }

        #endregion
    }//eof class def

    /// <summary>
    /// qbXML flavour: requests go under QBXML/QBXMLMsgsRq with a qbxml processing instruction.
    /// </summary>
    public class QBXMLHandler : XMLHandler, IXMLHandler
    {
        public QBXMLHandler()
            : base()
        {
        }
        #region IXMLHandler Members

        /// <summary>
        /// Must receive an empty document, because XmlDocument refuses a second document element.
        /// QBVer is inserted into the processing instruction as it is: "13.0" yields
        /// version="13.0", and a value containing a quote changes the instruction text.
        /// </summary>
        protected override XmlElement BuildRqEnvelope(XmlDocument doc, string QBVer)
        {
            //Create a new XML document node.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));

            doc.AppendChild(doc.CreateProcessingInstruction("qbxml",
                                            "version=\"" + QBVer + "\""));

            XmlElement qbXML = doc.CreateElement("QBXML");
            doc.AppendChild(qbXML);

            XmlElement qbXMLMsgsRq = doc.CreateElement("QBXMLMsgsRq");
            qbXML.AppendChild(qbXMLMsgsRq);
            qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

            return qbXMLMsgsRq;
        }

        /// <summary>
        /// Builds three requests in one document: HostQueryRq with id 0, CompanyQueryRq with id 1
        /// carrying OwnerID, and PreferencesQueryRq with id 2. The two-argument
        /// processHCPResponseXML reads the CompanyQueryRs and HostQueryRs parts of the response; no
        /// shown parser reads PreferencesQueryRs. The envelope is written inline instead of through
        /// BuildRqEnvelope, so a change to one does not reach the other.
        /// </summary>
        public override string buildHCPRequestXML(string QBVer, string ownerID)
        {
            string hcpRqXMLStr = "";
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();

                //Create a new XML document node.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));

                doc.AppendChild(doc.CreateProcessingInstruction("qbxml",
                                                "version=\"" + QBVer + "\""));

                XmlElement qbXML = doc.CreateElement("QBXML");
                doc.AppendChild(qbXML);

                XmlElement qbXMLMsgsRq = doc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

                XmlElement HQRq = doc.CreateElement("HostQueryRq");
                qbXMLMsgsRq.AppendChild(HQRq);
                HQRq.SetAttribute("requestID", "0");

                XmlElement CompanyQRq = doc.CreateElement("CompanyQueryRq");
                qbXMLMsgsRq.AppendChild(CompanyQRq);
                CompanyQRq.SetAttribute("requestID", "1");

                XmlElement OwnerID = doc.CreateElement("OwnerID");
                CompanyQRq.AppendChild(OwnerID).InnerText = ownerID;

                XmlElement PrefQRq = doc.CreateElement("PreferencesQueryRq");
                qbXMLMsgsRq.AppendChild(PrefQRq);
                PrefQRq.SetAttribute("requestID", "2");

                hcpRqXMLStr = doc.OuterXml;
            }
            catch (Exception exception)
            {
                QBWCLogger.Instance.LogError("buildHCPRequestXML: \n" + exception);
                // The caller gets null, not the empty string set above, when building fails.
                hcpRqXMLStr = null;
            }

            return hcpRqXMLStr;
        }

        #endregion
    }

    /// <summary>
    /// qbPOSXML flavour: requests go under QBPOSXML/QBPOSXMLMsgsRq with a qbposxml processing
    /// instruction, and server lists can be parsed.
    /// </summary>
    public class QBPOSXMLHandler : XMLHandler, IXMLHandler
    {
        public QBPOSXMLHandler()
            : base()
        {
        }

        #region IXMLHandler Members

        /// <summary>
        /// Same rules as the qbXML envelope: the document must be empty, and QBVer is copied
        /// verbatim into the processing instruction.
        /// </summary>
        protected override XmlElement BuildRqEnvelope(XmlDocument doc, string QBVer)
        {
            //Create a new XML document node.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));

            doc.AppendChild(doc.CreateProcessingInstruction("qbposxml",
                                            "version=\"" + QBVer + "\""));

            XmlElement qbPOSXML = doc.CreateElement("QBPOSXML");
            doc.AppendChild(qbPOSXML);

            XmlElement qbPOSXMLMsgsRq = doc.CreateElement("QBPOSXMLMsgsRq");
            qbPOSXML.AppendChild(qbPOSXMLMsgsRq);
            qbPOSXMLMsgsRq.SetAttribute("onError", "stopOnError");

            return qbPOSXMLMsgsRq;
        }

        /// <summary>
        /// Sends only a CompanyQueryRq, with no HostQueryRq. When its response is parsed by the
        /// two-argument processHCPResponseXML, the version part finds no HostQueryRs and qbXMLVers
        /// is not replaced.
        /// </summary>
        public override string buildHCPRequestXML(string QBVer, string ownerID)
        {
            string hcpRqXMLStr = "";
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();

                //Create a new XML document node.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));

                doc.AppendChild(doc.CreateProcessingInstruction("qbposxml",
                                                "version=\"" + QBVer + "\""));

                XmlElement qbPosXML = doc.CreateElement("QBPOSXML");
                doc.AppendChild(qbPosXML);

                XmlElement qbXMLMsgsRq = doc.CreateElement("QBPOSXMLMsgsRq");
                qbPosXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

                XmlElement CompanyQRq = doc.CreateElement("CompanyQueryRq");
                qbXMLMsgsRq.AppendChild(CompanyQRq);
                CompanyQRq.SetAttribute("requestID", "1");

                XmlElement OwnerID = doc.CreateElement("OwnerID");
                CompanyQRq.AppendChild(OwnerID).InnerText = ownerID;

                hcpRqXMLStr = doc.OuterXml;
            }
            catch (Exception exception)
            {
                QBWCLogger.Instance.LogError("Error buildHCPRequestXML:: \n" + exception);
                hcpRqXMLStr = null;
            }
            return hcpRqXMLStr;
        }


        /// <summary>
        /// Returns one string per POSServer element, built from its ServerName, CompanyName and
        /// Version children. For PC1, Shop and 10, the result is "Computer Name=PC1;Company
        /// Data=Shop;Version=10". An element with none of these children gives the empty string.
        /// Malformed XML throws to the caller, since nothing is caught.
        /// </summary>
        public override string[] ParseServersXML(string serversXML)
        {

            string[] servers;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(serversXML);

            XmlNodeList posNodes = doc.GetElementsByTagName("POSServer");
            int cnt = posNodes.Count;
            servers = new string[cnt];

            int i = 0;

            for (; i < cnt; i++)
            {
                XmlNodeList nodeList = posNodes.Item(i).ChildNodes;
                string pos = "";
                foreach (XmlNode thisChildNode in nodeList)
                {
                    if (thisChildNode.Name.Equals("ServerName"))
                    {
                        pos += "Computer Name=" + thisChildNode.InnerText.Trim();
                    }
                    else if (thisChildNode.Name.Equals("CompanyName"))
                    {
                        // A ";" is added only before CompanyName or Version, and only when an
                        // earlier key is already in the string. The joined form therefore relies
                        // on the children arriving in the order ServerName, CompanyName, Version.
                        if (pos.Contains("Computer Name="))
                        {
                            pos = pos.Trim() + ";";
                        }
                        pos += "Company Data=" + thisChildNode.InnerText.Trim();
                    }
                    else if (thisChildNode.Name.Equals("Version"))
                    {
                        if (pos.Contains("Computer Name=") || pos.Contains("Company Data="))
                        {
                            pos = pos.Trim() + ";";
                        }
                        pos += "Version=" + thisChildNode.InnerText.Trim();
                    }
                }

                servers[i] = pos;
            }

            return servers;

        }
        #endregion
    }
} 
