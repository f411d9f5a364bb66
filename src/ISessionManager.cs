using System;
using Interop.QBXMLRP2;

namespace Interface.SessionManager
{
    /// <summary>
    /// One open session with the accounting program.
    /// </summary>
    public interface ISession
    {
        string GetCurrentCompanyFileName();
        string MaxQBXMLVersion { get; }
        string ProcessRequest(string inXML);
        void EndSession();
    }

    /// <summary>
    /// The sessions the program holds with the accounting program, by session ID; published to
    /// other programs over remoting.
    /// </summary>
    public interface ISessionManager
    {
        Guid NewSession(string appID, string appName, string companyFile);
        Guid NewSession(string appID, string appName, string companyFile, QBFileMode mode);
        Guid NewSession(string appID, string appName, string companyFile, QBFileMode mode, int authFlags);
        Guid NewSession(string appID, string appName, string companyFile, QBFileMode mode, int authFlags, string PersonalDataPref, string IsReadOnly, string UnattendedModePref);
        string GetCurrentCompanyFileName(string sessid);
        ISession GetSession(string sessid);
        bool IsValidSessionID(string sessid);
        string GetMaxQBXMLVersion(string sessid);
        string ProcessRequest(string sessid, string inXML);
        void EndSession(string sessid);
    }
}

namespace QBWC.Common
{
    public static class GlobalConstants
    {
        /// <summary>
        /// Applications (ID and name at the same index) that only hand over their auth flags. None
        /// is trusted unless listed here.
        /// </summary>
        public static readonly string[] TRUSTED_APPIDS = new string[0];
        public static readonly string[] TRUSTED_APPNAMES = new string[0];
    }
}
