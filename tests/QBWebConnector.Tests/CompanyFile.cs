using System;
using System.IO;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// A company file for the accounting program's stand-in, deleted at the end of the test.
    /// </summary>
    public sealed class CompanyFile : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "company-" + Guid.NewGuid() + ".xml");

        public CompanyFile(string name = "Rock Castle")
        {
            File.WriteAllText(Path, "<CompanyFile><CompanyName>" + name + "</CompanyName></CompanyFile>");
            new RegistryManager().InitializeRegistry(false);
        }

        public string Text
        {
            get { return File.ReadAllText(Path); }
        }

        /// <summary>
        /// ISessionManager.NewSession for the accounting program with file mode "do not care": the
        /// mode's enum is an embedded interop type that another assembly cannot name.
        /// </summary>
        public static Guid NewSession(Interface.SessionManager.ISessionManager sm, string appID, string appName, string companyFile, params object[] rest)
        {
            foreach (var m in typeof(Interface.SessionManager.ISessionManager).GetMethods())
            {
                var ps = m.GetParameters();
                if (m.Name != "NewSession" || ps.Length != 4 + rest.Length || !ps[3].ParameterType.IsEnum) continue;
                object[] args = new object[ps.Length];
                args[0] = appID; args[1] = appName; args[2] = companyFile;
                args[3] = Enum.ToObject(ps[3].ParameterType, 2);
                rest.CopyTo(args, 4);
                try { return (Guid)m.Invoke(sm, args); }
                catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            }
            throw new MissingMethodException("NewSession");
        }

        public void Dispose()
        {
            File.Delete(Path);
        }
    }
}
