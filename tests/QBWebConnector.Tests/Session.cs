/*
 * Sets up one registered application for a test. It picks a free loopback port, starts a
 * WebApplication there with two queued queries, registers the application from a QWC file for SOAP
 * or REST, and stores the password "secret". Tests reach the live service through WS and run an
 * update synchronously through Update. Dispose removes the application before stopping the web
 * application and deleting the files.
 */
using System;
using System.Net;
using System.Net.Sockets;
using QBWebConnector;
using StubWebApp;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// A registered application served by the stand-in web application, on a company file of
    /// the stand-in accounting program; removed at the end.
    /// </summary>
    sealed class Session : IDisposable
    {
        public readonly TestForm Form = new TestForm();
        public readonly CompanyFile Company = new CompanyFile();
        public readonly WebApplication App;
        public readonly WebServiceManager Wm = new WebServiceManager(new PasswordManager("QBWebConnector", "2.3"));
        public readonly string Name = "Update-" + Guid.NewGuid();

        public Session(string style, string extra = "")
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped again
            // so WebApplication can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            App = new WebApplication(port);
            App.Requests.Add(Query);
            // The second query differs only in requestID, 8 instead of 7, since 7 appears nowhere
            // else in Query.
            App.Requests.Add(Query.Replace("7", "8"));
            Environment.SetEnvironmentVariable("QBWC_STUB_OPEN_COMPANY", Company.Path);
            string where = "";
            if (style == "REST")
                foreach (string u in QWCReader.RestURLs) where += "<" + u + ">http://127.0.0.1:" + port + "/rest/" + u.Substring(5, u.Length - 8) + "</" + u + ">";
            else
                where = "<AppURL>http://127.0.0.1:" + port + "/soap</AppURL><Style>" + style + "</Style>";
            Assert.True(Wm.ReadQWC(Form.WriteQWC(TestForm.Basic(Name, where + extra))));
            Wm.SetPassword(Name, "secret");
        }

        public const string Query = "<?xml version=\"1.0\"?><?qbxml version=\"13.0\"?><QBXML><QBXMLMsgsRq onError=\"stopOnError\"><CustomerQueryRq requestID=\"7\"/></QBXMLMsgsRq></QBXML>";

        /// <summary>
        /// The one scheduler of the test run (a second one would run every schedule twice).
        /// </summary>
        public static ScheduleManager StartScheduler()
        {
            // Reuses ScheduleManager.Current when it is set, so only one scheduler ever exists.
            return ScheduleManager.Current ?? new ScheduleManager(new PasswordManager("QBWebConnector", "2.3"));
        }

        /// <summary>
        /// Looked up on each access, so it returns whatever object the manager holds now.
        /// </summary>
        public IWebService WS { get { return Wm.GetWS(Name); } }

        public bool Update()
        {
            // Join blocks until the update thread ends. The update must have used this same
            // service instance.
            Wm.Update(Name, false).Join();
            Assert.Same(WS, Wm.LastUpdateWS);
            return Wm.LastUpdateSuccess;
        }

        public void Dispose()
        {
            // The application is removed first, while the web application and company file still
            // exist.
            Wm.RemoveApp(Name);
            App.Dispose();
            Company.Dispose();
            Form.Dispose();
        }
    }
}
