/*
 * Builds the About dialog entirely in code. OK closes the dialog through its DialogResult, while
 * Contact support sets SendSupportEmail and calls Close, so after ShowDialog the caller reads
 * SendSupportEmail to tell the two apart.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PrivoRia.Forms
{
    /// <summary>
    /// The About box: product name and version. "Contact support" closes it with
    /// SendSupportEmail set, and the caller then sends the log files.
    /// </summary>
    public class CMAbout : Form
    {
        public CMAbout()
        {
            Text = "About PrivoRia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // The chained assignment sets all three properties to false.
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 130);

            var labelProduct = new Label { Text = "PrivoRia for Outlook", Font = new Font(Font, FontStyle.Bold), Location = new Point(12, 12), AutoSize = true };
            // The version is read from the running add-in when the dialog is constructed.
            var labelVersion = new Label { Name = "labelVersion", Text = "Version " + AddinModule.CurrentInstance.GetAddinVersion(), Location = new Point(12, 40), AutoSize = true };
            var buttonSupport = new Button { Text = "Contact support", Location = new Point(12, 90), Size = new Size(120, 25) };
            // Close on a modal form leaves its DialogResult as Cancel, so the support request is
            // carried only by SendSupportEmail.
            buttonSupport.Click += (sender, e) => { SendSupportEmail = true; Close(); };
            var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 90) };
            Controls.AddRange(new Control[] { labelProduct, labelVersion, buttonSupport, buttonOK });
            // Enter presses OK.
            AcceptButton = buttonOK;
        }

        /// <summary>
        /// The property is false by default, and only the support button sets it.
        /// </summary>
        public bool SendSupportEmail { get; private set; }
    }
}
