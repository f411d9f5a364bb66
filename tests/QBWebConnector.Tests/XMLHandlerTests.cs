/*
 * Tests the qbXML and point-of-sale XML handlers on fixed strings. It checks parsing of host and
 * company replies, data extension values and definitions, status codes, counts and server lists,
 * and the envelope each handler builds for its requests. Built requests are loaded into
 * XmlDocument and checked by element path rather than by raw text.
 */
using System.Xml;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class XMLHandlerTests
    {
        /// <summary>
        /// The reply gives host version 27.3 and country CA, with supported versions carrying a CA
        /// prefix. Two FileID extensions belong to different owners, and the first value is padded
        /// with spaces.
        /// </summary>
        const string HCP = "<?xml version=\"1.0\"?><QBXML><QBXMLMsgsRs>" +
            "<HostQueryRs requestID=\"0\" statusCode=\"0\" statusSeverity=\"Info\" statusMessage=\"Status OK\"><HostRet>" +
            "<MajorVersion>27</MajorVersion><MinorVersion>3</MinorVersion><Country>CA</Country>" +
            "<SupportedQBXMLVersion>CA2.0</SupportedQBXMLVersion><SupportedQBXMLVersion>CA13.1</SupportedQBXMLVersion></HostRet></HostQueryRs>" +
            "<CompanyQueryRs requestID=\"1\" statusCode=\"0\" statusSeverity=\"Info\" statusMessage=\"Status OK\"><CompanyRet>" +
            "<CompanyName>Rock Castle</CompanyName>" +
            "<DataExtRet><OwnerID>{AB}</OwnerID><DataExtName>FileID</DataExtName><DataExtType>STR255TYPE</DataExtType><DataExtValue> F-1 </DataExtValue></DataExtRet>" +
            "<DataExtRet><OwnerID>{CD}</OwnerID><DataExtName>FileID</DataExtName><DataExtType>STR255TYPE</DataExtType><DataExtValue>F-2</DataExtValue></DataExtRet>" +
            "</CompanyRet></CompanyQueryRs></QBXMLMsgsRs></QBXML>";

        [Fact]
        public void HostReplyGivesCompanyNameAndVersions()
        {
            IXMLHandler h = new QBXMLHandler();
            int[] vers = new int[2];
            // Given country CA, the supported versions CA2.0 and CA13.1 are considered, and the
            // result 13 and 1 comes from CA13.1.
            Assert.Equal("Rock Castle", h.processHCPResponseXML(HCP, "CA", ref vers));
            Assert.Equal(new[] { 13, 1 }, vers);

            int[] host = new int[2];
            // The overload without a country fills the array from MajorVersion and MinorVersion of
            // the host itself, here 27 and 3.
            h.processHCPResponseXML(HCP, ref host);
            Assert.Equal(new[] { 27, 3 }, host);

            int[] none = { 5, 5 };
            h.processHCPResponseXML("<QBXML/>", ref none);
            // A reply without HostRet resets the array to 0 and 0, overwriting the 5 and 5 passed
            // in.
            Assert.Equal(new[] { 0, 0 }, none);
        }

        [Fact]
        public void CompanyReplyGivesTheOwnersDataExtension()
        {
            IXMLHandler h = new QBXMLHandler();
            // Owner IDs match regardless of case, so {ab} finds {AB}, and the value " F-1 " comes
            // back trimmed. An unknown owner or extension name gives null.
            Assert.Equal("F-1", h.ParseCompanyQueryRsXMLGetDExt(HCP, "{ab}", "FileID"));
            Assert.Equal("F-2", h.ParseCompanyQueryRsXMLGetDExt(HCP, "{CD}", "FileID"));
            Assert.Null(h.ParseCompanyQueryRsXMLGetDExt(HCP, "{EF}", "FileID"));
            Assert.Null(h.ParseCompanyQueryRsXMLGetDExt(HCP, "{AB}", "AppLock"));
        }

        [Fact]
        public void StatusParsersReadOneReplyAndRefuseOthers()
        {
            IXMLHandler h = new QBXMLHandler();
            string sev = "", msg = "";
            string rs = "<QBXML><QBXMLMsgsRs><DataExtAddRs statusCode=\"3180\" statusSeverity=\"Error\" statusMessage=\"exists\"/></QBXMLMsgsRs></QBXML>";
            // The code, severity and message come from the reply's attributes, and the latter two
            // are returned through the ref arguments.
            Assert.Equal(3180, h.ParseDataExtAddRsXMLGetStatusCode(rs, ref sev, ref msg));
            Assert.Equal("Error", sev);
            Assert.Equal("exists", msg);
            sev = "kept";
            // The Mod parser does not accept an Add reply: it returns -1 and leaves the ref
            // arguments untouched.
            Assert.Equal(-1, h.ParseDataExtModRsXMLGetStatusCode(rs, ref sev, ref msg));
            Assert.Equal("kept", sev);
        }

        [Fact]
        public void DefinitionQueryChecksOwnerAndFileID()
        {
            IXMLHandler h = new QBXMLHandler();
            string rs = "<QBXML><QBXMLMsgsRs><DataExtDefQueryRs statusCode=\"0\" statusSeverity=\"Info\" statusMessage=\"ok\">" +
                "<DataExtDefRet><OwnerID>{AB}</OwnerID><DataExtName>AppLock</DataExtName></DataExtDefRet>" +
                "<DataExtDefRet><OwnerID>{AB}</OwnerID><DataExtName>fileid</DataExtName></DataExtDefRet></DataExtDefQueryRs></QBXMLMsgsRs></QBXML>";
            // Owner IDs in definitions match regardless of case. The FileID check also ignores
            // case, since the definition is spelled fileid.
            Assert.True(h.ParseDataExtDefQueryRsXMLCheckOwnerID(rs, "{ab}"));
            Assert.False(h.ParseDataExtDefQueryRsXMLCheckOwnerID(rs, "{CD}"));
            Assert.True(h.ParseDataExtDefQueryRsXMLCheckForFileID(rs));
            Assert.False(h.ParseDataExtDefQueryRsXMLCheckForFileID(rs.Replace("fileid", "Other")));
        }

        [Fact]
        public void RequestsUseEachProductsEnvelope()
        {
            XmlDocument qb = new XmlDocument();
            // The value sits at DataExtMod/DataExtValue, and the requested version appears as the
            // envelope's version attribute.
            qb.LoadXml(new QBXMLHandler().BuildDataExtModRqXML("13.0", "{AB}", "AppLock", "LOCKED:x:1"));
            Assert.Equal("LOCKED:x:1", qb.SelectSingleNode("/QBXML/QBXMLMsgsRq/DataExtModRq/DataExtMod/DataExtValue").InnerText);
            Assert.Contains("version=\"13.0\"", qb.OuterXml);

            XmlDocument pos = new XmlDocument();
            // The point-of-sale HCP request carries the owner in its CompanyQueryRq and has no
            // host query.
            pos.LoadXml(new QBPOSXMLHandler().buildHCPRequestXML("3.0", "{AB}"));
            Assert.Equal("{AB}", pos.SelectSingleNode("/QBPOSXML/QBPOSXMLMsgsRq/CompanyQueryRq/OwnerID").InnerText);
            Assert.Null(pos.SelectSingleNode("//HostQueryRq"));

            XmlDocument hcp = new XmlDocument();
            hcp.LoadXml(new QBXMLHandler().buildHCPRequestXML("13.0", "{AB}"));
            Assert.NotNull(hcp.SelectSingleNode("/QBXML/QBXMLMsgsRq/HostQueryRq"));
            Assert.NotNull(hcp.SelectSingleNode("/QBXML/QBXMLMsgsRq/PreferencesQueryRq"));
        }

        [Fact]
        public void CountQueryRoundTripsAndServersListIsJoined()
        {
            IXMLHandler h = new QBXMLHandler();
            // The count query asks for metadata only, so the reply carries a retCount instead of
            // records.
            Assert.Contains("<CustomerQueryRq metaData=\"MetaDataOnly\"", h.BuildDataCountQuery("13.0", "CustomerQueryRq"));
            Assert.Equal(42, h.ParseRsForCount("<QBXML><QBXMLMsgsRs><CustomerQueryRs retCount=\"42\"/></QBXMLMsgsRs></QBXML>", "CustomerQueryRq"));
            // Without a matching reply element, ParseRsForCount gives -1.
            Assert.Equal(-1, h.ParseRsForCount("<QBXML/>", "CustomerQueryRq"));

            string[] servers = new QBPOSXMLHandler().ParseServersXML(
                "<POSServers><POSServer><ServerName>HOST</ServerName><CompanyName>Shop</CompanyName><Version>11</Version></POSServer>" +
                "<POSServer><CompanyName>Other</CompanyName></POSServer></POSServers>");
            // Each POSServer becomes a connection string built only from the fields present, so
            // the second server yields just Company Data.
            Assert.Equal(new[] { "Computer Name=HOST;Company Data=Shop;Version=11", "Company Data=Other" }, servers);
            // Assert.Throws requires exactly System.Exception, which is what QBXMLHandler's
            // ParseServersXML throws.
            Assert.Throws<System.Exception>(() => h.ParseServersXML("<POSServers/>"));
        }
    }
}
