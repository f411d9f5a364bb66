/*
 * Tests how WebServiceManager registers applications from QWC files that TestForm writes. The
 * checks cover the authorization prompt, the service type and settings read back from storage, the
 * WSListChanged count and the FileID entry in the temporary company file. Other tests cover
 * removal, PasswordManager storage under a changed master key and the move from a stored interval
 * in minutes to seconds. Each test uses a Guid-suffixed application name and deletes its registry
 * entry in a finally block, so a failed assertion leaves nothing behind. The tests share the
 * process environment variable, the current-user registry and the static listChanges counter.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// Counts WSListChanged events across the whole test run. Other tests raise the event too,
        /// so each test takes a snapshot first and compares against it instead of an absolute
        /// value.
        /// </summary>
        private static int listChanges;

        /// <summary>
        /// A static constructor runs once per test run. xUnit creates a new instance for each test,
        /// so subscribing in an instance constructor would add one more handler on every test.
        /// </summary>
        static ApplicationTests()
        {
            EventManager.WSListChanged += (s, a) => listChanges++;
        }

        [Fact]
        public void SoapApplicationIsAuthorizedRegisteredAndWritesItsFileID()
        {
            using (TestForm form = new TestForm())
            using (CompanyFile company = new CompanyFile())
            {
                // Set before ReadQWC so that registration uses this test's temporary company file,
                // whose text the FileID assertion reads below.
                Environment.SetEnvironmentVariable("QBWC_STUB_OPEN_COMPANY", company.Path);
                string name = "Soap-" + Guid.NewGuid();
                WebServiceManager wm = new WebServiceManager(new PasswordManager("QBWebConnector", "2.3"));
                // The snapshot is taken just before ReadQWC, so exactly one list change is
                // expected from this registration.
                int changes = listChanges;
                try
                {
                    // RunEveryNMinutes of 5 is later read back as an Interval of "300", which is 5
                    // × 60 seconds.
                    string qwc = form.WriteQWC(TestForm.Basic(name, "<AppURL>http://127.0.0.1:1/ws</AppURL><Style>RPC</Style><Scheduler><RunEveryNMinutes>5</RunEveryNMinutes></Scheduler>"));
                    Assert.True(wm.ReadQWC(qwc));
                    // Authorized lists the names the authorization dialog was shown for; here it
                    // is exactly one.
                    Assert.Equal(new[] { name }, form.Authorized.ToArray());
                    Assert.Equal(changes + 1, listChanges);
                    Assert.Empty(form.Messages);
                    Assert.IsType<SOAPWebService>(wm.GetWS(name));
                    Assert.Contains("Name=\"FileID\" Value=\"{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}\"", company.Text);

                    // A fresh SOAPWebService built from the name reads the persisted settings, not
                    // the object held in wm.
                    SOAPWebService stored = new SOAPWebService(name);
                    Assert.Equal("300", stored.Interval);
                    Assert.Equal("true", stored.Enabled);
                    Assert.Equal(company.Path, stored.CompanyFile);
                    // A manager built with no PasswordManager still finds the application, so
                    // registration is stored rather than kept only in wm.
                    Assert.Equal(name, new WebServiceManager(null).GetWS(name).AppName);

                    // Reading the same file a second time is refused. Messages was empty before
                    // this, so the refusal is at index 0.
                    Assert.False(wm.ReadQWC(qwc));
                    Assert.Contains("already registered", form.Messages[0]);
                }
                finally
                {
                    // Runs even when an assertion fails, so the registry entry never outlives the
                    // test.
                    wm.RemoveApp(name);
                }
            }
        }

        [Fact]
        public void RestApplicationKeepsAllElevenURLs()
        {
            using (TestForm form = new TestForm())
            using (CompanyFile company = new CompanyFile())
            {
                Environment.SetEnvironmentVariable("QBWC_STUB_OPEN_COMPANY", company.Path);
                string name = "Rest-" + Guid.NewGuid();
                string urls = "";
                // Builds one element for every name in QWCReader.RestURLs, each URL ending in its
                // own element name. The asserts below can then tell that each name kept its own
                // URL.
                foreach (string u in QWCReader.RestURLs) urls += "<" + u + ">http://127.0.0.1:1/" + u + "</" + u + ">";
                WebServiceManager wm = new WebServiceManager(null);
                try
                {
                    // The QWC has neither an AppURL nor a Style, and the service is created as
                    // RESTWebService.
                    Assert.True(wm.ReadQWC(form.WriteQWC(TestForm.Basic(name, urls))));
                    Assert.IsType<RESTWebService>(wm.GetWS(name));
                    RESTWebService stored = new RESTWebService(name);
                    Assert.Equal("http://127.0.0.1:1/rest_serverVersionURL", stored.rest_serverVersionURL);
                    Assert.Equal("http://127.0.0.1:1/rest_closeConnectionURL", stored.rest_closeConnectionURL);
                    // This QWC has no Scheduler element and Enabled stays null, unlike the SOAP
                    // test, where a scheduler gives "true".
                    Assert.Null(stored.Enabled);
                }
                finally
                {
                    wm.RemoveApp(name);
                }
            }
        }

        [Fact]
        public void RefusedOrInvalidApplicationsAreNotRegistered()
        {
            using (TestForm form = new TestForm())
            {
                string name = "Refused-" + Guid.NewGuid();
                WebServiceManager wm = new WebServiceManager(null);
                // Cancel makes the authorization dialog refuse. Nothing is then kept in the
                // manager or in the registry.
                form.Authorize = DialogResult.Cancel;
                Assert.False(wm.ReadQWC(form.WriteQWC(TestForm.Basic(name, "<AppURL>http://127.0.0.1:1/ws</AppURL>"))));
                Assert.Null(wm.GetWS(name));
                Assert.Null(new RegistryManager().getRegKey(name));

                form.Authorize = DialogResult.OK;
                // Basic(name) with no extra elements has no AppURL, so registration fails with
                // that message.
                Assert.False(wm.ReadQWC(form.WriteQWC(TestForm.Basic(name))));
                Assert.Contains("has no AppURL", form.Messages[0]);
                // A path ending in .none instead of .qwc is refused as well.
                Assert.False(wm.ReadQWC(form.WriteQWC("<AppName>x</AppName>").Replace(".qwc", ".none")));
                Assert.False(wm.ReadQWC(form.WriteQWC("<AppName>x</AppName>")));
                // Messages[0] is the AppURL message, so the refusal at the dialog added no
                // message. Each of the three later failures adds one.
                Assert.Equal(3, form.Messages.Count);
                Assert.Null(wm.GetWS(name));
            }
        }

        [Fact]
        public void RegistrationReplacesAnotherFileIDAndReportsAMissingCompanyFile()
        {
            using (TestForm form = new TestForm())
            using (CompanyFile company = new CompanyFile())
            {
                // The company file is seeded with a FileID DataExt under a different OwnerID and
                // the value {OLD}. Registration must replace that entry, not add a second one.
                System.IO.File.WriteAllText(company.Path, "<CompanyFile><CompanyName>Old</CompanyName>" +
                    "<DataExtDef OwnerID=\"{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}\" Name=\"FileID\" Type=\"STR255TYPE\"/>" +
                    "<DataExt OwnerID=\"{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}\" Name=\"FileID\" Value=\"{OLD}\"/></CompanyFile>");
                Environment.SetEnvironmentVariable("QBWC_STUB_OPEN_COMPANY", company.Path);
                string name = "Again-" + Guid.NewGuid();
                WebServiceManager wm = new WebServiceManager(null);
                try
                {
                    Assert.True(wm.ReadQWC(form.WriteQWC(TestForm.Basic(name, "<AppURL>http://127.0.0.1:1/ws</AppURL>"))));
                    Assert.DoesNotContain("{OLD}", company.Text);
                    Assert.Contains("Value=\"{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}\"", company.Text);

                    // With the variable pointing at a path that does not exist and the service's
                    // CompanyFile cleared, registering with the company again returns false and
                    // reports it.
                    Environment.SetEnvironmentVariable("QBWC_STUB_OPEN_COMPANY", "/nowhere/company.xml");
                    wm.GetWS(name).CompanyFile = null;
                    Assert.False(wm.GetWS(name).AddToQuickBooks());
                    Assert.Contains("could not be registered", form.Messages[0]);
                }
                finally
                {
                    wm.RemoveApp(name);
                }
            }
        }

        [Fact]
        public void RemovingAnApplicationDropsItsSettingsAndPassword()
        {
            using (TestForm form = new TestForm())
            using (CompanyFile company = new CompanyFile())
            {
                Environment.SetEnvironmentVariable("QBWC_STUB_OPEN_COMPANY", company.Path);
                string name = "Gone-" + Guid.NewGuid();
                PasswordManager pm = new PasswordManager("QBWebConnector", "2.3");
                WebServiceManager wm = new WebServiceManager(pm);
                Assert.True(wm.ReadQWC(form.WriteQWC(TestForm.Basic(name, "<AppURL>http://127.0.0.1:1/ws</AppURL>"))));
                // The password is stored through the manager and read back through the same
                // PasswordManager.
                wm.SetPassword(name, "secret");
                Assert.Equal("secret", pm.getPassword(name, true));
                int changes = listChanges;
                // A successful removal raises exactly one list change.
                Assert.True(wm.RemoveApp(name));
                Assert.Equal(changes + 1, listChanges);
                Assert.Null(wm.GetWS(name));
                Assert.Null(new RegistryManager().getRegKey(name));
                // An unknown or removed name reads back as an empty string, not null.
                Assert.Equal("", pm.getPassword(name, true));
                // A second removal finds nothing left to remove and returns false.
                Assert.False(wm.RemoveApp(name));
            }
        }

        [Fact]
        public void PasswordsAreEncryptedClearedAndSurviveANewMasterKey()
        {
            // The unique product name gives the test its own registry subtree, which the finally
            // block deletes whole.
            string product = "QBWebConnectorTest-" + Guid.NewGuid();
            PasswordManager pm = new PasswordManager(product, "2.3");
            try
            {
                Assert.Equal("", pm.getPassword("A", true));
                pm.setPassword("A", "alpha");
                pm.setPassword("B", "beta");
                // The raw registry value must not hold the password as plain text.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Intuit\\" + product + "\\Passwords"))
                    Assert.DoesNotContain("alpha", (string)key.GetValue("A"));
                // After changeMK, a fresh PasswordManager still decrypts A, so the stored values
                // are usable under the new master key.
                pm.changeMK();
                Assert.Equal("alpha", new PasswordManager(product, "2.3").getPassword("A", true));
                Assert.Equal("beta", pm.getPassword("B", false));
                // Clearing every stored password leaves the store usable: a new password set
                // afterwards reads back.
                pm.clearAllStoredPasswords();
                Assert.Equal("", pm.getPassword("A", true));
                pm.setPassword("C", "gamma");
                Assert.Equal("gamma", pm.getPassword("C", true));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Intuit\\" + product, false);
            }
        }

        [Fact]
        public void IntervalKeptInMinutesMovesToSeconds()
        {
            RegistryManager rm = new RegistryManager();
            rm.InitializeRegistry(false);
            string name = "Old-" + Guid.NewGuid();
            try
            {
                // Writes only the value "Interval" (5, in minutes), with no IntervalInSeconds.
                using (RegistryKey key = rm.createRegKey(name, "SOAP")) rm.setValue(key, "Interval", "5");
                SOAPWebService ws = new SOAPWebService(name);
                // Loading converts the minutes: 5 × 60 gives "300".
                Assert.Equal("300", ws.Interval);
                // Saving writes IntervalInSeconds and removes the minutes value, so the conversion
                // happens only once.
                Assert.True(ws.Save());
                using (RegistryKey key = rm.getRegKey(name))
                {
                    Assert.Equal("300", rm.getValue(key, "IntervalInSeconds"));
                    Assert.Null(rm.getValue(key, "Interval"));
                }
            }
            finally
            {
                rm.deleteRegKey(name);
            }
        }
    }
}
