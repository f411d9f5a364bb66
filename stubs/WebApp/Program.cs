// STAND-IN web application's start: see WebApplication.cs.
using System;

namespace StubWebApp
{
    public static class Program
    {
        /// <summary>
        /// StubWebApp.exe --port N [--user U] [--password P] [--company PATH] [--wait S]
        ///                [--min-interval S] [--interactive] [request.xml ...]
        /// Each request file holds one qbXML request document to hand out.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = 8088;
            string user = "user", password = "secret", company = "", wait = null, min = null;
            bool interactive = false;
            var requests = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--user": user = args[++i]; break;
                    case "--password": password = args[++i]; break;
                    case "--company": company = args[++i]; break;
                    case "--wait": wait = args[++i]; break;
                    case "--min-interval": min = args[++i]; break;
                    case "--interactive": interactive = true; break;
                    default: requests.Add(System.IO.File.ReadAllText(args[i])); break;
                }
            }
            using (var app = new WebApplication(port) { User = user, Password = password, CompanyFile = company, SecondsToWait = wait, MinInterval = min, Interactive = interactive })
            {
                app.Requests.AddRange(requests);
                Console.WriteLine("Serving SOAP at http://127.0.0.1:" + port + "/soap and REST at http://127.0.0.1:" + port + "/rest/<call>. Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
