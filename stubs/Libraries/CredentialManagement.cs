// Stand-in for CredentialManagement (Windows Credential Manager wrapper): credentials kept in a per-user
// XML file under ApplicationData, passwords protected with ProtectedData (CurrentUser), plus a WinForms prompt.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace CredentialManagement
{
    public enum CredentialType { Generic = 1 }
    /// <summary>
    /// Only LocalComputer exists here; the library's PersistanceType also has Session and
    /// Enterprise.
    /// </summary>
    public enum PersistanceType { LocalComputer = 2 }
    public enum DialogResult { OK = 1, Cancel = 2 }

    public class Credential
    {
        private static readonly object Sync = new object();
        private static string StorePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManagement", "credentials.xml");

        public Credential() { }
        public Credential(string username, string password, string target, CredentialType type)
        { Username = username; Password = password; Target = target; Type = type; }

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public CredentialType Type { get; set; } = CredentialType.Generic;
        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;

        public bool Exists() { lock (Sync) return Find(Read()) != null; }

        public bool Load()
        {
            lock (Sync)
            {
                var e = Find(Read());
                if (e == null) return false;
                Username = (string)e.Attribute("username");
                Password = Unprotect((string)e.Attribute("password"));
                PersistanceType = (PersistanceType)Enum.Parse(typeof(PersistanceType), (string)e.Attribute("persistance"));
                return true;
            }
        }

        public bool Save()
        {
            if (string.IsNullOrEmpty(Target)) throw new InvalidOperationException("Target must be set.");
            lock (Sync)
            {
                var doc = Read();
                Find(doc)?.Remove();
                doc.Root.Add(new XElement("credential", new XAttribute("target", Target), new XAttribute("type", Type),
                    new XAttribute("persistance", PersistanceType), new XAttribute("username", Username ?? ""),
                    new XAttribute("password", Protect(Password ?? "")), new XAttribute("lastWriteTime", DateTime.UtcNow.ToString("o"))));
                Write(doc);
                return true;
            }
        }

        public bool Delete()
        {
            lock (Sync)
            {
                var doc = Read();
                var e = Find(doc);
                if (e == null) return false;
                e.Remove();
                Write(doc);
                return true;
            }
        }

        private XElement Find(XDocument doc) => doc.Root.Elements("credential").FirstOrDefault(e =>
            string.Equals((string)e.Attribute("target"), Target, StringComparison.OrdinalIgnoreCase) && (string)e.Attribute("type") == Type.ToString());

        private static XDocument Read() => File.Exists(StorePath) ? XDocument.Load(StorePath) : new XDocument(new XElement("credentials"));

        private static void Write(XDocument doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            var tmp = StorePath + ".tmp";
            doc.Save(tmp);
            if (File.Exists(StorePath)) File.Delete(StorePath);
            File.Move(tmp, StorePath);
        }

        private static string Protect(string s) => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s), null, DataProtectionScope.CurrentUser));
        private static string Unprotect(string s) => Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(s), null, DataProtectionScope.CurrentUser));
    }

    public class VistaPrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool GenericCredentials { get; set; }
        public bool ShowSaveCheckBox { get; set; }

        /// <summary>
        /// The state of the remember checkbox is never read back, so the user's choice is lost; the
        /// library's prompt reports it through SaveChecked.
        /// </summary>
        public DialogResult ShowDialog()
        {
            using (var form = new Form { Text = Title ?? "", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
                                         MinimizeBox = false, MaximizeBox = false, ClientSize = new System.Drawing.Size(420, 230) })
            {
                var message = new Label { Text = Message ?? "", Bounds = new System.Drawing.Rectangle(12, 10, 396, 90) };
                var userLabel = new Label { Text = GenericCredentials ? "User name:" : "Windows user name:", Bounds = new System.Drawing.Rectangle(12, 108, 120, 20) };
                var user = new TextBox { Name = "txtUsername", Text = Username ?? "", Bounds = new System.Drawing.Rectangle(136, 105, 272, 22) };
                var passLabel = new Label { Text = "Password:", Bounds = new System.Drawing.Rectangle(12, 138, 120, 20) };
                var pass = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true, Bounds = new System.Drawing.Rectangle(136, 135, 272, 22) };
                var save = new CheckBox { Text = "Remember my credentials", Visible = ShowSaveCheckBox, Bounds = new System.Drawing.Rectangle(136, 162, 272, 22) };
                var ok = new Button { Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK, Bounds = new System.Drawing.Rectangle(252, 195, 75, 25) };
                var cancel = new Button { Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel, Bounds = new System.Drawing.Rectangle(333, 195, 75, 25) };
                form.Controls.AddRange(new Control[] { message, userLabel, user, passLabel, pass, save, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Shown += (s, e) => (user.Text.Length > 0 ? pass : user).Focus();
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK) return DialogResult.Cancel;
                Username = user.Text;
                Password = pass.Text;
                return DialogResult.OK;
            }
        }
    }
}
