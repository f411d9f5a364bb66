using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QBWebConnector.Tests
{
    /// <summary>
    /// Stands in for the window: answers the authorization dialog and records MM's messages
    /// (answering each with its first button).
    /// </summary>
    public sealed class TestForm : IQBWCForm, IDisposable
    {
        public DialogResult Authorize = DialogResult.OK;
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Authorized = new List<string>();
        private readonly List<string> files = new List<string>();

        public TestForm()
        {
            QBWCController.GetController().setForm(this);
            new RegistryManager().InitializeRegistry(false);
        }

        public DoAuthorizeQWC AuthorizeQWCDelegate
        {
            get { return qwc => { Authorized.Add(qwc.AppName); return Authorize; }; }
        }

        public DoShowMessageDialog ShowMessageDelegate
        {
            get { return form => { Messages.Add(((MM.MessageForm)form).Message); return ((Button)form.AcceptButton).DialogResult; }; }
        }

        /// <summary>
        /// Writes a .QWC file with the given elements (a name ending in URL inside Scheduler is
        /// not used here); it is deleted at the end.
        /// </summary>
        public string WriteQWC(string body)
        {
            string path = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid() + ".qwc");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><QBWCXML>" + body + "</QBWCXML>");
            files.Add(path);
            return path;
        }

        public static string Basic(string name, string extra = "")
        {
            return "<AppName>" + name + "</AppName><AppID>ID1</AppID><AppDescription>Orders</AppDescription>" +
                "<AppSupport>http://127.0.0.1/support</AppSupport><UserName>user</UserName>" +
                "<OwnerID>{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}</OwnerID><FileID>{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}</FileID>" +
                "<QBType>QBFS</QBType>" + extra;
        }

        public void Dispose()
        {
            QBWCController.GetController().setForm(null);
            foreach (string f in files) File.Delete(f);
        }
    }
}
