/*
 * Shows a fixed-size modal notice whose text GetText picks from a MessageType value. When the form
 * closes, a ticked check box reports that message type to the add-in module's ToggleMessageStatus
 * with true. The constructor builds every control by hand, and OK doubles as the accept button, so
 * Enter closes the dialog too. An exception from the module call is logged and swallowed, so
 * closing always completes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TracerX;

namespace PrivoRia.Forms
{
    /// <summary>
    /// A modal notice about tracking. The "Don't show this again" box is passed to
    /// AddinModule.ToggleMessageStatus when the dialog closes.
    /// </summary>
    public class CMMessage : Form
    {
        private static readonly Logger Log = Logger.GetLogger("AddIn.CMMessage");

        public enum MessageType
        {
            EmailFormatMessageBefore,
            EmailFormatMessageAfter,
            DownloadExternalContentMessage,
            MultipleOutlookWindowsMessage,
            NetworkError
        }

        /// <summary>
        /// Kept so that OnFormClosed can report which notice the user chose to hide.
        /// </summary>
        private readonly MessageType messageType;
        private readonly CheckBox checkBoxDontShowAgain;

        public CMMessage(MessageType messageType)
        {
            this.messageType = messageType;
            Text = "PrivoRia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 150);

            var labelMessage = new Label { Text = GetText(messageType), Location = new Point(12, 12), Size = new Size(396, 70) };
            checkBoxDontShowAgain = new CheckBox { Text = "Don't show this again", Location = new Point(12, 88), AutoSize = true };
            // Giving the button a DialogResult closes the modal dialog with that result, with no
            // Click handler needed.
            var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 115) };
            Controls.AddRange(new Control[] { labelMessage, checkBoxDontShowAgain, buttonOK });
            AcceptButton = buttonOK;
        }

        /// <summary>
        /// NetworkError has no case of its own, so it and any value outside the four named cases
        /// get the default text instead of an exception.
        /// </summary>
        internal static string GetText(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.EmailFormatMessageBefore:
                    return "This email is in plain-text format, so it can't be tracked. Switch it to HTML to track it.";
                case MessageType.EmailFormatMessageAfter:
                    return "This email was sent in plain-text format, so it will not be tracked.";
                case MessageType.DownloadExternalContentMessage:
                    return "Outlook does not download external content for this email, so its opens can't be tracked.";
                case MessageType.MultipleOutlookWindowsMessage:
                    return "More than one Outlook window is open. The sidebar follows the active window.";
                default:
                    return "PrivoRia can't reach its server. Your email will not be tracked until the connection is back.";
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // The box is read only after the dialog has closed. An unticked box makes no call,
                // so this dialog can hide a notice but never turns one back on.
                if (checkBoxDontShowAgain.Checked)
                {
                    AddinModule.CurrentInstance.ToggleMessageStatus(messageType, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Runs after the try block, so FormClosed subscribers are still notified when the
            // module call throws.
            base.OnFormClosed(e);
        }
    }
}
