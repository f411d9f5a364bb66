using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// Interface used to build up /write all QBXML requests and read/parse all QBXML responses.
    /// </summary>
    public interface IXMLHandler
    {
        /// <summary>
        /// Each Build method returns one complete request document as a string for the given QB
        /// version and owner ID; QBVer selects the request version written into the document.
        /// </summary>
        string BuildDataExtAddRqXML(string QBVer, string ownerID, string dextName, string dextValue);
        /// <summary>
        /// Company query request whose response is read by ParseCompanyQueryRsXMLGetDExt to find a
        /// data extension value.
        /// </summary>
        string BuildCompanyQueryRqXML(string QBVer, string ownerID);

        /// <summary>
        /// Defines the data extension named dextName under ownerID; a definition must exist before
        /// BuildDataExtAddRqXML can attach a value.
        /// </summary>
        string BuildDataExtDefAddRqXML(string QBVer, string ownerID, string dextName);
        /// <summary>
        /// Queries definitions for ownerID; its response feeds the owner ID and file ID checks
        /// below.
        /// </summary>
        string BuildDataExtDefQueryRqXML(string QBVer, string ownerID);
        /// <summary>
        /// Deletes data extension content for ownerID only; no name is passed, so it is not limited
        /// to one extension.
        /// </summary>
        string BuildDataExtDelRqXML(string QBVer, string ownerID);
        /// <summary>
        /// Changes an existing value; use BuildDataExtAddRqXML when no value has been set yet.
        /// </summary>
        string BuildDataExtModRqXML(string QBVer, string ownerID, string dextName, string dextValue);
        /// <summary>
        /// request names the record kind to count; pass the same text to ParseRsForCount so the
        /// reply is read for the same element.
        /// </summary>
        string BuildDataCountQuery(string QBVer, string request);
        /// <summary>
        /// Returns the count found in the reply built by BuildDataCountQuery for the same request
        /// name.
        /// </summary>
        int ParseRsForCount(string xml, string request);

        /// <summary>
        /// The return value is the status code from the reply; severity and message are handed back
        /// through the ref arguments, so callers must pass initialised strings.
        /// </summary>
        int ParseDataExtAddRsXMLGetStatusCode(string xml, ref string statusSeverity, ref string statusMessage);
        /// <summary>
        /// Same contract as the add parser: status code returned, severity and message through ref.
        /// </summary>
        int ParseDataExtModRsXMLGetStatusCode(string xml, ref string statusSeverity, ref string statusMessage);
        /// <summary>
        /// Reads the reply to BuildDataExtDefAddRqXML; same ref contract for severity and message.
        /// </summary>
        int ParseDataExtDefAddRsXMLGetStatusCode(string output, ref string statusSeverity, ref string statusMessage);
        /// <summary>
        /// Reads only the status of the definition query; use the Check methods to inspect its
        /// content.
        /// </summary>
        int ParseDataExtDefQueryRsXMLGetStatusCode(string output, ref string statusSeverity, ref string statusMessage);
        /// <summary>
        /// Reads the reply to BuildDataExtDelRqXML; same ref contract for severity and message.
        /// </summary>
        int ParseDataExtDelRsXMLGetStatusCode(string output, ref string statusSeverity, ref string statusMessage);

        /// <summary>
        /// True when the definition query reply holds a definition for this ownerID, the test for
        /// whether a definition add is still needed.
        /// </summary>
        bool ParseDataExtDefQueryRsXMLCheckOwnerID(string xml, string ownerID);
        /// <summary>
        /// True when the definition query reply already carries a file ID.
        /// </summary>
        bool ParseDataExtDefQueryRsXMLCheckForFileID(string xml);

        /// <summary>
        /// Returns the value of DExtName under ownerID from a company query reply.
        /// </summary>
        string ParseCompanyQueryRsXMLGetDExt(string xml, string ownerID, string DExtName);// Company Query Response
        // client requests a new host query response and send it together with the version of QuickBooks to the server
        string buildHCPRequestXML(string QBVer, string ownerID);

        // server receives the host query response and request and parses them, returns the new host data which shows the supported QBXML versions
        string processHCPResponseXML(string HCPResponseXML, string qbNationality, ref int[] qbXMLVers);
        /// <summary>
        /// Overload without the nationality argument or a returned string; it only fills qbXMLVers.
        /// </summary>
        void processHCPResponseXML(string HCPResponseXML, ref int[] qbXMLVers);

        /// <summary>
        /// Splits a servers document into one string per entry.
        /// </summary>
        string[] ParseServersXML(string serversXML);

    }
}
