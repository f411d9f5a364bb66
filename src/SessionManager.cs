/*
 * Opens QuickBooks and Point of Sale sessions through the SDK request processors and exposes them
 * to other processes through one remoted SessionManager. Each session object opens a connection,
 * begins a session on a company file, keeps the returned ticket and records a maximum qbXML
 * version from the list the SDK returns; ProcessRequest and GetCurrentCompanyFileName need that
 * ticket, and EndSession ends the session, clears the ticket and closes the connection.
 * SessionManager is a singleton published over TCP remoting under "QBWCSessionManager", with its
 * URLs written to the current user's registry. Callers obtain a Guid from NewSession, pass its
 * string form to the other calls, and finish with EndSession, which also drops the entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using Interface.SessionManager;
using Interop.QBXMLRP2;
using Interop.QBPOSXMLRPLIB;
using QBWebConnector;
using Microsoft.Win32;
using QBWC.Common;

namespace QBWebConnector
{
  public class QBSession : MarshalByRefObject, ISession
  {
    /// <summary>
    /// Null means no open session; set by BeginSession in the constructors and cleared by
    /// EndSession, and each request method checks it first.
    /// </summary>
    private string ticket;
    private RequestProcessor2 rp;
    private string maxVersion;

    /// <summary>
    /// MaxQBXMLVersion is taken as the last entry of the version list the SDK returns for the new
    /// session.
    /// </summary>
    internal QBSession(string appID, string appName, string companyFile, QBFileMode mode)
    {
      rp = new RequestProcessor2();
      rp.OpenConnection(appID, appName);
      // A session that cannot begin closes the connection it opened before the error goes on.
      try { ticket = rp.BeginSession(companyFile, mode); }
      catch { rp.CloseConnection(); throw; }
      string[] versions = rp.get_QBXMLVersionsForSession(ticket);
      maxVersion = versions[versions.Length - 1];
    }

    internal QBSession(string appID, string appName, string companyFile, QBFileMode mode, int authFlags)
    {
      rp = new RequestProcessor2();
      rp.OpenConnection(appID, appName);
      AuthPreferences authPref = rp.AuthPreferences as AuthPreferences;
      bool isTrustedApp = false;
      // if its a trusted app, just need to provide auth flags
      for (int ta = 0; ta < GlobalConstants.TRUSTED_APPIDS.GetLength(0); ta++)
      {
        // An application matches only when its ID and name sit at the same index of the two
        // GlobalConstants arrays; the loop length comes from the ID array.
        if (appID == GlobalConstants.TRUSTED_APPIDS[ta] &&
          appName == GlobalConstants.TRUSTED_APPNAMES[ta])
        {
          isTrustedApp = true;
          break;
        }
      }
      // A match also sets personal data to not needed and unattended mode to required; the auth
      // flags below are set for every application.
      if (isTrustedApp)
      {
        authPref.PutPersonalDataPref(QBXMLRPPersonalDataPrefType.pdpNotNeeded);
        authPref.PutUnattendedModePref(QBXMLRPUnattendedModePrefType.umpRequired);
      }
      authPref.PutAuthFlags(authFlags);
      try { ticket = rp.BeginSession(companyFile, mode); }
      catch { rp.CloseConnection(); throw; }
      string[] versions = rp.get_QBXMLVersionsForSession(ticket);
      maxVersion = versions[versions.Length - 1];
    }

    internal QBSession(string appID, string appName, string companyFile, QBFileMode mode, int authFlags, string PersonalDataPref, string IsReadOnly, string UnattendedModePref)
    {
      rp = new RequestProcessor2();
      rp.OpenConnection(appID, appName);
      AuthPreferences authPref = rp.AuthPreferences as AuthPreferences;

      // Each preference string is compared case-insensitively; an empty or unrecognized value
      // makes no call for that preference, and a null one throws on Length, so callers pass empty
      // strings instead.
      if (PersonalDataPref.Length > 0)
      {
        switch (PersonalDataPref.ToUpper())
        {
          case "PDPNOTNEEDED":
            authPref.PutPersonalDataPref(QBXMLRPPersonalDataPrefType.pdpNotNeeded);
            break;
          case "PDPOPTIONAL":
            authPref.PutPersonalDataPref(QBXMLRPPersonalDataPrefType.pdpOptional);
            break;
          case "PDPREQUIRED":
            authPref.PutPersonalDataPref(QBXMLRPPersonalDataPrefType.pdpRequired);
            break;
        }
      }
      if (IsReadOnly.Length > 0)
      {
        switch (IsReadOnly.ToUpper())
        {
            case "TRUE":
                authPref.PutIsReadOnly(true);
                break;
            case "FALSE":
                authPref.PutIsReadOnly(false);
                break;
        }
      }
      if (UnattendedModePref.Length > 0)
      {
        switch (UnattendedModePref.ToUpper())
        {
          case "UMPREQUIRED":
            authPref.PutUnattendedModePref(QBXMLRPUnattendedModePrefType.umpRequired);
            break;
          case "UMPOPTIONAL":
            authPref.PutUnattendedModePref(QBXMLRPUnattendedModePrefType.umpOptional);
            break;
        }
      }
      authPref.PutAuthFlags(authFlags);
      try { ticket = rp.BeginSession(companyFile, mode); }
      catch { rp.CloseConnection(); throw; }
      string[] versions = rp.get_QBXMLVersionsForSession(ticket);
      maxVersion = versions[versions.Length - 1];
    }

    /// <summary>
    /// Ends a still-open session when the object is collected; EndSession does nothing once the
    /// ticket is null.
    /// </summary>
    ~QBSession()
    {
      EndSession();
    }
    
    public string GetCurrentCompanyFileName()
    {
      if (ticket != null)
      {
        return rp.GetCurrentCompanyFileName(ticket);
      }
      throw new Exception("No open Session");
    }

    public string MaxQBXMLVersion
    {
      get
      {
        return maxVersion;
      }
    }

    public string ProcessRequest(string inXML)
    {
      if (ticket != null)
      {
        return rp.ProcessRequest(ticket, inXML);
      }
      throw new Exception("No Open Session");
    }

    /// <summary>
    /// The ticket is cleared only after the SDK ends the session; failures there or in
    /// CloseConnection are logged, not rethrown, and if rp.EndSession itself fails the ticket stays
    /// set.
    /// </summary>
    public void EndSession()
    {
      if (ticket != null)
      {
        try
        {
          rp.EndSession(ticket);
          ticket = null;
          rp.CloseConnection();
        }

        // Bug fix 837: catching generic exception because QB SDK may throw other exceptions
		//If qb has closed the company file, then this results in crash in release mode.
			catch(Exception e) 
        {
          global::Logger.QBWCLogger.Instance.LogError(0, "SessionManager-EndSession() \n" + e);
          Logger.getLogger().log("SessionManager-EndSession()", e.Message);
        }
      }
    }
  }

  public class QBPOSSession : MarshalByRefObject, ISession
  {
    private string ticket;
    private IRequestProcessor rp;
    private string maxVersion;

    /// <summary>
    /// An empty company file makes the user pick a Point of Sale server first; cancelling that
    /// dialog leaves the name empty for BeginSession.
    /// </summary>
    public QBPOSSession(string appID, string appName, string companyFile)
    {
      rp = new Interop.QBPOSXMLRPLIB.RequestProcessor();
      rp.OpenConnection(appID, appName);
      // select a server if the companyfile is missing
      if (companyFile == "")
      {
        companyFile = getPOSServer(rp);
      }
      try { ticket = rp.BeginSession(companyFile); }
      catch { rp.CloseConnection(); throw; }

      string[] versions = rp.get_QBPOSXMLVersionsForSession(ticket) as string[];
      // Scans the version list from the end and keeps the last non-empty entry; if every entry is
      // empty, maxVersion stays null.
      for(int i = versions.Length - 1; i >= 0; i--)
      {
        if(!String.IsNullOrEmpty(versions[i]))
        {
          maxVersion = versions[i];
          break;
        }
      }
   }
		//Displays the list of companies if more than one companyfile is open. 
		private string getPOSServer(IRequestProcessor rp)
		{
			string companyFile = "";
			// Asks the processor for the server list as XML, parses it with the QBPOS handler and
			// shows it in a selection dialog; only OK returns the chosen name.
			String xmlPayload = rp.POSServers(false);
			IXMLHandler xmlHandler = XMLHandlerFactory.GetHandler("QBPOS");
			String[] posServers = xmlHandler.ParseServersXML(xmlPayload);
			POSServerSelect frmSelect = new POSServerSelect(posServers);
			if(frmSelect.ShowDialog() == DialogResult.OK)
				companyFile = frmSelect.getCFN();
			return companyFile;
		}
		
	public string GetCurrentCompanyFileName()
    {
      if (ticket != null)
      {
        return rp.GetCurrentCompanyFileName(ticket);
      }
      throw new Exception("No Open Session");
    }
	

    public string MaxQBXMLVersion
    {
      get
      {
        return maxVersion;
      }
    }

    public string ProcessRequest(string inXML)
    {
      if (ticket != null)
      {
        return rp.ProcessRequest(ticket, inXML);
      }
      throw new Exception("No Open Session");
    }

    /// <summary>
    /// Unlike QBSession.EndSession, exceptions from the SDK reach the caller here and leave the
    /// ticket set.
    /// </summary>
    public void EndSession()
    {
      if (ticket != null)
      {
        rp.EndSession(ticket);
        ticket = null;
        rp.CloseConnection();
      }
    }    
  }

  public class SessionManager : MarshalByRefObject, ISessionManager
  {
    /// <summary>
    /// Maps each session Guid to its ISession; entries are added by NewSession and removed only by
    /// EndSession.
    /// </summary>
    private Hashtable SessionTable;
    private static SessionManager sm = null;
    private System.Runtime.Remoting.ObjRef remoteObject;
    /// <summary>
    /// The first call creates the instance, which publishes itself over remoting and records its
    /// URLs; later calls return the same object.
    /// </summary>
    public static ISessionManager GetSessionManager()
    {
      if (sm == null)
      {
        sm = new SessionManager();
      }
      return sm;
    }

    private SessionManager()
    {
      SessionTable = new Hashtable();

      // Marshal publishes this object on the remoting channel under the fixed URI, and the same
      // URI selects the URLs stored below.
      TcpChannel myChannel = UtilityManager.GetRemotingChannel();
      
      // TCP
      remoteObject = RemotingServices.Marshal(this
        , "QBWCSessionManager",typeof(SessionManager));

      // Registry
      // Created when missing; flushed rather than closed, as RegistryManager does.
      RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegistryManager.ProgKeyPath);
      // The URLs go into the program key's QBWCSessionManager value; a string array is stored as a
      // multi-string value.
      rk.SetValue("QBWCSessionManager", myChannel.GetUrlsForUri("QBWCSessionManager"));
      rk.Flush();

    }

    /// <summary>
    /// Undoes the constructor: disconnects the remoted object and deletes the registry value, with
    /// no error if the value is already gone.
    /// </summary>
    ~SessionManager()
    {
      if (remoteObject != null) RemotingServices.Disconnect(this);

      RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryManager.ProgKeyPath, true);
      rk.DeleteValue("QBWCSessionManager", false);
      
    }

    // this is to make sure that the object is not destroyed.
    public override Object InitializeLifetimeService()
    {
    // return null => the object will live throughout the life of the execution
      return null;
    }

    /// <summary>
    /// The overload without a file mode opens a Point of Sale session; the others open QuickBooks
    /// sessions. If a session constructor throws, the exception propagates and nothing is added to
    /// the table.
    /// </summary>
    public Guid NewSession(string appID, string appName, string companyFile)
    {
      Guid guid = Guid.NewGuid();
      ISession sess = new QBPOSSession(appID, appName, companyFile);
      SessionTable.Add(guid, sess);
      return guid;
    }

    public Guid NewSession(string appID, string appName, string companyFile, QBFileMode mode)
    {
      Guid guid = Guid.NewGuid();
      ISession sess = new QBSession(appID, appName, companyFile, mode);
      SessionTable.Add(guid, sess);
      return guid;
    }

    public Guid NewSession(string appID, string appName, string companyFile, QBFileMode mode, int authFlags)
    {
      Guid guid = Guid.NewGuid();
      ISession sess = new QBSession(appID, appName, companyFile, mode, authFlags);
      SessionTable.Add(guid, sess);
      return guid;
    }

    public Guid NewSession(string appID, string appName, string companyFile, QBFileMode mode, int authFlags, string PersonalDataPref, string IsReadOnly, string UnattendedModePref)
    {
      Guid guid = Guid.NewGuid();
      ISession sess = new QBSession(appID, appName, companyFile, mode, authFlags, PersonalDataPref, IsReadOnly, UnattendedModePref);
      SessionTable.Add(guid, sess);
      return guid;
    }

    /// <summary>
    /// The lookup methods parse the ID with new Guid, which throws FormatException for a malformed
    /// string; an unknown but well-formed ID yields an empty string here.
    /// </summary>
    public string GetCurrentCompanyFileName(string sessid)
    {
      Guid guid = new Guid(sessid);
      if (SessionTable.ContainsKey(guid))
      {
        ISession sess = (ISession)SessionTable[guid];
        return sess.GetCurrentCompanyFileName();
      }
      return "";
    }

    public ISession GetSession(string sessid)
    {
      Guid guid = new Guid(sessid);
      if (SessionTable.ContainsKey(guid))
      {
        return (ISession)SessionTable[guid];
      }
      return null;
    }

    /// <summary>
    /// Unlike the other lookups, a malformed ID returns false instead of throwing.
    /// </summary>
    public bool IsValidSessionID(string sessid)
    {
      Guid guid;
      return Guid.TryParse(sessid, out guid) && SessionTable.ContainsKey(guid);
    }

    public string GetMaxQBXMLVersion(string sessid)
    {
      Guid guid = new Guid(sessid);
      if (SessionTable.ContainsKey(guid))
      {
        ISession sess = (ISession)SessionTable[guid];
        return sess.MaxQBXMLVersion;
      }
      return "";
    }

    /// <summary>
    /// An unknown session returns an empty string.
    /// </summary>
    public string ProcessRequest(string sessid, string inXML)
    {
      Guid guid = new Guid(sessid);
      if (SessionTable.ContainsKey(guid))
      {
        ISession sess = (ISession)SessionTable[guid];
        return sess.ProcessRequest(inXML);
      }
      return "";
    }

    /// <summary>
    /// Ends the session before removing it; if ending throws, as a Point of Sale session can, the
    /// entry stays in the table. Unknown IDs are ignored.
    /// </summary>
    public void EndSession(string sessid)
    {
      Guid guid = new Guid(sessid);
      if (SessionTable.ContainsKey(guid))
      {
        ISession sess = (ISession)SessionTable[guid];
        sess.EndSession();
        SessionTable.Remove(guid);
      }
    }
  }
}
