/*
 * Runs whole update cycles through a Session built for one binding style. Each test checks the
 * status left in s.WS, the calls the web application recorded in s.App.Received, and the lock
 * value left in the company file. Covered cases are a successful exchange with text that needs
 * form encoding, a refused password, a service asking to wait, runs that stop on a failed request,
 * connection, lock or FileID, and a scheduled run refusing interactive mode.
 */
using System;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// This is the same owner ID that TestForm.Basic writes into the QWC body, and it is used
        /// here to build a request for that owner.
        /// </summary>
        const string Owner = "{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}";

        /// <summary>
        /// The theory runs the same exchange once for each of the four binding styles.
        /// </summary>
        [Theory]
        [InlineData("Document")]
        [InlineData("DocWrapped")]
        [InlineData("RPC")]
        [InlineData("REST")]
        public void UpdateExchangesEveryRequestWithTheAccountingProgram(string style)
        {
            using (Session s = new Session(style))
            {
                // Text that a form must encode: '&', '+', '%', '=' and a letter outside ASCII.
                System.IO.File.WriteAllText(s.Company.Path, s.Company.Text.Replace("Rock Castle", "Rock &amp; Castle + 100% = Café"));
                s.App.Password = "se&cr+et%é";
                s.Wm.SetPassword(s.Name, s.App.Password);
                Assert.True(s.Update());
                // The application holds two requests, and both must be answered for the run to
                // report 100 and INFO.
                Assert.Equal("OK: 2 of 2 requests answered", s.WS.Slr);
                Assert.Equal(WSStatus.Level.INFO, s.WS.MsgSeverity);
                Assert.Equal(100, s.WS.UpdateStatus);
                Assert.Equal("Stand-in web application 1.0", s.WS.AppVersion);
                Assert.Contains("<CustomerQueryRs requestID=\"8\" statusCode=\"0\"", s.App.Responses[1]);
                // Received is a list of call name and parameter pairs, and Find returns the
                // parameters of the first sendRequestXML call.
                var send = s.App.Received.Find(c => c.Key == "sendRequestXML").Value;
                Assert.Contains("<CompanyName>Rock &amp; Castle + 100% = Café</CompanyName>", send["strHCPResponse"]);
                Assert.Equal("13", send["qbXMLMajorVers"]);
                Assert.Equal(s.Company.Path, send["strCompanyFileName"]);
                // After a successful run the company file is left unlocked.
                Assert.Contains("Value=\"UNLOCKED:", s.Company.Text);
                Assert.Empty(s.Form.Messages);
            }
        }

        [Fact]
        public void RefusedPasswordNothingToDoAndTheServicesWaitAndMinimum()
        {
            using (Session s = new Session("DocWrapped"))
            {
                // The scheduler is started so that the run sets NextRun from the wait the service
                // asks for.
                Session.StartScheduler();
                s.Wm.SetPassword(s.Name, "wrong");
                Assert.False(s.Update());
                Assert.Contains("refused the user name or password", s.WS.Llr);
                Assert.Equal(WSStatus.Level.ERROR, s.WS.MsgSeverity);
                Assert.DoesNotContain(s.App.Received, c => c.Key == "sendRequestXML");

                s.Wm.SetPassword(s.Name, "secret");
                // With no requests queued, the run ends without an exchange, and the service's
                // wait and minimum interval are what remain to check.
                s.App.Requests.Clear();
                s.App.SecondsToWait = "120";
                s.App.MinInterval = "900";
                Assert.True(s.Update());
                Assert.Equal("No data exchange required", s.WS.Llr);
                // The scheduler holds the next run back by the seconds the service asked for.
                Assert.InRange(Convert.ToInt32(s.WS.NextRun) - UtilityManager.secondSinceEpoc(DateTime.Now), 110, 120);
                Assert.Equal("900", s.WS.MinInterval);
            }
        }

        [Fact]
        public void FailedRequestFailedConnectionLockedOrForeignCompanyFileEndTheRun()
        {
            using (Session s = new Session("Document"))
            {
                // The second request modifies an extension named Missing, so request 2 fails and
                // UpdateStatus becomes -1.
                s.App.Requests[1] = new QBXMLHandler().BuildDataExtModRqXML("13.0", Owner, "Missing", "x");
                Assert.False(s.Update());
                Assert.Contains("Request 2 failed", s.WS.Llr);
                Assert.Equal(-1, s.WS.UpdateStatus);

                s.App.CompanyFile = "/nowhere/company.xml";
                Assert.False(s.Update());
                // The connectionError call carries a message that names the unreachable company
                // file path. Clearing CompanyFile afterwards lets later runs in this test reach
                // the file again.
                Assert.Contains(s.App.Received, c => c.Key == "connectionError" && c.Value["message"].Contains("/nowhere/company.xml"));
                Assert.Contains("could not be reached", s.WS.Llr);
                s.App.CompanyFile = "";

                string text = s.Company.Text;
                // Replacing this machine's unlocked value with a lock held by OTHERPC stops the
                // run with a warning.
                System.IO.File.WriteAllText(s.Company.Path, text.Replace("Value=\"UNLOCKED:" + Environment.MachineName + "\"", "Value=\"LOCKED:OTHERPC:1\""));
                Assert.False(s.Update());
                Assert.Contains("another machine", s.WS.Llr);
                Assert.Equal(WSStatus.Level.WARNING, s.WS.MsgSeverity);

                // The text comes from before the foreign lock was written, so this write also
                // clears that lock. Only the FileID differs, and the run still leaves the file
                // unlocked.
                System.IO.File.WriteAllText(s.Company.Path, text.Replace("{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}", "{OTHER}"));
                Assert.False(s.Update());
                Assert.Contains("FileID differs", s.WS.Llr);
                Assert.Contains("Value=\"UNLOCKED:", s.Company.Text);
            }
        }

        [Fact]
        public void ScheduledRunRejectsInteractiveMode()
        {
            using (Session s = new Session("RPC"))
            {
                // The application switches to interactive mode. A scheduled run reports
                // interactiveRejected and never asks for the interactive URL.
                s.App.Interactive = true;
                Assert.False(s.Update());
                Assert.Contains(s.App.Received, c => c.Key == "interactiveRejected");
                Assert.DoesNotContain(s.App.Received, c => c.Key == "getInteractiveURL");
            }
        }
    }
}
