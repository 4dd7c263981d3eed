/*
 * Lets the user choose a sender and exposes the resolved Redemption address entry through
 * SendOnBehalfOf, which callers read after the dialog returns OK. A sender is set either by the
 * address-book picker behind the From button or by resolving the typed text through Enter, Ctrl+K
 * or the validate button, and success underlines the text. Editing the text so it no longer equals
 * the resolved name clears SendOnBehalfOf and the underline. OK closes the dialog only while
 * SendOnBehalfOf is non-null.
 */
using Redemption;
using System;
using System.Windows.Forms;

namespace RenvaZo.Dialogs
{
    public partial class SendFrom : Form
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.Dialogs.SendFrom");

        public SendFrom()
        {
            this.InitializeComponent();

            // Handle the shortcut key to validate the entered username
            this.txtFrom.KeyDown += this.txtFrom_KeyDown;
        }

        /// <summary>
        /// Null until a sender is picked or resolved; cmdOK_Click refuses to close with OK while it
        /// is null, and txtFrom_EditValueChanged sets it back to null.
        /// </summary>
        public RDOAddressEntry SendOnBehalfOf { get; set; }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void cmdFrom_Click(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                RDORecipients rec = null;
                try
                {
                    // One originator selector with single selection means at most one recipient
                    // comes back.
                    var selNamesDiag = Objects.RedemptionUtils.RedemptionSession.GetSelectNamesDialog();
                    selNamesDiag.NumberOfRecipientSelectors = 1;
                    selNamesDiag.ActiveRecipientSelector = rdoMailRecipientType.olOriginator;
                    selNamesDiag.AllowMultipleSelection = false;

                    selNamesDiag.ForceResolution = true; // Won't allow the user to dismiss the dialog without resolving the choice.
                    selNamesDiag.SetDefaultDisplayMode(rdoDefaultSelectNamesDisplayMode.olDefaultSingleName);

                    // Show the names dialog
                    selNamesDiag.Caption = "Choose Sender";
                    selNamesDiag.Display();

                    // A null collection and an empty one both mean no choice was made, and
                    // SendOnBehalfOf keeps whatever value it had before.
                    if (selNamesDiag.Recipients == null)
                    {
                        Log.Verbose("RDOSelectNamesDialog dismissed");
                        return;
                    }

                    rec = selNamesDiag.Recipients;
                    if (rec.Count == 0)
                    {
                        Log.Verbose("RDOSelectNamesDialog dismissed/none selected");
                        return;
                    }

                    try
                    {
                        // Redemption collections are 1-based, so index 1 is the single selected
                        // recipient.
                        this.SendOnBehalfOf = rec[1].AddressEntry;

                        if (this.SendOnBehalfOf == null)
                        {
                            Log.Error("Unexpected - null AddressEntry");
                            return;
                        }

                        // Setting Text raises EditValueChanged, and because SendOnBehalfOf is
                        // assigned first, the text already equals its Name and the handler keeps
                        // the entry instead of clearing it.
                        this.txtFrom.Text = this.SendOnBehalfOf.Name; // Get first name, last name, etc.

                        // The underline marks the text as resolved; txtFrom_EditValueChanged
                        // switches it back to Regular when the entry is dropped.
                        var newFont = new System.Drawing.Font(this.txtFrom.Font, System.Drawing.FontStyle.Underline);
                        this.txtFrom.Font = newFont;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return;
                }
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (this.SendOnBehalfOf != null)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            MessageBox.Show("You must first validate the user you typed in (e.g. CTRL+K or Enter).", "Invalid Sender", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.txtFrom.Focus();
        }

        private void txtFrom_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Ctrl+K resolves the typed text in place, and Handled keeps the key from its
            // default processing.
            if (e.KeyCode == Keys.Enter || (e.KeyCode == Keys.K && e.Control))
            {
                ValidateSender();
                e.Handled = true;
            }

            // Only Enter and Ctrl+K are marked handled; other keys keep their normal editing
            // behaviour, so keep this in mind before adding other shortcuts.
        }

        private void txtFrom_EditValueChanged(object sender, EventArgs e)
        {
            // Someone changed the txt, erase the cache of the resolved user
            if (this.SendOnBehalfOf != null && this.txtFrom.Text != this.SendOnBehalfOf.Name)
            {
                // This reset runs whenever the text no longer matches the resolved sender; an edit
                // that leaves the resolved name in place keeps SendOnBehalfOf and the underline.
                if (this.DialogResult == DialogResult.OK)
                {
                    this.DialogResult = DialogResult.Cancel; // Only enable cmdOK when the user resolves.
                }

                // Clearing forces a new pick or validation before OK is accepted; for example, if
                // the resolved name is "Jane Doe" and the user deletes the final "e", the text no
                // longer matches, so the entry is dropped and the font returns to Regular.
                this.SendOnBehalfOf = null;

                var newFont = new System.Drawing.Font(this.txtFrom.Font, System.Drawing.FontStyle.Regular);
                this.txtFrom.Font = newFont;
            }
        }

        private void txtValidate_Click(object sender, EventArgs e)
        {
            ValidateSender();
        }

        private void ValidateSender()
        {
            RDOAddressEntry res = null;
            try
            {
                // Nothing typed - don't mark this as invalid.
                if (string.IsNullOrEmpty(this.txtFrom.Text))
                {
                    return;
                }

                this.Cursor = Cursors.WaitCursor;

                // Only a non-null result is stored. A null result leaves the state unchanged and
                // shows no message, while an exception shows the warning below. The text is not
                // replaced with res.Name, so if "jdoe" resolves to "Jane Doe", any later edit
                // clears the entry unless the text then equals "Jane Doe".
                res = Objects.RedemptionUtils.RedemptionSession.AddressBook.ResolveName(this.txtFrom.Text, false, null);
                if (res != null)
                {
                    this.SendOnBehalfOf = res;
                    var newFont = new System.Drawing.Font(this.txtFrom.Font, System.Drawing.FontStyle.Underline);
                    this.txtFrom.Font = newFont;
                }
            }
            catch (Exception ex)
            {
                // {0} receives the exception and {1} the typed text.
                Log.WarnFormat("User '{1}' not resolved: {0}", ex, this.txtFrom.Text);
                MessageBox.Show("The mailbox could not be resolved.", "Invalid User", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Runs on every path, so the wait cursor never stays on after a failed resolve.
                this.Cursor = Cursors.Default;
            }
        }
    }
}
