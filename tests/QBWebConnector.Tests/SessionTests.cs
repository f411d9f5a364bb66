/*
 * Exercises the session manager that runs qbXML requests against an XML company file. Sessions are
 * opened through CompanyFile.NewSession or through NewSession with a point-of-sale connection
 * string. The tests query each session's version and file name, run requests built by the XML
 * handlers, and end it. One test reaches the same manager from a second AppDomain through the TCP
 * URL found in the registry after GetSessionManager has run. Another test drives CompanyFileLock
 * through locking, refreshing on clock ticks, refusal when another machine holds the lock, and
 * release.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Interface.SessionManager;
using Microsoft.Win32;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SessionAnswersRequestsAndEnds()
        {
            using (CompanyFile file = new CompanyFile())
            {
                ISessionManager sm = SessionManager.GetSessionManager();
                // The returned session object is turned into its string form, and every later call
                // on the manager takes that string as the session ID.
                string id = CompanyFile.NewSession(sm, "APP1", "Test App", file.Path).ToString();
                Assert.True(sm.IsValidSessionID(id));
                // For this company file the session reports 13.0 as its highest qbXML version.
                Assert.Equal("13.0", sm.GetMaxQBXMLVersion(id));
                Assert.Equal(file.Path, sm.GetCurrentCompanyFileName(id));
                IXMLHandler h = new QBXMLHandler();
                int[] vers = new int[2];
                // The HCP request for version 13.0 and owner {AB} runs inside the session, and the
                // reply is parsed for country US. The parse returns the company name and fills
                // vers with the chosen major and minor version, here 13 and 0.
                string name = h.processHCPResponseXML(sm.ProcessRequest(id, h.buildHCPRequestXML("13.0", "{AB}")), "US", ref vers);
                Assert.Equal("Rock Castle", name);
                Assert.Equal(new[] { 13, 0 }, vers);
                sm.EndSession(id);
                // Once EndSession has run, the ID is no longer valid. A request sent with it then
                // yields an empty string rather than an exception.
                Assert.False(sm.IsValidSessionID(id));
                Assert.Equal("", sm.ProcessRequest(id, "<QBXML/>"));
            }
        }

        [Fact]
        public void MissingCompanyFileFailsWithAnHResult()
        {
            ISessionManager sm = SessionManager.GetSessionManager();
            // The company file path does not exist, so opening the session throws a COMException.
            // Its ErrorCode holds the HRESULT, which must not be zero.
            COMException e = Assert.Throws<COMException>(() => CompanyFile.NewSession(sm, "APP1", "Test App", "/nowhere/none.xml", 0, "pdpNotNeeded", "false", "umpOptional"));
            Assert.NotEqual(0, e.ErrorCode);
        }

        [Fact]
        public void AnotherProgramOpensSessionsAtThePublishedURL()
        {
            using (CompanyFile file = new CompanyFile())
            {
                // This call is made before the registry is read. The value QBWCSessionManager
                // under ProgKeyPath is then expected to be a string array whose first entry is a
                // loopback TCP URL.
                SessionManager.GetSessionManager();
                string[] urls;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryManager.ProgKeyPath))
                    urls = (string[])key.GetValue("QBWCSessionManager");
                Assert.StartsWith("tcp://127.0.0.1:", urls[0]);

                // The second domain shares this base directory so it can load RemoteClient from
                // the test assembly. It reaches the manager only through the URL.
                AppDomain other = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
                try
                {
                    // RemoteClient derives from MarshalByRefObject, so the unwrapped object is a
                    // proxy and its method runs inside the other domain.
                    var client = (RemoteClient)other.CreateInstanceAndUnwrap(typeof(RemoteClient).Assembly.FullName, typeof(RemoteClient).FullName);
                    Assert.Equal(file.Path, client.CompanyFileOfNewSession(urls[0], file.Path));
                }
                finally
                {
                    // Unloading in finally removes the domain and its TCP channel even when an
                    // assertion fails.
                    AppDomain.Unload(other);
                }
            }
        }

        /// <summary>
        /// Runs in the client domain: it opens a session over remoting, reads the company file
        /// name, and ends the session before returning.
        /// </summary>
        public class RemoteClient : MarshalByRefObject
        {
            public string CompanyFileOfNewSession(string url, string path)
            {
                ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                ISessionManager sm = (ISessionManager)Activator.GetObject(typeof(ISessionManager), url);
                string id = CompanyFile.NewSession(sm, "APP2", "Other Program", path, 0).ToString();
                string name = sm.GetCurrentCompanyFileName(id);
                sm.EndSession(id);
                return name;
            }
        }

        [Fact]
        public void PointOfSaleSessionUsesItsEnvelope()
        {
            // The company file is created with the name Shop, which the reply must contain.
            using (CompanyFile file = new CompanyFile("Shop"))
            {
                ISessionManager sm = SessionManager.GetSessionManager();
                // This connection string has the same form ParseServersXML builds, and it makes
                // the session a point-of-sale session whose highest version is 3.0.
                string id = sm.NewSession("APP1", "Test App", "Computer Name=HOST;Company Data=" + file.Path + ";Version=11").ToString();
                Assert.Equal("3.0", sm.GetMaxQBXMLVersion(id));
                string rs = sm.ProcessRequest(id, new QBPOSXMLHandler().buildHCPRequestXML("3.0", "{AB}"));
                // The reply comes back in the QBPOSXML envelope, with the company query answered
                // as request 1.
                Assert.Contains("<QBPOSXML><QBPOSXMLMsgsRs><CompanyQueryRs requestID=\"1\"", rs);
                Assert.Contains("<CompanyName>Shop</CompanyName>", rs);
                sm.EndSession(id);
            }
        }

        [Fact]
        public void CompanyFileLockIsHeldRefreshedRefusedAndReleased()
        {
            using (CompanyFile file = new CompanyFile())
            {
                ISessionManager sm = SessionManager.GetSessionManager();
                string id = CompanyFile.NewSession(sm, "APP1", "Test App", file.Path).ToString();
                try
                {
                    // The lock is bound to the session, owner {AB} and QBFS. Before lockFile is
                    // called, the stored value reads UNLOCKED followed by this machine's name.
                    CompanyFileLock cfl = new CompanyFileLock(id, "{AB}", "QBFS");
                    Assert.Equal("UNLOCKED:" + Environment.MachineName, cfl.getLock());

                    // A successful lockFile stores LOCKED, the machine name and a time stamp,
                    // separated by colons.
                    Assert.True(cfl.lockFile(id));
                    string held = cfl.getLock();
                    Assert.StartsWith("LOCKED:" + Environment.MachineName + ":", held);
                    // The clock ticks once a second; the holder refreshes the lock every minute.
                    for (int i = 0; i < 60; i++) EventManager.OnClockTicked(this);
                    // Sixty one-second ticks make the holder rewrite the lock, so the stored value
                    // no longer equals the one first read.
                    Assert.NotEqual(held, cfl.getLock());
                    // Locked again after the lock was cleared elsewhere: one unlock stops every refresh.
                    sm.ProcessRequest(id, new QBXMLHandler().BuildDataExtModRqXML("13.0", "{AB}", "AppLock", "UNLOCKED:" + Environment.MachineName));
                    // Locking succeeds again over the value cleared through a direct DataExtMod
                    // request. The single unlockFile after it must leave no refresh running, which
                    // the next sixty ticks confirm by leaving the value unlocked.
                    Assert.True(cfl.lockFile(id));
                    Assert.True(cfl.unlockFile());
                    for (int i = 0; i < 60; i++) EventManager.OnClockTicked(this);
                    Assert.Equal("UNLOCKED:" + Environment.MachineName, cfl.getLock());

                    // Another machine holds the lock: refused the first time it is seen, and a
                    // second later, while its time stamp may yet be refreshed.
                    sm.ProcessRequest(id, new QBXMLHandler().BuildDataExtModRqXML("13.0", "{AB}", "AppLock", "LOCKED:OTHERPC:123"));
                    Assert.False(cfl.lockFile(id));
                    System.Threading.Thread.Sleep(1000);
                    Assert.False(cfl.lockFile(id));
                    // A lock this machine does not hold is not released by it.
                    Assert.False(cfl.unlockFile());
                    // The unlocked value is restored so the next lock object starts from this
                    // machine's state.
                    sm.ProcessRequest(id, new QBXMLHandler().BuildDataExtModRqXML("13.0", "{AB}", "AppLock", "UNLOCKED:" + Environment.MachineName));

                    // A second lock object on the same file (a new session) accepts the existing value.
                    new CompanyFileLock(id, "{AB}", "QBFS");
                    // The company file text still holds this machine's unlocked value after the
                    // second lock object is constructed.
                    Assert.Contains("Value=\"UNLOCKED:" + Environment.MachineName + "\"", file.Text);
                }
                finally
                {
                    // Ending the session in finally keeps it from outliving a failed assertion.
                    sm.EndSession(id);
                }
            }
        }
    }
}
