/*
 * Runs an Outlook compose-window form region that turns a draft carrying the CM-MMItem user
 * property into a server-side mail merge campaign. Merge state lives in user properties on the
 * MailItem: LoadCustomFieldData reads them once the inspector wrapper is attached,
 * UpdateCustomFieldsData writes them and DeleteCustomFields removes them. Recipients come from an
 * imported CSV or from the draft's own recipients, which ProcessRecipients expands into a
 * generated CSV. mailItem_Send cancels Outlook's send, and a one-second timer then calls
 * StartMailMerge. StartMailMerge uploads through UploadData, submits through SubmitDraft and
 * closes the draft on success, while several setters mirror state into the shared composeWrapper.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows.Forms;
using AddinExpress.OL;
using PrivoRia.Forms;
using PrivoRia.Objects;
using RenvaZo.Objects;
using CsvHelper;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Exception = System.Exception;
using Folder = Microsoft.Office.Interop.Outlook.Folder;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Outlook = Microsoft.Office.Interop.Outlook;
using TimeZone = System.TimeZone;
using UserProperty = Microsoft.Office.Interop.Outlook.UserProperty;

#endregion

namespace PrivoRia.Regions
{
    public partial class CloudMailMergeRegion : ADXOlForm
    {
        #region "mail merge message headers"

        /// <summary>
        /// Names of the Outlook user properties that keep merge state on the draft. Find, Add and
        /// Delete below look them up by this exact text, so renaming one leaves values already
        /// stored on existing drafts unreachable.
        /// </summary>
        internal const string CMMMCampaignID = "CM-MMCampaignID";
        internal const string CMMMCSVFilePath = "CM-MMCSVFilePath";
        /// <summary>
        /// Marker property: InitializeMailItem hides the region and returns false for any item that
        /// lacks it, and DeleteCustomFields is the only code here that removes it.
        /// </summary>
        internal const string CMMMItem = "CM-MMItem";
        internal const string CMMMImportedHTMLFilePath = "CM-MMImportedHTMLFilePath";
        /// <summary>
        /// The key text, including its trailing space, is what Find and Add match, so any other
        /// code reading this property has to use the same string.
        /// </summary>
        internal const string CMMMNumberOfRecipients = "CM-MMNumberOfRecipients ";
        internal const string CMMMRecipListID = "CM-MMRecipListID";
        /// <summary>
        /// Stored as an olDateTime property; when it is absent, LoadCustomFieldData reads the
        /// schedule back as DateTime.MinValue, the value that means not scheduled in this class.
        /// </summary>
        internal const string CMMMSendLaterDateTime = "CM-MMSendLaterDateTime";
        internal const string CMMMUseAggregateRecipients = "CM-MMUseAggregateRecipients";
        internal const string CMMMUserTimezone = "CM-MMUserTimezone";

        #endregion

        /// <summary>
        /// Where recipients come from: either the draft's own recipient list, expanded by
        /// ProcessRecipients into a generated CSV, or a CSV file the user imported.
        /// LoadCustomFieldData picks CSVRecipients whenever a stored recipient-list ID exists.
        /// </summary>
        public enum MailMergeRecipientModes
        {
            OutlookRecipients = 0,
            CSVRecipients = 1
        }

        /// <summary>
        /// New means no list ID, campaign ID, schedule or aggregate flag was found on the draft,
        /// and StartMailMerge POSTs a new campaign. Update means at least one of them was found,
        /// and StartMailMerge PUTs to the stored campaign ID instead.
        /// </summary>
        internal enum MailMergeEditModes
        {
            New = 0,
            Update = 1
        }

        #region Properties

        private bool _enableDDGContactDetailsRetrieval;
        private bool _enableDDGProcessing;
        private MailMergeEditModes _mailMergeEditMode;

        private int _numberOfRecipients;
        private bool _rescheduling;
        /// <summary>
        /// DateTime.MinValue here means no scheduled send; the checks below compare against it
        /// instead of using a nullable value.
        /// </summary>
        private DateTime _sendLaterDateTime;
        private bool _useAggregateRecipients;
        private bool _useWindowsCredentials;

        /// <summary>
        /// Static logger shared by every instance of the region; its VerboseCall and DebugCall
        /// scopes wrap many of the methods below.
        /// </summary>
        protected static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("CloudMailMergeFieldsRegion");

        /// <summary>
        /// Outlook inspector hosting this region, cast from InspectorObj on the first
        /// InitializeMailItem that needs it and kept afterwards.
        /// </summary>
        protected Inspector _inspector;
        /// <summary>
        /// Add-in wrapper for the inspector. It is assigned through the InspWrapper property, so
        /// that attaching it also loads the stored merge properties.
        /// </summary>
        internal InspectorWrapper _inspWrapper;
        /// <summary>
        /// The draft being merged; every user-property read and write goes through it, so most
        /// methods assume InitializeMailItem has already set it.
        /// </summary>
        protected MailItem _mailItem;
        /// <summary>
        /// State shared with the inspector wrapper: toggle flags for tracking, aggregate, DDG and
        /// credentials, the pending-change and rescheduling flags, and the imported HTML file.
        /// Several setters here push values into it, and ProcessRecipients and
        /// UpdateCustomFieldsData dereference it without a null check.
        /// </summary>
        internal MailItemWrapperCompose composeWrapper;

        /// <summary>
        /// Set by BeforeDelete so that the Close which follows a delete skips all merge
        /// bookkeeping.
        /// </summary>
        private bool deleting;
        /// <summary>
        /// Guards the one-time part of the inspector-activate handler. It stays false while
        /// InitializeMailItem fails there, so a failed attempt is tried again on the next
        /// activation.
        /// </summary>
        private bool inspectorActivated;
        /// <summary>
        /// Created on the first Outlook-recipient rebuild and reused afterwards; StartMailMerge
        /// also reads its member count and distribution lists from it.
        /// </summary>
        private RecipientProcessor recipientProcessor;
        /// <summary>
        /// Created on the first send and reused for later sends; it fires once per send because the
        /// tick handler stops it.
        /// </summary>
        private Timer sendTimer;
        /// <summary>
        /// True while StartMailMerge runs. mailItem_Close and CheckBasicValidityOfEmail behave
        /// differently while it is set, which matters because StartMailMerge closes the item
        /// itself.
        /// </summary>
        protected bool submitting;
        /// <summary>
        /// Becomes true after an HTTP call fails with proxy authentication required, and then stays
        /// true for every later upload and submit made from this region.
        /// </summary>
        private bool useProxy;

        /// <summary>
        /// Designer component container, disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Interface overrides

        /// <summary>
        /// Attaching a wrapper does more than store it. It adopts the wrapper's ComposeWrapper,
        /// switches open tracking on, refreshes control states and loads the merge properties from
        /// the item. A second non-null assignment is ignored once both wrappers are set, and
        /// assigning null only clears the field.
        /// </summary>
        internal virtual InspectorWrapper InspWrapper
        {
            get { return _inspWrapper; }

            set
            {
                using (Log.VerboseCall())
                {
                    try
                    {
                        // Ignoring repeat assignments keeps LoadCustomFieldData from re-reading
                        // the item and replacing in-memory values with what is stored on the item.
                        if (value != null && _inspWrapper != null && composeWrapper != null)
                        {
                            Log.Debug("Wrapper already initialized - leaving;");
                            return;
                        }

                        _inspWrapper = value;
                        if (value != null)
                        {
                            Log.Verbose("InspWrapper set");

                            if (composeWrapper == null && value.ComposeWrapper != null)
                            {
                                Log.Debug("Fallback - composeWrapper wasn't set - now it is!");
                            }

                            // Always replaces composeWrapper with the new wrapper's, even if
                            // InitializeMailItem set one earlier, so it can become null here.
                            composeWrapper = value.ComposeWrapper;

                            if (composeWrapper != null)
                            {
                                // Open tracking is switched on each time a wrapper is attached;
                                // StartMailMerge later sends this flag to the server as
                                // track_opens.
                                composeWrapper.TrackEmailPressed = true;
                                composeWrapper.UpdateControlStates();
                            }
                            else
                            {
                                Log.Warn("value.ComposeWrapper is null!");
                            }

                            // Runs with whatever _mailItem holds. If it is still null, the read
                            // fails inside LoadCustomFieldData's own catch and nothing is loaded.
                            LoadCustomFieldData();
                        }
                        else
                        {
                            Log.Verbose("Setting _inspWrapper to null - expected (depending on *when*)");
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only view of _mailItem, which is assigned only inside InitializeMailItem.
        /// </summary>
        internal MailItem MailItem
        {
            get { return _mailItem; }
        }

        /// <summary>
        /// Setting the schedule marks a pending change, but only in Update mode and only when the
        /// value differs. It also redraws the schedule banner: any value other than MinValue shows
        /// the label and the Clear button, and MinValue hides both.
        /// </summary>
        internal virtual DateTime SendLaterDateTime
        {
            get { return _sendLaterDateTime; }
            set
            {
                // Precondition: composeWrapper must be set whenever the region is in Update mode,
                // because it is dereferenced here. During LoadCustomFieldData the edit mode still
                // holds its previous value (New on the first load), so loading a stored date does
                // not flag a change.
                if (value != _sendLaterDateTime && MailMergeEditMode == MailMergeEditModes.Update)
                {
                    composeWrapper.MailMergeChangesPending = true;
                    Log.DebugFormat("SendLater date changed from {0} to {1}", _sendLaterDateTime, value);
                }

                _sendLaterDateTime = value;

                if (value != DateTime.MinValue)
                {
                    // ToShortDateString and ToShortTimeString use the current culture, so the
                    // banner follows the user's regional format. The MailMergeEditMode setter may
                    // replace this text in Update mode.
                    lblSendLater.Text = "Your merge has been scheduled for " + value.ToShortDateString() + " " +
                                        value.ToShortTimeString() +
                                        "; it will be queued for that time after you click the OK button!";
                    layoutControlItemSendLater.Visibility = LayoutVisibility.Always;

                    layoutControlItemClearSendLater.Visibility = LayoutVisibility.Always;
                }
                else
                {
                    layoutControlItemClearSendLater.Visibility = LayoutVisibility.Never;
                    layoutControlItemSendLater.Visibility = LayoutVisibility.Never;
                }

                // Forces the layout to re-measure after the visibility changes above.
                layoutControl1.Refresh();
            }
        }

        /// <summary>
        /// True when an Update-mode draft already has a schedule. It makes SubmitDraft include
        /// send_at and user_timezone in the PUT, relabels the dialog button, and stops
        /// StartMailMerge from rewriting the properties after a successful submit. The value is
        /// mirrored into composeWrapper when one exists.
        /// </summary>
        private bool Rescheduling
        {
            get { return _rescheduling; }
            set
            {
                _rescheduling = value;

                if (composeWrapper != null)
                {
                    composeWrapper.ReschedulingMailMerge = value;
                }
            }
        }

        /// <summary>
        /// The label always shows the count, but the header item is visible only in CSV mode with a
        /// non-zero count. Visibility is decided from MailMergeRecipientMode at the moment of the
        /// set, so the mode has to be assigned first. ImportCSV, for example, sets CSV mode before
        /// it assigns the line count.
        /// </summary>
        protected int NumberOfRecipients
        {
            get { return _numberOfRecipients; }
            set
            {
                Log.Debug(string.Format("Recipients change: {0} to {1}", _numberOfRecipients, value));
                _numberOfRecipients = value;
                lblRecipient.Text = string.Format("# of CSV recipients: {0}", NumberOfRecipients);

                if (MailMergeRecipientMode == MailMergeRecipientModes.OutlookRecipients)
                {
                    layoutControlItemHeader.Visibility = LayoutVisibility.Never;
                }
                else
                {
                    layoutControlItemHeader.Visibility = NumberOfRecipients == 0
                                                              ? LayoutVisibility.Never
                                                              : LayoutVisibility.Always;
                }
            }
        }

        /// <summary>
        /// Mirrors the flag into composeWrapper.TrackAggregatePressed and refreshes its controls.
        /// StartMailMerge sends the flag as aggregate, and UpdateCustomFieldsData stores it on the
        /// item.
        /// </summary>
        protected bool UseAggregateRecipients
        {
            get { return _useAggregateRecipients; }
            set
            {
                _useAggregateRecipients = value;

                if (composeWrapper != null)
                {
                    composeWrapper.TrackAggregatePressed = value;
                    composeWrapper.UpdateControlStates();
                }

                Log.Verbose(string.Format("UseAggregateRecipients = {0}", value));
            }
        }

        internal CloudMailMergeResponse CloudMailMergeResponse { get; set; }
        /// <summary>
        /// Path of the recipient CSV: either the user's imported file or the one CreateCSVFile
        /// writes. ProcessRecipients, StartMailMerge and UpdateCustomFieldsData treat an empty
        /// value as meaning no CSV exists.
        /// </summary>
        internal string CSVFilePath { get; set; }
        /// <summary>
        /// Path of the last template chosen in ImportOFTFile; only that method reads it.
        /// </summary>
        internal string ImportedOFTFile { get; set; }
        /// <summary>
        /// Server campaign ID. SubmitDraft uses it as the PUT path segment, so Update-mode submits
        /// need it set.
        /// </summary>
        internal string MailMergeCampaignID { get; set; }

        /// <summary>
        /// Mirrors the mode into composeWrapper. Entering Update with a stored schedule also turns
        /// Rescheduling on and replaces the banner text with the reschedule hint. Setting the mode
        /// back to New does not clear Rescheduling.
        /// </summary>
        internal MailMergeEditModes MailMergeEditMode
        {
            get { return _mailMergeEditMode; }

            set
            {
                _mailMergeEditMode = value;

                if (composeWrapper != null)
                {
                    composeWrapper.MailMergeEditMode = value;
                }

                if (value == MailMergeEditModes.Update)
                {
                    if (SendLaterDateTime != DateTime.MinValue)
                    {
                        Rescheduling = true;
                        lblSendLater.Text = "Your merge has been scheduled for " + SendLaterDateTime.ToShortDateString() +
                                            " " +
                                            SendLaterDateTime.ToShortTimeString() +
                                            ". Click the Reschedule button if you need to change the delivery date/time.";
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to OutlookRecipients (0). ImportCSV switches it to CSVRecipients, and so does
        /// LoadCustomFieldData when a stored list ID exists.
        /// </summary>
        internal MailMergeRecipientModes MailMergeRecipientMode { get; set; }
        /// <summary>
        /// Server ID of the uploaded recipient list, kept as a string and passed to every
        /// UploadData call. Building a CloudMailMerge converts it with Convert.ToInt32, so by then
        /// it must hold a number.
        /// </summary>
        internal string MailMergeRecipientListID { get; set; }
        internal int TotalDDGMembers { get; set; }
        /// <summary>
        /// Error body from the last failed UploadData call; a successful upload clears it.
        /// </summary>
        internal CloudMailMergeRecipientListErrorResponse UploadError { get; set; }
        /// <summary>
        /// UTC offset text stored with a scheduled send. LoadCustomFieldData reads it back, and
        /// mailItem_Close passes it on when it saves pending changes.
        /// </summary>
        internal string UserTimeZone { get; set; }

        #endregion

        #endregion

        #region UI events and handlers

        /// <summary>
        /// Lists the merge fields. Its data source is swapped between the default contact fields
        /// and the fields the server returns for a CSV.
        /// </summary>
        protected GridControl gridControl1;
        private GridView gridView1;
        private LayoutControlGroup layoutControlGroup1;
        private LayoutControlItem layoutControlItem1;
        private GridColumn gridColumnFieldName;
        /// <summary>
        /// The only column the designer marks visible. CustomDrawCell compares against it, and drag
        /// and insert expect each row to be a CloudMailMergeFields.
        /// </summary>
        private GridColumn gridColumnFieldLabel;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        /// <summary>
        /// Recipient-count banner, hosted by layoutControlItemHeader.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl lblRecipient;
        private DevExpress.XtraEditors.LabelControl lblImportedHTMLWarning;
        /// <summary>
        /// Starts hidden; ImportHTML makes it visible.
        /// </summary>
        private LayoutControlItem layoutControlItemImportedHTMLWarning;
        private DevExpress.XtraEditors.LabelControl lblSendLater;
        /// <summary>
        /// Shown and hidden by the SendLaterDateTime setter, together with the Clear button's item.
        /// </summary>
        private LayoutControlItem layoutControlItemSendLater;
        private DevExpress.XtraEditors.SimpleButton cmdClearSendLater;
        private LayoutControlItem layoutControlItemClearSendLater;
        protected LayoutControl layoutControl1;
        protected LayoutControlItem layoutControlItemHeader;
        /// <summary>
        /// Product name placed in front of message-box titles and log text.
        /// </summary>
        protected string mailMergeTypeName;

        /// <summary>
        /// Each activation makes sure the region is initialised, then resets the grid to the
        /// default contact fields and refreshes the compose controls. LoadDefaultMergeFields
        /// replaces whatever list was showing, including fields loaded by ImportCSV or LoadCSV.
        /// </summary>
        private void cloudMailMergeRegion_Activated(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (InspWrapper == null)
                    {
                        InitializeMailItem();
                    }

                    LoadDefaultMergeFields();
                    if (InspWrapper != null)
                    {
                        if (InspWrapper.ComposeWrapper != null)
                        {
                            InspWrapper.ComposeWrapper.UpdateControlStates();
                        }
                        else
                        {
                            Log.Warn("InspWrapper.ComposeWrapper is null!");
                        }
                    }
                    else
                    {
                        Log.Verbose("InspWrapper is null");
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// After the form shows, takes the active inspector's wrapper from the add-in. Going
        /// through the InspWrapper setter also loads the stored merge properties.
        /// </summary>
        protected virtual void ADXAfterFormShow_handler()
        {
            using (Log.VerboseCall())
            {
                if (InspWrapper == null)
                {
                    InspWrapper = AddinModule.CurrentInstance.GetActiveInspectorWrapper();
                }
            }
        }

        /// <summary>
        /// Before the form shows, binds the inspector and mail item. A false result is only logged
        /// here; when the cause is a missing marker property, InitializeMailItem has already hidden
        /// the region.
        /// </summary>
        protected virtual void ADXBeforeFormShow_handler()
        {
            using (Log.VerboseCall())
            {
                var result = InitializeMailItem();
                Log.DebugFormat("InitializeMailItem returned {0}", result);
            }
        }

        /// <summary>
        /// Refreshes the compose controls on every activation. The rest runs on each activation
        /// until one finds composeWrapper set or InitializeMailItem succeeds, after which
        /// inspectorActivated stops it.
        /// </summary>
        private void cloudMailMergeRegion_ADXInspectorActivate(object sender, ADXInspectorActivateEventArgs args)
        {
            try
            {
                if (InspWrapper != null && InspWrapper.ComposeWrapper != null)
                {
                    InspWrapper.ComposeWrapper.UpdateControlStates();
                }

                if (!inspectorActivated)
                {
                    using (Log.VerboseCall())
                    {
                        if (composeWrapper == null)
                        {
                            if (!InitializeMailItem()) return;
                        }

                        inspectorActivated = true;
                        Log.Verbose("Activated");
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Runs for every painted cell but sets one cursor for the whole grid, so the last cell
        /// painted decides it: a label-column cell gives a hand, any other column the default
        /// cursor.
        /// </summary>
        private void gridView1_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column == gridColumnFieldLabel)
            {
                gridControl1.Cursor = Cursors.Hand;
            }
            else
            {
                gridControl1.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Negative row handles, which mean a special row or no focused row, are skipped, so only a
        /// real data row inserts its field.
        /// </summary>
        private void gridView1_DoubleClick(object sender, EventArgs e)
        {
            if (gridView1.FocusedRowHandle >= 0)
            {
                ProcessSelectedMergeField();
            }
        }

        /// <summary>
        /// Starts a copy drag of the field under the mouse as placeholder text. The hit test uses
        /// the current screen mouse position converted to grid coordinates, not the event's own
        /// location. A press outside any data row yields no row and so no drag.
        /// </summary>
        private void gridView1_MouseDown(object sender, MouseEventArgs e)
        {
            CloudMailMergeFields field = null;

            try
            {
                Point pt = gridControl1.PointToClient(Control.MousePosition);
                DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = gridView1.CalcHitInfo(pt);
                field = gridView1.GetRow(info.RowHandle) as CloudMailMergeFields;
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            if (field != null)
            {
                // The placeholder is the field name in double braces; for example, firstname
                // becomes {{firstname}}. ProcessSelectedMergeField builds the same text.
                var fieldText = "{{" + field.FieldName + "}}";
                // DoDragDrop blocks until the drop finishes or is cancelled; any target that
                // accepts plain text receives the placeholder.
                gridControl1.DoDragDrop(new DataObject(DataFormats.StringFormat, fieldText), DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Clears the schedule. It marks a pending change in Update mode, resets SendLaterDateTime
        /// (which hides the banner), and removes the stored date and time-zone properties. The item
        /// is not saved here, so the removal is kept only by whatever saves the draft next.
        /// </summary>
        private void cmdClearSendLater_Click(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                if (MailMergeEditMode == MailMergeEditModes.Update)
                {
                    composeWrapper.MailMergeChangesPending = true;
                }

                SendLaterDateTime = DateTime.MinValue;

                UserProperties userProperties = null;
                UserProperty userProperty = null;

                try
                {
                    userProperties = MailItem.UserProperties;

                    userProperty = userProperties.Find(CMMMSendLaterDateTime, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        // Released and nulled before the variable is reused, so the finally block
                        // only releases the object from the second lookup.
                        Marshal.ReleaseComObject(userProperty);
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMUserTimezone, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                finally
                {
                    if (userProperties != null)
                    {
                        Marshal.ReleaseComObject(userProperties);
                        userProperties = null;
                    }

                    if (userProperty != null)
                    {
                        Marshal.ReleaseComObject(userProperty);
                        userProperty = null;
                    }
                }
            }
        }
        #endregion

        #region MailItem events and handlers

        /// <summary>
        /// Only logs the change key; the autosave goes ahead.
        /// </summary>
        protected virtual void mailItem_BeforeAutoSave(ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                Log.DebugFormat("Change key: {0}", GetChangeKey());
            }
        }

        /// <summary>
        /// Sets a flag for mailItem_Close to read; the delete itself is not cancelled.
        /// </summary>
        protected virtual void mailItem_BeforeDelete(object Item, ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                deleting = true;
            }
        }

        /// <summary>
        /// Decides what happens to the merge properties when the draft closes. Nothing changes when
        /// the draft is being deleted or has unsaved edits. An unsubmitted new CSV merge asks
        /// whether to discard; otherwise pending changes are saved, or the properties are removed
        /// when nothing is scheduled.
        /// </summary>
        protected virtual void mailItem_Close(ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                bool runCleanup = true;
                try
                {
                    if (composeWrapper != null)
                    {
                        // Set before any early return, so the compose wrapper learns the window is
                        // closing even on the delete path.
                        composeWrapper.Closing = true;
                    }

                    if (deleting)
                    {
                        Log.Verbose("Deleting - leaving");
                        return;
                    }

                    // Unsaved edits mean Outlook will show its own save prompt, which the user may
                    // cancel, so nothing is touched here.
                    if (_mailItem != null && !_mailItem.Saved)
                    {
                        Log.Verbose(
                            "User closing - email not saved; prompt to save, discard or cancel will be shown");
                        runCleanup = false;
                        return;
                    }

                    var changesPending = false;
                    if (composeWrapper != null)
                    {
                        changesPending = composeWrapper.MailMergeChangesPending;
                    }

                    try
                    {
                        Log.InfoFormat(
                            "ChangeKey: {6}; MailMergeCampaignID: {7}; SendLater: {4}; MailMergeChangesPending: {0}; Submitting: {1}; MailMergeMode: {2} MailMergeRecipientMode: {5}; MailMergeRecipientListID: {3}",
                            composeWrapper?.MailMergeChangesPending,
                            submitting,
                            MailMergeEditMode,
                            MailMergeRecipientListID,
                            SendLaterDateTime == DateTime.MinValue
                                ? "n/a"
                                : SendLaterDateTime.ToString(),
                            MailMergeRecipientMode,
                            GetChangeKey(),
                            MailMergeCampaignID);
                    }
                    catch (Exception exception)
                    {
                        Log.Warn("Error with logging");
                        Log.Error(exception);
                    }
                    Log.DebugFormat("EntryID: " + _mailItem.EntryID);
                    Log.Debug("Subject: '" + _mailItem.Subject + "'");

                    // Only a new CSV merge that is neither being submitted nor scheduled asks for
                    // confirmation. An Outlook-recipient merge or a scheduled one closes without
                    // asking.
                    if (!submitting &&
                        MailMergeRecipientMode == MailMergeRecipientModes.CSVRecipients &&
                        MailMergeEditMode == MailMergeEditModes.New &&
                        SendLaterDateTime == DateTime.MinValue)
                    {
                        if (MessageBox.Show("Are you sure you want to discard this Mail Merge?", "Cancel Mail Merge",
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        {
                            // Setting Cancel stops Outlook from closing the inspector.
                            Cancel = true;
                            return;
                        }
                        else
                        {
                            Log.Debug("Mail merge cancelled - removing custom props");
                            DeleteCustomFields();
                        }
                    }

                    // Pending edits on a stored merge are saved without deleting anything (last
                    // argument false) and with no list ID, so the stored list ID stays. Otherwise
                    // an unscheduled draft loses all its merge properties and a scheduled one
                    // keeps them. The close raised by StartMailMerge arrives with submitting set
                    // and takes the second branch.
                    if (!submitting && changesPending)
                    {
                        UpdateCustomFieldsData(MailMergeCampaignID, null, SendLaterDateTime, UserTimeZone, UseAggregateRecipients,
                                               false);
                    }
                    else
                    {
                        if (SendLaterDateTime == DateTime.MinValue)
                        {
                            DeleteCustomFields();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                finally
                {
                    // A draft that may stay open keeps its state; one closed after the prompt is
                    // released when the region is disposed.
                    if (runCleanup && !Cancel)
                        Cleanup();
                }
            }
        }

        /// <summary>
        /// Outlook's own send is always cancelled. Cancel is set first, so this holds even when
        /// validation fails or throws. After the user confirms, a one-second timer runs
        /// StartMailMerge once this handler has returned.
        /// </summary>
        protected virtual void mailItem_Send(ref bool Cancel)
        {
            using (Log.DebugCall())
            {
                try
                {
                    Cancel = true;

                    if (!CheckBasicValidityOfEmail(true, false, "Cloud Mail Merge"))
                    {
                        return;
                    }

                    if (sendTimer == null)
                    {
                        sendTimer = new Timer();
                        sendTimer.Tick += sendTimer_Tick;
                    }

                    // Interval is in milliseconds, so 1000 means one second before the tick.
                    sendTimer.Interval = 1000;
                    sendTimer.Enabled = true;
                    sendTimer.Start();
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        protected virtual void mailItem_Write(ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                Log.VerboseFormat("Change key: {0}", GetChangeKey());
            }
        }

        /// <summary>
        /// Stopping the timer first matters. StartMailMerge shows message boxes, whose message loop
        /// would otherwise let the timer tick again and start a second submit.
        /// </summary>
        private void sendTimer_Tick(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {
                sendTimer.Stop();
                sendTimer.Enabled = false;
                StartMailMerge();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Installed as the process-wide certificate callback; it accepts a server certificate only
        /// when the chain and name checks report no errors.
        /// </summary>
        private static bool CertificateCheck(object sender, X509Certificate certification, X509Chain chain,
                                             SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Saves the draft, then requires at least one recipient or a CSV path, plus a non-empty
        /// subject, warning the user on each failure. With showSendPrompt it also asks for
        /// confirmation. Returns true only when every check passes and the user did not answer No.
        /// Any exception gives false, with a generic message only when showErrorPrompt is set.
        /// </summary>
        protected bool CheckBasicValidityOfEmail(bool showSendPrompt, bool showErrorPrompt = false,
                                                       string source = "Cloud Mail Merge")
        {
            using (Log.VerboseCall())
            {
                var result = false;
                try
                {
                    if (MailItem == null)
                    {
                        if (!submitting)
                        {
                            Log.Error("Unexpected - MailItem is null!");
                        }

                        return false;
                    }

                    // Saves the draft on every call, even when a check below then fails.
                    _mailItem.Save();

                    var recipients = _mailItem.Recipients;
                    try
                    {
                        // A CSV path counts as recipients, so a draft with an empty recipient list
                        // passes when an imported or generated CSV exists.
                        if (recipients.Count == 0 && string.IsNullOrEmpty(CSVFilePath))
                        {
                            Log.Warn("Invalid recipients: {0} addressed; CSV file: {1}", recipients.Count,
                                     CSVFilePath);
                            MessageBox.Show("Please add recipients to the email or upload a .csv file.",
                                            mailMergeTypeName + " - Invalid Recipients", MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                            return result;
                        }
                    }
                    finally
                    {
                        // Released even after the early return above, because finally runs on
                        // return.
                        if (recipients != null)
                        {
                            Marshal.ReleaseComObject(recipients);
                        }

                        recipients = null;
                    }

                    if (string.IsNullOrEmpty(_mailItem.Subject))
                    {
                        MessageBox.Show("You must enter a subject.", mailMergeTypeName + " - Invalid Email",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return result;
                    }

                    // The prompt's title uses source, which every caller in this class passes as
                    // Cloud Mail Merge.
                    if (showSendPrompt &&
                        MessageBox.Show("Are you ready to send your Mail Merge?", "Confirm " + source,
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return result;
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error(exception);

                    if (showErrorPrompt)
                    {
                        MessageBox.Show("Something went wrong");
                    }
                }
                result = false;
                return result;
            }
        }

        /// <summary>
        /// Writes the expanded recipients to a CSV named after a fresh temp file but placed in the
        /// add-in's base directory; for example, a temp name tmpAB12.tmp becomes tmpAB12.csv there.
        /// Columns come from MailMergeRecipientCSVMap. On success it sets NumberOfRecipients and
        /// CSVFilePath and returns true; any exception gives false.
        /// </summary>
        private bool CreateCSVFile(List<MailMergeRecipient> recips)
        {
            using (Log.VerboseCall())
            {
                var result = false;

                try
                {
                    // GetTempFileName creates an empty file and returns a unique name; only that
                    // name is reused below.
                    CSVFilePath = Path.GetTempFileName();
                    CSVFilePath = Path.ChangeExtension(CSVFilePath, "csv");
                    var fullPath = Path.Combine(AddinModule.CurrentInstance.ADXAppDomain.BaseDirectory,
                                                Path.GetFileName(CSVFilePath));

                    Log.Info("Using file '" + fullPath + "'");

                    using (TextWriter writer = new StreamWriter(fullPath))
                    {
                        var csv = new CsvWriter(writer);

                        csv.Configuration.RegisterClassMap<MailMergeRecipientCSVMap>();
                        csv.WriteRecords(recips);
                    }

                    Log.InfoFormat("Created {0} recipients in CSV file {1}", recips.Count, fullPath);
                    NumberOfRecipients = recips.Count;
                    // Set last, after writing succeeded, replacing the temp-folder path assigned
                    // above.
                    CSVFilePath = fullPath;
                    result = true;
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes every merge property named at the top of the class, including the marker, then
        /// saves the item. Afterwards InitializeMailItem no longer treats the draft as a merge
        /// item. Any exception skips both the remaining removals and the save.
        /// </summary>
        private void DeleteCustomFields()
        {
            using (Log.VerboseCall())
            {
                UserProperties userProperties = null;
                UserProperty userProperty = null;

                try
                {
                    userProperties = MailItem.UserProperties;

                    userProperty = userProperties.Find(CMMMRecipListID, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMCampaignID, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMSendLaterDateTime, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMUserTimezone, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMUseAggregateRecipients, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMItem, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMImportedHTMLFilePath, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMCSVFilePath, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    userProperty = userProperties.Find(CMMMNumberOfRecipients, true);
                    if (userProperty != null)
                    {
                        userProperty.Delete();
                        userProperty = null;
                    }

                    _mailItem.Save();
                }
                catch (Exception exception)
                {
                    Log.ErrorFormat("UserProps error: {0}", exception);
                }
                finally
                {
                    if (userProperties != null)
                    {
                        Marshal.ReleaseComObject(userProperties);
                        userProperties = null;
                    }

                    if (userProperty != null)
                    {
                        Marshal.ReleaseComObject(userProperty);
                        userProperty = null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the templates page under Settings.PrivoRiaBaseURL in the default browser; passing
        /// a URL as FileName relies on Process.Start's shell execution. The suffix brings its own
        /// slash, while the API calls append directly to PrivoRiaURL, so PrivoRiaBaseURL is built
        /// without a trailing slash and PrivoRiaURL with one.
        /// </summary>
        internal void DesignHTML()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    Process process = new Process();
                    var uri = new Uri(AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL +
                                      @"/templates");

                    Log.DebugFormat("Launching browser to {0}", uri);

                    process.StartInfo.FileName = uri.ToString();
                    process.Start();
                    process.Dispose();
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Lets the user pick a CSV and uploads it. On success it fills the grid with the server's
        /// merge fields, switches to CSV mode, stores the merge properties, replaces the recipients
        /// with the user's own address and counts the rows. A failed upload returns after
        /// CSVFilePath has already been set, leaving the mode and grid unchanged.
        /// </summary>
        internal virtual void ImportCSV()
        {
            using (Log.VerboseCall())
            {
                OpenFileDialog openFileDialog1 = null;

                try
                {
                    openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.DefaultExt = "csv";
                    openFileDialog1.FileName = "";
                    openFileDialog1.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                    openFileDialog1.Title = "Import a CSV File";

                    if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                    {
                        try
                        {
                            // Opening and immediately closing a read stream is a lock probe.
                            // FileStream with read access lets other processes read only, so a
                            // file another program has open for writing raises IOException and the
                            // import stops.
                            using (var fs = new FileStream(openFileDialog1.FileName, FileMode.Open, FileAccess.Read))
                            {
                            }
                        }
                        catch (IOException exception)
                        {
                            Log.Error(exception);
                            MessageBox.Show(
                                "Your CSV file cannot be imported while it is open in Excel. Please close it and try again.",
                                "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        CSVFilePath = openFileDialog1.FileName;
                        Log.DebugFormat("Imported CSV file: {0}", CSVFilePath);

                        try
                        { var mailMergeRecipientList = UploadData(CSVFilePath, MailMergeRecipientListID, true);

                            if (mailMergeRecipientList != null)
                            {
                                MailMergeRecipientListID = mailMergeRecipientList.Id.ToString();
                                List<CloudMailMergeFields> fields = new List<CloudMailMergeFields>();

                                // Each MergeFields entry maps its key to FieldName (the
                                // placeholder text) and its value to FieldLabel (the text shown in
                                // the grid).
                                foreach (var prop in mailMergeRecipientList.MergeFields)
                                {
                                    CloudMailMergeFields field = null;

                                    field = new CloudMailMergeFields();
                                    field.FieldName = prop.Key;
                                    field.FieldLabel = prop.Value;
                                    fields.Add(field);
                                }

                                gridControl1.DataSource = fields;
                            }
                            else
                            {
                                Log.Warn("UploadData returned null");
                                return;
                            }

                            MessageBox.Show(
                                "Your CSV file has been imported and the merge fields list updated." +
                                Environment.NewLine +
                                Environment.NewLine +
                                "NOTE: Outlook requires an email in the To box so we added your email there as a placeholder. But you will not receive a copy of the mail. Only the recipients in the CSV will.",
                                "CSV Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            MailMergeRecipientMode = MailMergeRecipientModes.CSVRecipients;
                            // Passes no time zone with the delete flag set, so any stored
                            // time-zone property is removed; a MinValue schedule likewise removes
                            // the stored date.
                            UpdateCustomFieldsData(MailMergeCampaignID, mailMergeRecipientList.Id.ToString(),
                                                   SendLaterDateTime, null, UseAggregateRecipients, true);

                            // set current user in To field

                            try
                            {
                                var recipients = _mailItem.Recipients;
                                var idEntry = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI").CurrentUser.AddressEntry;

                                try
                                {
                                    // Removes from the highest index down, because the collection
                                    // is 1-based and reindexes after each Remove; going upwards
                                    // would skip entries.
                                    for (var i = recipients.Count; i > 0; i--)
                                    {
                                        recipients.Remove(i);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Log.ErrorFormat("Recipients clear error: {0}", exception);
                                }

                                // Adds the current profile user's address entry and resolves it.
                                recipients.Add(idEntry.Address);
                                recipients.ResolveAll();
                            }
                            catch (Exception exception)
                            {
                                Log.Error(exception);
                            }

                            try
                            {
                                var csvLines = 0;
                                // Counts physical lines and subtracts one for the header row; a
                                // file with a header and 3 data rows has 4 lines and gives 3
                                // recipients.
                                using (TextReader reader = new StreamReader(CSVFilePath))
                                {
                                    while (reader.ReadLine() != null)
                                    {
                                        csvLines++;
                                    }

                                    NumberOfRecipients = csvLines - 1;
                                }
                            }
                            catch (Exception exception)
                            {
                                Log.Error(exception);
                            }
                        }

                        catch (Exception exception)
                        {
                            Log.Error(exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn(exception);
                }
                finally
                {
                    openFileDialog1?.Dispose();

                    openFileDialog1 = null;
                }
            }
        }

        /// <summary>
        /// Loads a user-chosen HTML file into the body for preview and records its path and content
        /// in composeWrapper. UploadData later uploads that file as body_template, and
        /// UpdateCustomFieldsData stores its path. Returns true once the file was read and the body
        /// set.
        /// </summary>
        internal virtual bool ImportHTML()
        {
            using (Log.VerboseCall())
            {
                var result = false;

                OpenFileDialog openFileDialog1 = null;

                try
                {
                    openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.DefaultExt = "htm";
                    openFileDialog1.FileName = "";
                    openFileDialog1.Filter = "HTML files (*.htm; *.html)|*.htm;*.html|All files (*.*)|*.*";
                    openFileDialog1.Title = "Import an HTML File";

                    openFileDialog1.FileName = "";

                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        composeWrapper.ImportedHtmlFileName = openFileDialog1.FileName;
                        layoutControlItemImportedHTMLWarning.Visibility = LayoutVisibility.Always;

                        Log.DebugFormat("Imported html file: {0}", composeWrapper.ImportedHtmlFileName);

                        // StreamReader detects a byte order mark and otherwise reads the file as
                        // UTF-8.
                        using (var sr = new StreamReader(composeWrapper.ImportedHtmlFileName))
                        {
                            var html = sr.ReadToEnd();
                            composeWrapper.ImportedHtml = html;
                            _mailItem.HTMLBody = html;
                        }

                        result = true;

                        MessageBox.Show(
                            "Your HTML file has been imported - you can preview it in the message body, but do not make any changes to it - we'll take care to ensure it is properly formatted when it is sent.",
                            "HTML Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn(exception);
                }
                finally
                {
                    openFileDialog1?.Dispose();

                    openFileDialog1 = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Merges an Outlook template into the current draft. It creates a temporary item from the
        /// .oft in Drafts and copies each of the template's attachments onto the draft through a
        /// temp folder. It then copies the template's HTML body, deletes the temporary item and
        /// saves the draft. Each attachment has its own try, so one failure is logged and the rest
        /// continue.
        /// </summary>
        internal void ImportOFTFile()
        {
            using (Log.VerboseCall())
            {
                OpenFileDialog openFileDialog1 = null;

                try
                {
                    openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.DefaultExt = "oft";
                    openFileDialog1.FileName = "";
                    openFileDialog1.Filter = "Outlook Template files (*.oft)|*.oft|All files (*.*)|*.*";
                    openFileDialog1.Title = "Import an Outlook Template File";

                    openFileDialog1.FileName = "";

                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        ImportedOFTFile = openFileDialog1.FileName;
                        Log.DebugFormat("Imported OFT file: {0}", ImportedOFTFile);

                        MailItem significantAttachmentCheckItem = null;
                        Folder folder = null;
                        NameSpace ns = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                        Attachments itemAttachments = null;
                        // Taken before the inner try, so that try's finally releases it even when
                        // creating the template item fails.
                        Attachments currentInspectorAttachments = InspWrapper.ComposeWrapper.Item.Attachments;
                        try
                        {
                            folder = (Folder)ns.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                            // CreateItemFromTemplate puts the new item in the Drafts folder; it is
                            // deleted again below once its content has been copied.
                            significantAttachmentCheckItem = (MailItem)AddinModule.CurrentInstance.OutlookApp.CreateItemFromTemplate(ImportedOFTFile, folder);

                            if (significantAttachmentCheckItem != null)
                            {
                                itemAttachments = significantAttachmentCheckItem.Attachments;
                                if (itemAttachments != null)
                                {
                                    if (itemAttachments.Count > 0)
                                    {
                                        var tempDirPath = System.IO.Path.GetTempPath();
                                        // A fresh GUID folder per import keeps attachment files
                                        // from earlier imports from colliding with this one.
                                        var uniqueDir = Guid.NewGuid().ToString();
                                        tempDirPath = Path.Combine(tempDirPath, uniqueDir);
                                        Directory.CreateDirectory(tempDirPath);
                                        Log.VerboseFormat("Saving {1} temp attachments to {0}", tempDirPath, itemAttachments.Count);

                                        // Outlook collections are 1-based, hence 1 through Count.
                                        for (var i = 1; i <= itemAttachments.Count; i++)
                                        {
                                            Attachment attach = null;
                                            PropertyAccessor pAc = null;
                                            PropertyAccessor pAc2 = null;
                                            object contId = null;
                                            Attachment newAttach = null;

                                            try
                                            {
                                                attach = itemAttachments[i];
                                                pAc = attach.PropertyAccessor;

                                                string tempAttachPath = Path.Combine(tempDirPath, attach.FileName);

                                                attach.SaveAsFile(tempAttachPath);
                                                Log.VerboseFormat("Attachment {0} ('{1}') saved to {2}", i, attach.DisplayName,
                                                                  tempAttachPath);

                                                // Added by value at position 1, under the original
                                                // display name.
                                                newAttach = currentInspectorAttachments.Add(tempAttachPath, OlAttachmentType.olByValue, 1, attach.DisplayName);

                                                // The value read as contId is copied onto the new
                                                // attachment only when its text is non-empty. A
                                                // failure reading it is logged by the catch below,
                                                // and the attachment already added stays on the
                                                // draft.
                                                contId =
                                                    pAc.GetProperty(
                                                        "http://schemas.microsoft.com/mapi/proptag/0x3712001F");

                                                if (!string.IsNullOrEmpty(contId.ToString()))
                                                {
                                                    pAc2 = newAttach.PropertyAccessor;

                                                    pAc2.SetProperty(
                                                        "http://schemas.microsoft.com/mapi/proptag/0x3712001F",
                                                        contId);
                                                }
                                            }
                                            catch (Exception exception)
                                            {
                                                Log.Error(exception);
                                            }

                                            finally
                                            {
                                                if (attach != null)
                                                {
                                                    Marshal.ReleaseComObject(attach);
                                                    attach = null;
                                                }

                                                if (pAc != null)
                                                {
                                                    Marshal.ReleaseComObject(pAc);
                                                    pAc = null;
                                                }

                                                if (pAc2 != null)
                                                {
                                                    Marshal.ReleaseComObject(pAc2);
                                                    pAc2 = null;
                                                }

                                                if (newAttach != null)
                                                {
                                                    Marshal.ReleaseComObject(newAttach);
                                                    newAttach = null;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (itemAttachments == null)
                                {
                                    Log.Error("Unexpected - null attachments");
                                }

                                // The body is copied after the attachments. The temporary item is
                                // then deleted from Drafts and the draft is saved, so the copied
                                // attachments and body are stored.
                                _mailItem.HTMLBody = significantAttachmentCheckItem.HTMLBody;
                                significantAttachmentCheckItem.Delete();
                                InspWrapper.ComposeWrapper.Item.Save();
                            }
                            else
                            {
                                Log.Error("Null item returned from .oft file");
                            }
                        }

                        catch (Exception exception)
                        {
                            Log.Error(exception);
                            Cursor.Current = Cursors.Default;
                            MessageBox.Show("An unexpected error occurred importing the file. Please contact PrivoRia technical support.", "Import .oft Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;

                            if (significantAttachmentCheckItem != null)
                            {
                                Marshal.ReleaseComObject(significantAttachmentCheckItem);
                                significantAttachmentCheckItem = null;
                            }

                            if (folder != null)
                            {
                                Marshal.ReleaseComObject(folder);
                                folder = null;
                            }

                            if (itemAttachments != null)
                            {
                                Marshal.ReleaseComObject(itemAttachments);
                                itemAttachments = null;
                            }

                            if (currentInspectorAttachments != null)
                            {
                                Marshal.ReleaseComObject(currentInspectorAttachments);
                                currentInspectorAttachments = null;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn(exception);
                }
                finally
                {
                    openFileDialog1?.Dispose();

                    openFileDialog1 = null;
                }
            }
        }

        /// <summary>
        /// Binds the inspector, mail item and wrappers in steps, skipping each one already done.
        /// Returns true only when the item carries the marker property and a wrapper is found. A
        /// missing inspector, item or wrapper gives false without throwing, and a missing marker
        /// also hides the region. Once everything is bound, later calls return at the first check.
        /// </summary>
        internal virtual bool InitializeMailItem()
        {
            using (Log.VerboseCall())
            {
                UserProperties userProperties = null;
                UserProperty userProperty = null;

                try
                {
                    // The recipient header starts hidden on every call; NumberOfRecipients shows
                    // it again in CSV mode.
                    layoutControlItemHeader.Visibility = LayoutVisibility.Never;

                    if (InspWrapper != null && composeWrapper != null && MailItem != null)
                    {
                        Log.Debug("All good");
                        return true;
                    }

                    if (_inspector == null)
                    {
                        // InspectorObj is the hosting inspector supplied by the form base class;
                        // if the cast fails, there is no inspector and the method returns false.
                        _inspector = InspectorObj as Inspector;

                        if (_inspector == null)
                        {
                            Log.Error("Could not get Inspector!");
                            return false;
                        }
                        else
                        {
                            Log.Verbose("Inspector set");
                        }
                    }

                    // The item is read from the inspector only if neither the item nor the compose
                    // wrapper is known yet.
                    if (composeWrapper == null && _mailItem == null)
                    {
                        _mailItem = _inspector.CurrentItem as MailItem;

                        if (MailItem == null)
                        {
                            Log.Error("Could not get MailItem from Inspector!");
                            return false;
                        }
                        else
                        {
                            Log.Verbose("MailItem retrieved from InspectorObj");
                        }
                    }

                    if (_mailItem == null)
                    {
                        Log.Error("Could not get MailItem at all!");
                        return false;
                    }
                    else
                    {
                        Log.Verbose("MailItem initialized");
                    }

                    userProperties = _mailItem.UserProperties;
                    // The marker property decides whether this draft is a merge item at all.
                    userProperty = userProperties.Find(CMMMItem, true);

                    if (userProperty == null)
                    {
                        Log.Warn("Not a " + mailMergeTypeName + " item; hiding region");
                        
                        // Hides the region for items without the marker; the false result tells
                        // callers to stop there.
                        Visible = false;
                        return false;
                    }

                    if (_inspWrapper == null)
                    {
                        // Assigned through the property so that the setter loads the stored merge
                        // properties.
                        InspWrapper = AddinModule.CurrentInstance.GetActiveInspectorWrapper();

                        if (InspWrapper != null)
                        {
                            Log.Verbose("InspWrapper set");
                        }
                    }

                    if (_inspWrapper == null)
                    {
                        Log.Verbose("Null InspWrapper");
                        return false;
                    }

                    if (composeWrapper == null)
                    {
                        // Covers the case where the setter was not used on this call.
                        composeWrapper = _inspWrapper.ComposeWrapper;
                        Log.DebugFormat("Initialized for wrapper {0}", _inspWrapper.Id);
                    }

                    // A full initialisation always ends in Outlook-recipient mode; the fast path
                    // at the top returns before this line and keeps the current mode.
                    MailMergeRecipientMode = MailMergeRecipientModes.OutlookRecipients;

                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    return false;
                }
                finally
                {
                    if (userProperties != null)
                    {
                        Marshal.ReleaseComObject(userProperties);
                        userProperties = null;
                    }

                    if (userProperty != null)
                    {
                        Marshal.ReleaseComObject(userProperty);
                        userProperty = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes text into the Word editor behind the inspector, replacing the current selection,
        /// or inserting at the caret when nothing is selected.
        /// </summary>
        private void InsertTextInToEmailBody(string text)
        {
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                // Needs an inspector whose editor is Word; any failure is logged and nothing is
                // inserted.
                doc = (Microsoft.Office.Interop.Word.Document) ((Inspector) InspectorObj).WordEditor;
                doc.Application.Selection.Text = text;
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
            finally
            {
                if (doc != null)
                {
                    Marshal.ReleaseComObject(doc);
                }
            }
        }

        /// <summary>
        /// Reads the draft's binary change-key property and returns it as a hex string through
        /// BinaryToString. Any failure, including a null mail item, gives an empty string. Callers
        /// log the result and send it to the server as change_key.
        /// </summary>
        private string GetChangeKey()
        {
            PropertyAccessor propertyAccessor = null;
            object changeKeyObj = null;
            var changeKey = "";

            try
            {
                propertyAccessor = _mailItem.PropertyAccessor;
                changeKeyObj = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x65E20102");
            }
            catch (Exception)
            {
            }

            if (changeKeyObj != null)
            {
                changeKey = propertyAccessor.BinaryToString(changeKeyObj);
                Log.VerboseFormat("Change key: {0}", changeKey);
            }

            return changeKey;
        }

        /// <summary>
        /// Rebuilds in-memory merge state from the item's user properties, each property found
        /// setting its value. A list ID, campaign ID, schedule or aggregate flag switches the edit
        /// mode to Update, and a list ID also switches to CSV mode. An Update-mode CSV draft then
        /// re-uploads its CSV through LoadCSV. The first exception stops the remaining reads, and
        /// the finally block logs whatever was loaded.
        /// </summary>
        protected virtual void LoadCustomFieldData()
        {
            using (Log.VerboseCall())
            {
                UserProperties userProperties = null;
                UserProperty userProperty = null;

                var editMode = MailMergeEditModes.New;
                var recipientMode = MailMergeRecipientModes.OutlookRecipients;

                try
                {
                    userProperties = _mailItem.UserProperties;

                    userProperty = userProperties.Find(CMMMRecipListID, true);
                    if (userProperty != null)
                    {
                        MailMergeRecipientListID = userProperty.Value.ToString();
                        editMode = MailMergeEditModes.Update;
                        recipientMode = MailMergeRecipientModes.CSVRecipients;
                    }

                    userProperty = userProperties.Find(CMMMCampaignID, true);
                    if (userProperty != null)
                    {
                        MailMergeCampaignID = userProperty.Value.ToString();
                        editMode = MailMergeEditModes.Update;
                    }

                    userProperty = userProperties.Find(CMMMSendLaterDateTime, true);
                    if (userProperty != null)
                    {
                        editMode = MailMergeEditModes.Update;

                        try
                        {
                            // If Convert.ToDateTime fails on the stored value, the error is logged
                            // and SendLaterDateTime keeps its previous value.
                            SendLaterDateTime = Convert.ToDateTime(userProperty.Value);
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception);
                        }
                    }
                    else
                    {
                        // With no stored schedule, the value is reset to MinValue, which hides the
                        // banner.
                        SendLaterDateTime = DateTime.MinValue;
                    }

                    userProperty = userProperties.Find(CMMMUserTimezone, true);
                    if (userProperty != null)
                    {
                        UserTimeZone = userProperty.Value.ToString();
                    }

                    userProperty = userProperties.Find(CMMMNumberOfRecipients, true);
                    if (userProperty != null)
                    {
                        try
                        {
                            NumberOfRecipients = Convert.ToInt32(userProperty.Value);
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception);
                        }
                    }

                    userProperty = userProperties.Find(CMMMImportedHTMLFilePath, true);
                    if (userProperty != null)
                    {
                        // Requires composeWrapper; if it is null, the exception ends the load
                        // here.
                        composeWrapper.ImportedHtmlFileName = userProperty.Value.ToString();
                    }

                    userProperty = userProperties.Find(CMMMCSVFilePath, true);
                    if (userProperty != null)
                    {
                        CSVFilePath = userProperty.Value.ToString();
                    }

                    userProperty = userProperties.Find(CMMMUseAggregateRecipients, true);
                    if (userProperty != null)
                    {
                        UseAggregateRecipients = Convert.ToBoolean(userProperty.Value);
                        editMode = MailMergeEditModes.Update;
                    }

                    // Both modes are assigned only after every property has been read. The setters
                    // above that consult them (SendLaterDateTime, NumberOfRecipients) therefore
                    // still see the modes from before this load.
                    MailMergeEditMode = editMode;
                    MailMergeRecipientMode = recipientMode;

                    // Re-uploads the stored CSV so the grid shows its merge fields again. If the
                    // file is gone from the stored path, UploadData logs the error and returns
                    // null, and the grid is left as it was.
                    if (MailMergeEditMode == MailMergeEditModes.Update &&
                        MailMergeRecipientMode == MailMergeRecipientModes.CSVRecipients &&
                        !string.IsNullOrEmpty(CSVFilePath))
                    {
                        LoadCSV();
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                finally
                {
                    if (userProperties != null)
                    {
                        Marshal.ReleaseComObject(userProperties);
                        userProperties = null;
                    }

                    if (userProperty != null)
                    {
                        Marshal.ReleaseComObject(userProperty);
                        userProperty = null;
                    }

                    try
                    {
                        if (_mailItem != null)
                        {
                            Log.Info("Email: '" + _mailItem.Subject + "'");
                        }

                        Log.Info(string.Format(
                            "MailMergeEditMode: {0}; MailMergeRecipientMode: {1}; MailMergeCampaignID: {2}; MailMergeRecipientListID: {3}; SendLaterDateTime: {4}; NumberOfRecipients: {5}; CSVFilePath: {6}; UserTimeZone: {7}; UseAggregateRecipients: {8}",
                            MailMergeEditMode,
                            MailMergeRecipientMode,
                            MailMergeCampaignID,
                            MailMergeRecipientListID,
                            SendLaterDateTime,
                            NumberOfRecipients,
                            CSVFilePath,
                            UserTimeZone,
                            UseAggregateRecipients));

                        if (composeWrapper != null)
                        {
                            Log.Info("ImportedHTMLFile: " + composeWrapper.ImportedHtmlFileName);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads CSVFilePath with the current list ID. On success it stores the returned list ID
        /// and shows the server's merge fields in the grid. These are ImportCSV's upload steps,
        /// without its mode, recipient and count changes.
        /// </summary>
        private void LoadCSV()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    var mailMergeRecipientList = UploadData(CSVFilePath, MailMergeRecipientListID, true);

                    if (mailMergeRecipientList != null)
                    {
                        MailMergeRecipientListID = mailMergeRecipientList.Id.ToString();
                        List<CloudMailMergeFields> fields = new List<CloudMailMergeFields>();

                        foreach (var prop in mailMergeRecipientList.MergeFields)
                        {
                            CloudMailMergeFields field = null;

                            field = new CloudMailMergeFields();
                            field.FieldName = prop.Key;
                            field.FieldLabel = prop.Value;
                            fields.Add(field);
                        }

                        gridControl1.DataSource = fields;
                        gridControl1.Refresh();
                    }
                    else
                    {
                        Log.Warn("UploadData returned null");
                    }
                }

                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// Fills the grid with 25 fixed contact fields for Outlook-recipient merges. The grid sorts
        /// on FieldLabel ascending, so the order they are added in does not matter; Last Name, for
        /// example, shows between Job Title and Manager.
        /// </summary>
        protected virtual void LoadDefaultMergeFields()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    List<CloudMailMergeFields> fields = new List<CloudMailMergeFields>();
                    CloudMailMergeFields field = null;

                    field = new CloudMailMergeFields() {FieldName = "assistantname", FieldLabel = "Assistant Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "birthday", FieldLabel = "Birthday"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "businessaddress", FieldLabel = "Business Address"};
                    fields.Add(field);

                    field = new CloudMailMergeFields()
                    {
                        FieldName = "businesshomepage",
                        FieldLabel = "Business Home Page"
                    };
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "businessphones", FieldLabel = "Business Phone"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "companyname", FieldLabel = "Company Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "department", FieldLabel = "Department"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "displayname", FieldLabel = "Display Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "email", FieldLabel = "Email"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "fileas", FieldLabel = "File As"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "firstname", FieldLabel = "First Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "homeaddress", FieldLabel = "Home Address"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "homephones", FieldLabel = "Home Phone"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "initials", FieldLabel = "Initials"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "jobtitle", FieldLabel = "Job Title"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "manager", FieldLabel = "Manager"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "middlename", FieldLabel = "Middle Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "mobilephone", FieldLabel = "Mobile Phone"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "nickname", FieldLabel = "Nickname"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "officelocation", FieldLabel = "Office Location"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "otheraddress", FieldLabel = "Other Address"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "profession", FieldLabel = "Profession"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "spousename", FieldLabel = "Spouse Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "lastname", FieldLabel = "Last Name"};
                    fields.Add(field);

                    field = new CloudMailMergeFields() {FieldName = "title", FieldLabel = "Title"};
                    fields.Add(field);

                    gridControl1.DataSource = fields;
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        private void LoadExchangeAccountsAndSenders()
        {
        }

        /// <summary>
        /// Validates without a prompt, expands recipients and uploads any CSV. It then opens the
        /// verify page in the browser with the campaign details in the query string, instead of
        /// submitting. No user properties are written.
        /// </summary>
        internal virtual void PreviewMailMerge()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (!CheckBasicValidityOfEmail(false, false, "Cloud Mail Merge"))
                    {
                        return;
                    }

                    if (!ProcessRecipients(true))
                    {
                        return;
                    }

                    if (!string.IsNullOrEmpty(CSVFilePath))
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        var mailMergeRecipientList = UploadData(CSVFilePath, MailMergeRecipientListID, true);

                        if (mailMergeRecipientList == null)
                        {
                            Log.Warn("UploadData returned null");
                            Cursor.Current = Cursors.Default;
                            return;
                        }

                        MailMergeRecipientListID = mailMergeRecipientList.Id.ToString();
                    }

                    var cloudMailMerge = new CloudMailMerge();
                    Uri uri = null;

                    // Convert.ToInt32 needs a numeric list ID here; a null string gives 0, and
                    // non-numeric text throws into the catch below.
                    cloudMailMerge.MailMergeRecipientListId = Convert.ToInt32(MailMergeRecipientListID);
                    cloudMailMerge.Provider = "outlook";

                    // A never-saved item has an empty EntryID, so it is saved first to get an ID
                    // to send as draft_id.
                    if (string.IsNullOrEmpty(_mailItem.EntryID))
                    {
                        _mailItem.Save();
                    }
                    
                    cloudMailMerge.DraftId = _mailItem.EntryID;
                    cloudMailMerge.ChangeKey = GetChangeKey();
                    cloudMailMerge.Subject = System.Web.HttpUtility.UrlEncode(_mailItem.Subject);

                    var timeZone = TimeZone.CurrentTimeZone;
                    
                    // TimeSpan.ToString of the local UTC offset; five hours behind UTC, for
                    // example, gives -05:00:00.
                    TimeSpan offSet = timeZone.GetUtcOffset(DateTime.Now);

                    cloudMailMerge.UserTimezone = offSet.ToString();
                    // 12-hour clock with an AM/PM designator in the current culture;
                    // StartMailMerge formats the same pattern with the invariant culture.
                    cloudMailMerge.SendAt = DateTime.Now.ToString("yyyy-MM-dd hh:mm tt");

                    // These values go into a URL, so SendAt and the offset are URL-encoded here,
                    // and the subject was encoded above.
                    var postData = string.Format(
                        "mail_merge_recipient_list_id={0}&mail_merge_campaign[provider]={1}&mail_merge_campaign[draft_id]={2}&mail_merge_campaign[change_key]={3}&mail_merge_campaign[subject]={4}&mail_merge_campaign[send_at]={5}&mail_merge_campaign[user_timezone]={6}",
                        cloudMailMerge.MailMergeRecipientListId, cloudMailMerge.Provider, cloudMailMerge.DraftId,
                        cloudMailMerge.ChangeKey, cloudMailMerge.Subject, HttpUtility.UrlEncode(cloudMailMerge.SendAt), HttpUtility.UrlEncode(cloudMailMerge.UserTimezone));

                    uri =
                        new Uri(string.Format("{0}teams/mail-merge-campaigns/verify?{1}",
                                              AddinModule.CurrentInstance.PrivoRiaURL, postData));

                    Process process = new Process();

                    Log.DebugFormat("ChangeKey: {1}; Launching browser to {0}", uri, cloudMailMerge.ChangeKey);

                    process.StartInfo.FileName = uri.ToString();
                    process.Start();
                    process.Dispose();
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Prepares recipients before a preview or submit and returns whether they are ready. CC or
        /// BCC entries are refused, and CSV mode is always ready. In Outlook mode with rebuild, it
        /// expands the draft's recipients and writes them to a new CSV through CreateCSVFile.
        /// Expansion can resolve dynamic distribution groups through an authenticated Exchange
        /// sender. There is no catch here, so exceptions reach the caller.
        /// </summary>
        protected internal bool ProcessRecipients(bool rebuild)
        {
            var result = false;

            using (Log.VerboseCall())
            {
                result = false;

                // This log line dereferences composeWrapper and _mailItem, so both must be set
                // before this method is called.
                Log.Debug(string.Format("MailMergeMode: {0}; CSVFilePath: {1}; MailMergeCampaignID: {2}; MailMergeRecipientListID: {3}; Rebuild: {4}; UseAggregateRecipients: {5}; EnableDDGProcessing: {6}; EnableDDGContactDetailsRetrieval: {7}; UseWindowsCredentials: {8}; CC: {9}; BCC: {10}",
                    MailMergeRecipientMode, 
                    CSVFilePath, 
                    MailMergeCampaignID, 
                    MailMergeRecipientListID,
                    rebuild,
                    UseAggregateRecipients,
                    composeWrapper.EnableDDGProcessingPressed,
                    composeWrapper.EnableFullDDGContactDetailsRetrievalPressed,
                    composeWrapper.UseWindowsCredentialsPressed,
                    _mailItem.CC,
                    _mailItem.BCC));

                // Any CC or BCC text stops processing with a warning, before any CSV is built.
                if (!string.IsNullOrEmpty(_mailItem.CC) || (!string.IsNullOrEmpty(_mailItem.BCC)))
                {
                    MessageBox.Show("You have included recipients in the 'CC' or 'BCC' field. Please move these to the 'To' field when sending with PrivoRia Mail Merge. We will ensure all recipients are placed in the 'BCC' field upon clicking send. Please contact support@vendor.example with any questions.",
                        mailMergeTypeName + " Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    Log.Warn("CC or BCC recipients detected");

                    return false;
                }

                switch (MailMergeRecipientMode)
                {
                    // In CSV mode the imported file already is the recipient list, so both
                    // branches return true without touching it.
                    case MailMergeRecipientModes.CSVRecipients:

                        if (!string.IsNullOrEmpty(CSVFilePath))
                        {
                            Log.Debug("CSV previously imported");
                            return true;
                        }
                        else
                        {
                            Log.Debug("No change to CSV");
                            return true;
                        }

                    case MailMergeRecipientModes.OutlookRecipients:
                        break;
                }

                // An existing CSV is kept when no rebuild is asked for; both calls in this class
                // pass true, so this only applies to other callers.
                if (!string.IsNullOrEmpty(CSVFilePath) && !rebuild)
                {
                    Log.Debug("Not reprocessing - leaving");
                    return true;
                }

                Redemption.RDOMail rdoMail = null;

                try
                {
                    // Redemption wraps the Outlook item to give RDO access to its recipients and
                    // sending account.
                    rdoMail = AddinModule.CurrentInstance.RedemptionSession.GetRDOObjectFromOutlookObject(MailItem) as Redemption.RDOMail;
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                if (rdoMail == null)
                {
                    Log.Error("Null RDOMail");
                    MessageBox.Show(
                        "An unexpected error occurred processing the email recipients. Please contact technical support.",
                        mailMergeTypeName + " Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return false;
                }

                if (MailMergeRecipientMode == MailMergeRecipientModes.OutlookRecipients && rebuild)
                {
                    Sender sender = null;

                    // Expanding dynamic distribution groups needs an Exchange sender that has
                    // passed an EWS connection check. Such senders are cached in
                    // RedemptionUtils.AuthenticatedDDGSenders for later merges.
                    if (composeWrapper.EnableDDGProcessingPressed)
                    {
                        Redemption.RDOAccount rdoSendingAccount = null;
                        bool refreshAccounts = false;
                        bool useCachedValues = false;

                        rdoSendingAccount = rdoMail.Account;

                        // When the item has no account set, falls back to the default sending
                        // account. It first loads accounts and senders if any of the three shared
                        // values is missing.
                        if (rdoSendingAccount == null)
                        {
                            if (RedemptionUtils.DefaultSendingAccount == null ||
                                RedemptionUtils.SendingAccounts == null ||
                                RedemptionUtils.Senders == null )
                            {
                                Log.Debug("Retrieving default account/processing accounts and senders");
                                Log.DebugFormat("Loaded accounts: {0}; loaded senders: {1}",
                                                RedemptionUtils.SendingAccounts == null
                                                    ? "none"
                                                    : RedemptionUtils.SendingAccounts.Count.ToString(),
                                                RedemptionUtils.Senders == null
                                                    ? "none"
                                                    : RedemptionUtils.Senders.Count.ToString());

                                OutlookUtility.LoadExchangeAccounts();

                                RedemptionUtils.GetSendingAccounts();

                                RedemptionUtils.GetSenders();

                                if (RedemptionUtils.DefaultSendingAccount == null)
                                {
                                    Log.Error("Could not retrieve default account");
                                    MessageBox.Show(
                                        "An unexpected error occurred processing the email recipients. Please contact technical support.",
                                        mailMergeTypeName + " Error", MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                                    return false;
                                }

                            }

                            // Records that the default account was used; this is passed to the
                            // Sender constructor below.
                            refreshAccounts = true;

                            rdoSendingAccount = RedemptionUtils.DefaultSendingAccount;

                            Log.Info("Using default account " + rdoSendingAccount.Name);
                        }
                        else
                        {
                            Log.Info("Using sending account " + rdoSendingAccount.Name);
                        }

                        if (RedemptionUtils.Senders == null)
                        {
                            Log.Error("Could not retrieve Senders");
                            MessageBox.Show(
                                "An unexpected error occurred processing the email recipients. Please contact technical support.",
                                mailMergeTypeName + " Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);

                            return false;
                        }

                        Sender currentSender = null;

                        try
                        {
                            // SingleOrDefault throws when two senders share the account ID. That
                            // exception is caught and treated like no match, which shows the error
                            // below.
                            currentSender = RedemptionUtils.Senders.SingleOrDefault(senders =>
                            {
                                if (senders.RDOAccount != null)
                                {
                                    return (senders.AccountID == rdoSendingAccount?.ID);
                                }
                                return false;
                            });
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception);
                        }

                        if (currentSender == null)
                        {
                            Log.Error("Null Sender");
                            MessageBox.Show("An unexpected error occurred processing the email recipients. Please contact technical support.",
                                mailMergeTypeName + " Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        if (currentSender.ExchangeAccount == null)
                        {
                            Log.Error("Null Sender.ExchangeAccount");
                            MessageBox.Show(
                                "An unexpected error occurred processing the email recipients. Please contact technical support.",
                                mailMergeTypeName + " Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return false;
                        }

                        // An Exchange account without autodiscover XML stops processing, since a
                        // new Sender below is built from that XML.
                        if (String.IsNullOrEmpty(currentSender.ExchangeAccount.AutodiscoverXML))
                        {
                            Log.Error("Null Sender.ExchangeAccount.AutodiscoverXML");
                            MessageBox.Show(
                                "An unexpected error occurred processing the email recipients. Please contact technical support.",
                                mailMergeTypeName + " Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return false;
                        }

                        if (RedemptionUtils.AuthenticatedDDGSenders != null)
                        {
                            sender = RedemptionUtils.AuthenticatedDDGSenders.SingleOrDefault(senders =>
                            {
                                if (senders.RDOAccount != null)
                                {
                                    return (senders.AccountID == rdoSendingAccount?.ID);
                                }
                                return false;
                            });
                        }

                        // A cached sender is reused only while it reports being logged in;
                        // otherwise a fresh Sender is built, checked and added to the cache.
                        if (sender != null && sender.IsLoggedIn)
                        {
                            useCachedValues = true;

                            Log.Debug("Using cached and logged in account " + sender.AccountAddress);
                        }
                        else
                        {
                            sender = new Sender(rdoSendingAccount, refreshAccounts, currentSender.ExchangeAccount.AutodiscoverXML);
                        }

                        // Returns false without a message of its own when the connection check
                        // fails.
                        if (!EWSHelper.ValidateExchangeConnection(sender, composeWrapper.UseWindowsCredentialsPressed))
                        {
                            return false;
                        }

                        // Only newly built senders are cached, so a reused one is not added twice.
                        if (!useCachedValues)
                        {
                            if (RedemptionUtils.AuthenticatedDDGSenders == null)
                            {
                                RedemptionUtils.AuthenticatedDDGSenders = new List<Sender>();
                            }

                            Log.Debug(string.Format("Adding account {0} to cache of {1}", sender.AccountAddress, RedemptionUtils.AuthenticatedDDGSenders.Count));

                            RedemptionUtils.AuthenticatedDDGSenders.Add(sender);
                        }
                    }

                    // The processor is built once, from the first call's recipients and settings.
                    // Later calls reuse it and only replace AccountForDDGAuth, which is null when
                    // DDG processing is off.
                    if (recipientProcessor == null)
                    {
                        recipientProcessor = new RecipientProcessor(rdoMail.Recipients,
                            UseAggregateRecipients, sender, composeWrapper.EnableDDGProcessingPressed,
                            composeWrapper.EnableFullDDGContactDetailsRetrievalPressed,
                            composeWrapper.UseWindowsCredentialsPressed, UseAggregateRecipients, false);
                    }
                    else
                    {
                        Log.Debug("Reusing RecipientProcess instance for account " + sender?.AccountAddress);
                        recipientProcessor.AccountForDDGAuth = sender;
                    }

                    recipientProcessor.ProcessSelectedRecipients();

                    // Groups were found without an authenticated sender, so the user is told to
                    // enable access and try again.
                    if (recipientProcessor.DDGFoundWithoutAuthentication)
                    {
                        MessageBox.Show(
                            "We have detected one or more Dynamic Distribution Groups in the 'To' Field. Please click the 'Enable access to Dynamic Distribution Groups' Ribbon button under the More menu and try again.",
                            mailMergeTypeName + " Error", MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        Log.Warn("DDGs detected with no auth - returning false");
                        return false;
                    }

                    // An empty member list leaves result false, which shows the generic error
                    // below.
                    var recips = recipientProcessor.GetMembers();

                    if (recips.Count > 0)
                    {
                        Log.Info(string.Format("Creating CSV file of {0} recipients", recips.Count));
                        result = CreateCSVFile(recips);
                    }
                    else
                    {
                        Log.Warn("No recipients to process for CSV file!");
                    }
                }
                else
                {
                    // Reached when rebuild is false and no CSV path exists; result stays false and
                    // the error message follows.
                    Log.Debug("Unexpected eval");
                }

                if (!result)
                {
                    MessageBox.Show(
                        "An unexpected error occurred processing the email recipients. Please contact technical support.",
                        mailMergeTypeName + " Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }

                return result;
            }
        }

        /// <summary>
        /// Double-click path: inserts the focused row's placeholder at the Word selection. A row
        /// that is not a CloudMailMergeFields is ignored.
        /// </summary>
        private void ProcessSelectedMergeField()
        {
            CloudMailMergeFields field = null;

            try
            {
                field = gridView1.GetRow(gridView1.FocusedRowHandle) as CloudMailMergeFields;

                if (field != null)
                {
                    var fieldText = "{{" + field.FieldName + "}}";

                    InsertTextInToEmailBody(fieldText);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Asks for a send date; on OK with a future value, stores it and submits at once through
        /// StartMailMerge, which passes it to the server as send_at. Cancel or a past date leaves
        /// SendLaterDateTime as it was before the dialog.
        /// </summary>
        internal void ShowSendLaterDialog()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (!CheckBasicValidityOfEmail(false, false, "Cloud Mail Merge"))
                    {
                        return;
                    }

                    var dlg = new RenvaZoSendLater();

                    if (Rescheduling)
                    {
                        dlg.cmdOK.Text = "Reschedule";
                    }

                    // A stored date in the year 1899 is treated as unset and replaced with
                    // MinValue before the dialog opens.
                    if (SendLaterDateTime.Year == 1899)
                    {
                        Log.WarnFormat("Resetting invalid SendLaterDateTime from {0} to {1} (minimum date)", SendLaterDateTime, DateTime.MinValue);
                        SendLaterDateTime = DateTime.MinValue;
                    }

                    if (SendLaterDateTime != DateTime.MinValue)
                    {
                        dlg.dateNavigator1.EditValue = SendLaterDateTime;
                    }
                    else
                    {
                        // An unscheduled draft opens the picker one hour from now.
                        dlg.dateNavigator1.EditValue = DateTime.Now.AddHours(1);
                    }


                    dlg.ShowDialog(this);

                    if (dlg.DialogResult == DialogResult.OK)
                    {
                        var future = (DateTime) dlg.dateNavigator1.EditValue;

                        // CompareTo greater than zero means now is later than the chosen time; a
                        // time equal to now passes.
                        if (DateTime.Now.CompareTo(future) > 0)
                        {
                            MessageBox.Show("Please select a date in the future.", "Invalid Date", MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                            return;
                        }

                        SendLaterDateTime = (DateTime) dlg.dateNavigator1.EditValue;

                        StartMailMerge();
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// Submits the merge: expands recipients, uploads the list and any imported HTML,
        /// optionally adds a BCC address and saves. It then builds a CloudMailMerge and POSTs it
        /// (New) or PUTs it (Update). On success it may store the campaign ID, deletes a generated
        /// CSV for immediate Outlook-recipient sends, and closes the draft. On failure it stores
        /// the merge properties so the state survives.
        /// </summary>
        private bool StartMailMerge()
        {
            using (Log.DebugCall())
            {
                // Set before anything else, so the Close event raised by MailItem.Close below
                // skips the discard question; finally resets it.
                submitting = true;

                Redemption. RDOMail rdoMail = null;
                MailMergeRecipientList mailMergeRecipientList = null;
                CloudMailMerge cloudMailMerge = null; 
                try
                {
 
                    try
                    {
                        // Used only to check that Redemption can wrap the item; finally releases
                        // it.
                        rdoMail = AddinModule.CurrentInstance.RedemptionSession.GetRDOObjectFromOutlookObject(MailItem) as Redemption.RDOMail;
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }

                    if (rdoMail == null)
                    {
                        Log.Error("Null RDOMail");
                        MessageBox.Show(
                            "An unexpected error occurred processing the email recipients. Please contact technical support.",
                            mailMergeTypeName + " Error", MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return false;
                    }

                    if (!ProcessRecipients(true))
                    {
                        return false;
                    }

                    // Uploads when there is a CSV or an imported HTML file; with neither, the
                    // stored list ID is used as it is.
                    if (!string.IsNullOrEmpty(CSVFilePath) || !string.IsNullOrEmpty(composeWrapper.ImportedHtmlFileName))
                    {
                        mailMergeRecipientList = UploadData(CSVFilePath, MailMergeRecipientListID, true);

                        if (mailMergeRecipientList == null)
                        {
                            Log.Warn("UploadData returned null");
                            MessageBox.Show(
                                "An unexpected error occurred processing the email recipients. There may be a communication problem with the PrivoRia servers.  Please try again shortly, or contact technical support.",
                                "Cloud Mail Merge Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        MailMergeRecipientListID = mailMergeRecipientList.Id.ToString();
                    }
                    else
                    {
                        Log.Debug("No uploads required");
                    }

                    try
                    {
                        CloudMailMergeResponse result;

                        try
                        {
                            // All four conditions must hold: the wrapper is logged in, user info
                            // exists, the BCC address is non-empty and the compose toggle is on.
                            // Failures here are logged and the submit continues.
                            if (InspWrapper.LoggedIntoSalesforce &&
                                AddinModule.CurrentInstance.SalesForceUserInfo != null &&
                                !string.IsNullOrEmpty(AddinModule.CurrentInstance.SalesForceUserInfo.salesforce_bcc_email) &&
                                InspWrapper.ComposeWrapper.BccToSalesforcePressed)
                            {
                                Log.InfoFormat("Adding BCC to SF address '{0}' (existing BCC: {1})",
                                    AddinModule.CurrentInstance.SalesForceUserInfo.salesforce_bcc_email,
                                    string.IsNullOrEmpty(MailItem.BCC) ? "n/a" : MailItem.BCC);

                                if (string.IsNullOrEmpty(MailItem.BCC))
                                {
                                    MailItem.BCC =
                                        AddinModule.CurrentInstance.SalesForceUserInfo.salesforce_bcc_email;
                                }
                                else
                                {
                                    // Replacing the whole BCC string with itself plus the address
                                    // amounts to appending; a BCC of X becomes X, then a semicolon
                                    // and space, then the address.
                                    MailItem.BCC =
                                        MailItem.BCC.Replace(MailItem.BCC,
                                                             MailItem.BCC + "; " +
                                                             AddinModule.CurrentInstance.SalesForceUserInfo
                                                                        .salesforce_bcc_email);
                                }

                                Log.Verbose("Adding 'Added to Salesforce' category to email");
                                OutlookUtility.AddOutlookCategory("Added to Salesforce",
                                                                  Outlook.OlCategoryColor.olCategoryColorDarkOrange);
                                Log.Verbose("'Added to Salesforce' category added to email");
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Error(string.Format("SF BCC exception: {0}", exception));
                        }

                        // Saves before the size and change key are read below, so they describe
                        // the saved draft.
                        MailItem.Save();

                        try
                        {
                            cloudMailMerge = new CloudMailMerge();

                            // CSV mode uses the CSV's row count; Outlook mode uses the number of
                            // members the processor expanded.
                            if (MailMergeRecipientMode == MailMergeRecipientModes.CSVRecipients)
                            {
                                cloudMailMerge.RecipientCount = NumberOfRecipients.ToString();
                            }
                            else
                            {
                                if (recipientProcessor != null)
                                {
                                    cloudMailMerge.RecipientCount = recipientProcessor.GetMembers().Count.ToString();
                                }
                                else
                                {
                                    Log.Error(string.Format(
                                        "Unexpected - recipientProcessor is null! Using NumberOfRecipients ({0}) as fallback",
                                        NumberOfRecipients));
                                    cloudMailMerge.RecipientCount = NumberOfRecipients.ToString();
                                }
                            }

                            if (recipientProcessor != null)
                            {
                                // Addresses of the distribution lists found during expansion,
                                // joined with commas and sent as list_names for a new campaign.
                                var addrs = RecipientProcessor.GetGroupAddresses(recipientProcessor.GetDLs());
                                cloudMailMerge.DistributionListNames = string.Join(",", addrs);
                            }
                            else
                            {
                                Log.Error("Unexpected - recipientProcessor is null!");
                            }

                            cloudMailMerge.MailMergeRecipientListId = Convert.ToInt32(MailMergeRecipientListID);
                            cloudMailMerge.Provider = "outlook";
                            cloudMailMerge.Aggregate = UseAggregateRecipients;
                            cloudMailMerge.DraftId = MailItem.EntryID;
                            cloudMailMerge.ChangeKey = GetChangeKey();

                            if (!string.IsNullOrEmpty(MailItem.Subject))
                            {
                                cloudMailMerge.Subject = System.Web.HttpUtility.UrlEncode(MailItem.Subject);
                            }
                            else
                            {
                                Log.Error("Unexpected - null MailItem.Subject!");
                            }

                            try
                            {
                                var timeZone = TimeZone.CurrentTimeZone;

                                TimeSpan offSet = timeZone.GetUtcOffset(DateTime.Now);

                                cloudMailMerge.UserTimezone = offSet.ToString();

                                if (SendLaterDateTime == DateTime.MinValue)
                                {
                                    // InvariantCulture keeps the designator as AM or PM whatever
                                    // the user's culture. An immediate send uses the current time,
                                    // a scheduled one the chosen time.
                                    cloudMailMerge.SendAt = DateTime.Now.ToString("yyyy-MM-dd hh:mm tt", CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    cloudMailMerge.SendAt = SendLaterDateTime.ToString("yyyy-MM-dd hh:mm tt", CultureInfo.InvariantCulture);
                                }

                                try
                                {
                                    cloudMailMerge.MessageSize = MailItem.Size.ToString();
                                }
                                catch (Exception exception)
                                {
                                    Log.Error(string.Format("CloudMailMerge MailItem.Size exception: {0}", exception));
                                }

                                try
                                {
                                    cloudMailMerge.TrackLinks =
                                        InspWrapper.ComposeWrapper.TrackHyperlinksPressed;
                                    cloudMailMerge.TrackOpens = InspWrapper.ComposeWrapper.TrackEmailPressed;
                                }
                                catch (Exception exception)
                                {
                                    Log.Error(string.Format("CloudMailMerge InspWrapper.ComposeWrapper exception: {0}", exception));

                                }

                            }
                            catch (Exception exception)
                            {
                                Log.Error(string.Format("CloudMailMerge object exception A: {0}", exception));
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Error(string.Format("CloudMailMerge object exception B: {0}", exception));
                        }

                        try
                        {
                            Log.InfoFormat(
                                "MailMergeEditMode: {0}; MailMergeRecipientMode: {1}; Rescheduling: {2}; MailMergeCampaignID: {3}; MailMergeRecipientListID: {4}; SendLaterDateTime: {5}; Tracking enabled: {6}; Link Tracking enabled: {7}; MessageSize: {8}",
                                MailMergeEditMode,
                                MailMergeRecipientMode,
                                Rescheduling,
                                string.IsNullOrEmpty(MailMergeCampaignID) ? "n/a" : MailMergeCampaignID,
                                MailMergeRecipientListID,
                                SendLaterDateTime == DateTime.MinValue
                                    ? "n/a"
                                    : SendLaterDateTime.ToString(),
                                InspWrapper.ComposeWrapper.TrackEmailPressed,
                                InspWrapper.ComposeWrapper.TrackHyperlinksPressed,
                                MailItem.Size);
                        }
                        catch (Exception exception)
                        {
                            Log.Error(string.Format("InfoFormat exeption: {0}", exception));
                        }


                        result = null;

                        // New drafts create a campaign. Update drafts first store the merge
                        // properties, which saves the item, then read the change key again after
                        // that save and send it with a PUT.
                        if (MailMergeEditMode == MailMergeEditModes.New)
                        {
                            result = SubmitDraft(cloudMailMerge, false);
                        }
                        else
                        {
                            UpdateCustomFieldsData(MailMergeCampaignID,
                                                   cloudMailMerge.MailMergeRecipientListId.ToString(),
                                                   SendLaterDateTime,
                                                   cloudMailMerge.UserTimezone,
                                                   UseAggregateRecipients,
                                                   true);

                            cloudMailMerge.MailMergeCampaign = new CloudMailMerge();
                            cloudMailMerge.ChangeKey = GetChangeKey();
                            result = SubmitDraft(cloudMailMerge, true);
                        }

                        // SubmitDraft returns null unless the server answered with status success,
                        // so this test is the only success path.
                        if (result != null && result.Status == "success")
                        {
                            Log.InfoFormat("Mail Merge submitted! (MailMergeCampaignID: {0}; MailMergeRecipientListID: {1})",
                                           result.MailMergeCampaignID, MailMergeRecipientListID);

                            MessageBox.Show(
                                "Your email draft has been submitted and will remain in your Drafts folder until it is processed.",
                                mailMergeTypeName + " Complete!", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);

                            // A first scheduling stores the new campaign ID, so reopening the
                            // draft loads it in Update mode; a reschedule keeps the stored ID.
                            if (SendLaterDateTime != DateTime.MinValue && !Rescheduling)
                            {
                                MailMergeCampaignID = result.MailMergeCampaignID;
                                UpdateCustomFieldsData(MailMergeCampaignID,
                                                       cloudMailMerge.MailMergeRecipientListId.ToString(),
                                                       SendLaterDateTime,
                                                       cloudMailMerge.UserTimezone,
                                                       UseAggregateRecipients,
                                                       true);
                            }

                            // Only the CSV that CreateCSVFile generated for an immediate
                            // Outlook-recipient send is deleted; an imported CSV or a scheduled
                            // merge keeps its file.
                            if (MailMergeRecipientMode == MailMergeRecipientModes.OutlookRecipients &&
                                SendLaterDateTime == DateTime.MinValue)
                            {
                                try
                                {
                                    if (File.Exists(CSVFilePath))
                                    {
                                        Log.DebugFormat("Deleting CSV '{0}'", CSVFilePath);
                                        File.Delete(CSVFilePath);
                                        Log.DebugFormat("Deleted {0}", CSVFilePath);
                                    }
                                    else
                                    {
                                        Log.DebugFormat("CSV doesn't exist at {0}", CSVFilePath);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Log.Error(exception);
                                }
                            }

                            // Closes the inspector and discards unsaved edits, leaving the saved
                            // draft in Drafts; the resulting Close event runs with submitting
                            // still true.
                            MailItem.Close(OlInspectorClose.olDiscard);

                            return true;
                        }

                        MessageBox.Show(
                            "An unexpected error sending the mail merge. Please try again. If the error persists, please contact technical support.",
                            mailMergeTypeName + " Error", MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);


                        Log.Error("Error occured - saving custom fields");

                        // Stores the merge properties with the delete flag, so the draft can be
                        // reopened and tried again; the campaign ID is whatever was known before
                        // this submit.
                        UpdateCustomFieldsData(MailMergeCampaignID,
                                               cloudMailMerge.MailMergeRecipientListId.ToString(),
                                               SendLaterDateTime,
                                               cloudMailMerge.UserTimezone,
                                               UseAggregateRecipients,
                                               true);


                        return false;
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    return false;
                }
                finally
                {
                    if (rdoMail != null)
                    {
                        Marshal.ReleaseComObject(rdoMail);
                        rdoMail = null;
                    }

                    submitting = false;
                }
            }
        }

        /// <summary>
        /// Sends the campaign as a form-encoded body: POST to the campaigns endpoint for a new
        /// merge, or PUT to that endpoint plus MailMergeCampaignID for an update. Returns the
        /// parsed response only when its status is success; any other status, HTTP error or
        /// exception gives null. A proxy-authentication failure switches useProxy on and retries
        /// once.
        /// </summary>
        internal CloudMailMergeResponse SubmitDraft(CloudMailMerge cloudMailMerge, bool updateOnly)
        {
            using (Log.VerboseCall())
            {
                CloudMailMergeResponse cloudMailMergeResponse = null;

                try
                {
                    var postData = "";
                    Uri uri = null;

                    if (!updateOnly)
                    {
                        uri =
                            new Uri(string.Format("{0}api/v1/mail_merge_campaigns",
                                                  AddinModule.CurrentInstance.PrivoRiaURL));
                    }
                    else
                    {
                        uri =
                            new Uri(string.Format("{0}api/v1/mail_merge_campaigns/{1}",
                                                  AddinModule.CurrentInstance.PrivoRiaURL,
                                                  MailMergeCampaignID));
                    }

                    // Only a URL starting with https installs the certificate callback and
                    // restricts the protocol to TLS 1.2. Both are static ServicePointManager
                    // settings and apply to every later request in the AppDomain. A URL shorter
                    // than five characters throws here, and the method returns null.
                    if (AddinModule.CurrentInstance.PrivoRiaURL.Substring(0, 5).ToLower() == "https")
                    {
                        ServicePointManager.ServerCertificateValidationCallback =
                            CertificateCheck;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                    request.Method = updateOnly ? "PUT" : "POST";
                    request.UserAgent = "PrivoRia Outlook Agent";
                    request.UseDefaultCredentials = true;
                    // Sends the add-in's stored cookie and also offers default Windows
                    // credentials.
                    request.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);
                    // 150000 ms, that is, two and a half minutes.
                    request.Timeout = 150000;

                    try
                    {
                        // Once a proxy challenge has been seen, uses an explicit proxy with the
                        // user's default credentials.
                        if (useProxy)
                        {
                            var webProxy = new WebProxy {UseDefaultCredentials = true};

                            request.Proxy = webProxy;
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }

                    using (Stream dataStream = request.GetRequestStream())
                    {
                        request.ContentType = "application/x-www-form-urlencoded";

                        try
                        {
                            // Updates omit provider, draft ID, subject and aggregate; send_at and
                            // user_timezone are added only when rescheduling.
                            if (updateOnly)
                            {
                                if (!Rescheduling)
                                {
                                    postData = string.Format(
                                        "mail_merge_recipient_list_id={0}&mail_merge_campaign[change_key]={1}&mail_merge_campaign[message_size]={2}&mail_merge_campaign[track_opens]={3}&mail_merge_campaign[track_links]={4}&mail_merge_campaign[mail_merge_email_count]={5}",
                                        cloudMailMerge.MailMergeRecipientListId,
                                        cloudMailMerge.ChangeKey,
                                        cloudMailMerge.MessageSize,
                                        cloudMailMerge.TrackOpens,
                                        cloudMailMerge.TrackLinks,
                                        cloudMailMerge.RecipientCount);
                                }
                                else
                                {
                                    postData = string.Format(
                                        "mail_merge_recipient_list_id={0}&mail_merge_campaign[change_key]={1}&mail_merge_campaign[send_at]={2}&mail_merge_campaign[user_timezone]={3}&mail_merge_campaign[message_size]={4}&mail_merge_campaign[track_opens]={5}&mail_merge_campaign[track_links]={6}&mail_merge_campaign[mail_merge_email_count]={7}",
                                        cloudMailMerge.MailMergeRecipientListId,
                                        cloudMailMerge.ChangeKey,
                                        cloudMailMerge.SendAt,
                                        cloudMailMerge.UserTimezone,
                                        cloudMailMerge.MessageSize,
                                        cloudMailMerge.TrackOpens,
                                        cloudMailMerge.TrackLinks,
                                        cloudMailMerge.RecipientCount);
                                }
                            }
                            else
                            {
                                var addresses = "";

                                var addresses2 = "";

                                if (!string.IsNullOrEmpty(cloudMailMerge.DistributionListNames))
                                {
                                    addresses = "&mail_merge_campaign[list_names]=" + cloudMailMerge.DistributionListNames;
                                }

                                if (!string.IsNullOrEmpty(cloudMailMerge.RecipientCount))
                                {
                                    addresses2 = "&mail_merge_campaign[mail_merge_email_count]=" +
                                                 cloudMailMerge.RecipientCount;
                                }

                                // Booleans format as True or False, as in track_opens=True. The
                                // subject arrives already URL-encoded from StartMailMerge, and
                                // list_names and the email count are appended only when non-empty.
                                postData = string.Format(
                                    "mail_merge_recipient_list_id={0}&mail_merge_campaign[provider]={1}&mail_merge_campaign[draft_id]={2}&mail_merge_campaign[change_key]={3}&mail_merge_campaign[aggregate]={4}&mail_merge_campaign[subject]={5}&mail_merge_campaign[send_at]={6}&mail_merge_campaign[user_timezone]={7}&mail_merge_campaign[message_size]={8}&mail_merge_campaign[track_opens]={9}&mail_merge_campaign[track_links]={10}{11}{12}",
                                    cloudMailMerge.MailMergeRecipientListId,
                                    cloudMailMerge.Provider,
                                    cloudMailMerge.DraftId,
                                    cloudMailMerge.ChangeKey,
                                    cloudMailMerge.Aggregate,
                                    cloudMailMerge.Subject,
                                    cloudMailMerge.SendAt,
                                    cloudMailMerge.UserTimezone,
                                    cloudMailMerge.MessageSize,
                                    cloudMailMerge.TrackOpens,
                                    cloudMailMerge.TrackLinks,
                                    addresses,
                                    addresses2);

                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception);
                        }

                        Log.Info("Email: '" + _mailItem.Subject + "'");
                        Log.InfoFormat("Sending {2} to {0} with body: {1}", uri, postData, request.Method);
                        Log.InfoFormat("SendLaterDateTime: {0}", SendLaterDateTime);
                        Log.InfoFormat("ChangeKey: {0}", cloudMailMerge.ChangeKey);
                        Log.DebugFormat("EntryID: {0}", _mailItem.EntryID);

                        // The body is encoded as ASCII, so every value has to be ASCII already;
                        // any other character would be written as a question mark.
                        Byte[] byteArray = (new ASCIIEncoding()).GetBytes(postData);
                        dataStream.Write(byteArray, 0, byteArray.Length);

                        // Every path through the loop body ends in break or return, so the request
                        // is sent once, plus at most one retry through the recursive call.
                        while (true)
                        {
                            try
                            {
                                using (WebResponse response = request.GetResponse())
                                {
                                    try
                                    {
                                        Log.Verbose("Response received - parsing");

                                        using (
                                            var stream = new StreamReader(response.GetResponseStream(),
                                                                          new ASCIIEncoding()))
                                        {
                                            try
                                            {
                                                var responseFromServer = stream.ReadToEnd();
                                                Log.VerboseFormat("Response: {0}", responseFromServer);

                                                var jsonResults = (JObject) JsonConvert.DeserializeObject(
                                                    responseFromServer);

                                                var cloudMailMergeResponse2 = jsonResults.ToObject
                                                    <CloudMailMergeResponse>();
                                                Log.DebugFormat("Status: {0}", cloudMailMergeResponse2.Status);
                                                // A non-success status is only logged, and null is
                                                // returned; the response body is not shown to the
                                                // user here.
                                                if (cloudMailMergeResponse2.Status != "success")
                                                {
                                                    Log.Error("Leaving - server error");
                                                }
                                                else
                                                {
                                                    cloudMailMergeResponse = cloudMailMergeResponse2;
                                                }
                                            }
                                            catch (Exception exception)
                                            {
                                                Log.Error(exception);
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Error(exception);
                                    }
                                }

                                break;
                            }
                            catch (WebException exception)
                            {
                                Log.Error(exception);
                                Log.Error(string.Format("Status: {0} (Source: {1})", exception.Status,
                                                         exception.Source));
                                Log.Error(string.Format("Response: {0}", exception.Response));

                                // Retries only if the proxy was not yet in use. With useProxy now
                                // true, a second proxy failure ends in the break below.
                                if (exception.Message.ToLower().Contains("proxy authentication required") && !useProxy)
                                {
                                    Log.Warn(
                                        "Proxy Authentication Required, Default Credentials Used; resending POST command");
                                    useProxy = true;
                                    return SubmitDraft(cloudMailMerge, updateOnly);
                                }

                                Log.Error("Unknown exception; leaving");

                                break;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                return cloudMailMergeResponse;
            }
        }

        /// <summary>
        /// Writes the merge state into the item's user properties and saves. Campaign and list IDs
        /// are written only when non-empty and are never removed here. For the date, time zone,
        /// HTML path, CSV path and count, an empty value with deleteFieldsIfParamValuesAreNull set
        /// removes the property. Otherwise the property is created if missing and overwritten. Any
        /// exception skips the save.
        /// </summary>
        protected void UpdateCustomFieldsData(string mailMergeCampaignID, string mailMergeListID,
                                                    DateTime sendLaterDateTime,
                                                    string userTimeZone, bool useAggregateRecipients,
                                                    bool deleteFieldsIfParamValuesAreNull)
        {
            using (Log.VerboseCall())
            {
                UserProperties userProperties = null;
                UserProperty userProperty = null;

                try
                {
                    userProperties = MailItem.UserProperties;

                    if (!string.IsNullOrEmpty(mailMergeCampaignID))
                    {
                        userProperty = userProperties.Find(CMMMCampaignID, true);

                        if (userProperty == null)
                        {
                            userProperty = userProperties.Add(CMMMCampaignID,
                                                              OlUserPropertyType.olText, false);
                        }

                        userProperty.Value = mailMergeCampaignID;
                    }

                    if (!string.IsNullOrEmpty(mailMergeListID))
                    {
                        userProperty = userProperties.Find(CMMMRecipListID, true);

                        if (userProperty == null)
                        {
                            userProperty = userProperties.Add(CMMMRecipListID,
                                                              OlUserPropertyType.olText, false);
                        }

                        userProperty.Value = mailMergeListID;
                    }

                    // The & operator evaluates both sides, but with two plain booleans it gives
                    // the same result as &&. With the flag false, a MinValue date is still
                    // written.
                    if (sendLaterDateTime == DateTime.MinValue & deleteFieldsIfParamValuesAreNull)
                    {
                        userProperty = userProperties.Find(CMMMSendLaterDateTime, true);
                        if (userProperty != null)
                        {
                            userProperty.Delete();
                        }
                    }
                    else
                    {
                        userProperty = userProperties.Find(CMMMSendLaterDateTime, true);
                        if (userProperty == null)
                        {
                            userProperty = userProperties.Add(CMMMSendLaterDateTime,
                                                              OlUserPropertyType.olDateTime, false,
                                                              OlFormatDateTime.olFormatDateTimeShortDayDateTime);
                        }

                        userProperty.Value = sendLaterDateTime;
                    }

                    if (string.IsNullOrEmpty(userTimeZone) & deleteFieldsIfParamValuesAreNull)
                    {
                        userProperty = userProperties.Find(CMMMUserTimezone, true);
                        if (userProperty != null)
                        {
                            userProperty.Delete();
                        }
                    }
                    else
                    {
                        // Without the delete path, the time zone is stored only for a scheduled
                        // send with a non-empty zone; otherwise any stored value is left
                        // untouched.
                        if (sendLaterDateTime != DateTime.MinValue && !string.IsNullOrEmpty(userTimeZone))
                        {
                            userProperty = userProperties.Find(CMMMUserTimezone, true);

                            if (userProperty == null)
                            {
                                userProperty = userProperties.Add(CMMMUserTimezone,
                                                                  OlUserPropertyType.olText, false);
                            }

                            userProperty.Value = userTimeZone;
                        }
                    }

                    // Reads composeWrapper directly, so a null wrapper throws here and skips the
                    // save.
                    if (string.IsNullOrEmpty(composeWrapper.ImportedHtmlFileName) & deleteFieldsIfParamValuesAreNull)
                    {
                        userProperty = userProperties.Find(CMMMImportedHTMLFilePath, true);
                        if (userProperty != null)
                        {
                            userProperty.Delete();
                        }
                    }
                    else
                    {
                        userProperty = userProperties.Find(CMMMImportedHTMLFilePath, true);
                        if (userProperty == null)
                        {
                            userProperty = userProperties.Add(CMMMImportedHTMLFilePath,
                                                              OlUserPropertyType.olText, false);
                        }

                        userProperty.Value = composeWrapper.ImportedHtmlFileName;
                    }

                    // Takes the CSVFilePath property rather than a parameter, as the HTML path
                    // above and the count below do.
                    if (string.IsNullOrEmpty(CSVFilePath) & deleteFieldsIfParamValuesAreNull)
                    {
                        userProperty = userProperties.Find(CMMMCSVFilePath, true);
                        if (userProperty != null)
                        {
                            userProperty.Delete();
                        }
                    }
                    else
                    {
                        userProperty = userProperties.Find(CMMMCSVFilePath, true);
                        if (userProperty == null)
                        {
                            userProperty = userProperties.Add(CMMMCSVFilePath,
                                                              OlUserPropertyType.olText, false);
                        }

                        userProperty.Value = CSVFilePath;
                    }

                    if (NumberOfRecipients == 0 & deleteFieldsIfParamValuesAreNull)
                    {
                        userProperty = userProperties.Find(CMMMNumberOfRecipients, true);
                        if (userProperty != null)
                        {
                            userProperty.Delete();
                        }
                    }
                    else
                    {
                        userProperty = userProperties.Find(CMMMNumberOfRecipients, true);
                        if (userProperty == null)
                        {
                            userProperty = userProperties.Add(CMMMNumberOfRecipients,
                                                              OlUserPropertyType.olInteger, false);
                        }

                        userProperty.Value = NumberOfRecipients;
                    }

                    // The aggregate flag is only ever written here as true. When it is false, a
                    // stored value is left as it is, and only DeleteCustomFields removes it.
                    if (useAggregateRecipients)
                    {
                        userProperty = userProperties.Find(CMMMUseAggregateRecipients, true);

                        if (userProperty == null & useAggregateRecipients)
                        {
                            userProperty = userProperties.Add(CMMMUseAggregateRecipients,
                                                              OlUserPropertyType.olYesNo, false);
                        }

                        userProperty.Value = useAggregateRecipients;
                    }

                    try
                    {
                        Log.Info(
                            string.Format(
                                "MailMergeCampaignID: {0}; MailMergeRecipientListID: {1}; SendLaterDateTime: {2}; NumberOfRecipients: {3}; ImportedHTMLFile: {4}; UserTimeZone: {5}; UseAggregateRecipients: {6}",
                                MailMergeCampaignID,
                                MailMergeRecipientListID,
                                SendLaterDateTime,
                                NumberOfRecipients,
                                composeWrapper.ImportedHtmlFileName,
                                UserTimeZone,
                                UseAggregateRecipients));
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }

                    // The change key is logged before and after the save, so the two lines show
                    // whether saving changed it.
                    Log.DebugFormat("Saving email; Change key: {0}", GetChangeKey());

                    MailItem.Save();

                    Log.DebugFormat("Email saved; Change key: {0}", GetChangeKey());
                }
                catch (Exception exception)
                {
                    Log.ErrorFormat("UserProps error: {0}", exception);
                }
                finally
                {
                    if (userProperties != null)
                    {
                        Marshal.ReleaseComObject(userProperties);
                        userProperties = null;
                    }

                    if (userProperty != null)
                    {
                        Marshal.ReleaseComObject(userProperty);
                        userProperty = null;
                    }
                }
            }
        }

        /// <summary>
        /// Posts a multipart/form-data request with the list ID and provider fields plus, when
        /// present, the CSV as recipients_csv and the imported HTML as body_template. On status
        /// success it returns the server's MailMergeRecipientList and clears UploadError. Otherwise
        /// UploadError holds the error body, shown when showErrorDialog is set, and null is
        /// returned. A proxy-authentication failure retries once with useProxy.
        /// </summary>
        private MailMergeRecipientList UploadData(string csvFilePath, String mailMergeRecipientListID,
                                                    bool showErrorDialog)
        {
            using (Log.VerboseCall())
            {
                MailMergeRecipientList mailMergeRecipientList = null;

                try
                {
                    // A run of dashes plus the current tick count in hex, so each call gets a new
                    // boundary.
                    string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                    // Each part is introduced by CRLF, two dashes, the boundary and CRLF; the
                    // closing marker below adds two trailing dashes after the boundary.
                    byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                    Uri uri =
                        new Uri(string.Format("{0}api/v1/mail_merge_campaigns/mail_merge_recipient_list",
                                              AddinModule.CurrentInstance.PrivoRiaURL));

                    if (AddinModule.CurrentInstance.PrivoRiaURL.Substring(0, 5).ToLower() == "https")
                    {
                        ServicePointManager.ServerCertificateValidationCallback =
                            CertificateCheck;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                    request.Method = "POST";
                    request.UserAgent = "PrivoRia Outlook Agent";
                    request.UseDefaultCredentials = true;
                    request.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);
                    request.Timeout = 150000;

                    try
                    {
                        if (useProxy)
                        {
                            var webProxy = new WebProxy {UseDefaultCredentials = true};

                            request.Proxy = webProxy;
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }

                    using (Stream requestStream = request.GetRequestStream())
                    {
                        request.ContentType = "multipart/form-data; boundary=" + boundary;

                        NameValueCollection postParameters = new NameValueCollection();

                        // A null list ID is written as an empty value, which is what happens on a
                        // first CSV import.
                        postParameters.Add("mail_merge_recipient_list_id", mailMergeRecipientListID);
                        postParameters.Add("provider", "outlook");

                        string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

                        foreach (string key in postParameters.Keys)
                        {
                            requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                            string formitem = string.Format(formdataTemplate, key, postParameters[key]);
                            byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);

                            requestStream.Write(formitembytes, 0, formitembytes.Length);
                        }

                        requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                        string headerTemplate =
                            "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

                        string header = "";
                        byte[] headerbytes;

                        if (!string.IsNullOrEmpty(csvFilePath))
                        {
                            // The filename field carries the full local path as given.
                            header = string.Format(headerTemplate, "recipients_csv", csvFilePath,
                                                   "application/vnd.ms-excel");

                            headerbytes = Encoding.UTF8.GetBytes(header);

                            requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                            requestStream.Write(headerbytes, 0, headerbytes.Length);

                            // Copies the file in 4 KB chunks straight into the request stream, so
                            // the file is never loaded whole.
                            using (var fileStream = new FileStream(csvFilePath, FileMode.Open, FileAccess.Read))
                            {
                                var buffer = new byte[4096];
                                int bytesRead = 0;

                                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, bytesRead);
                                }
                            }
                        }

                        // Requires composeWrapper, and reads the HTML file from its stored path,
                        // so the file must still exist there.
                        if (!string.IsNullOrEmpty(composeWrapper.ImportedHtmlFileName))
                        {
                            header = string.Format(headerTemplate, "body_template", composeWrapper.ImportedHtmlFileName, "text/plain");
                            headerbytes = Encoding.UTF8.GetBytes(header);

                            requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                            requestStream.Write(headerbytes, 0, headerbytes.Length);

                            using (var fileStream = new FileStream(composeWrapper.ImportedHtmlFileName, FileMode.Open, FileAccess.Read))
                            {
                                var buffer = new byte[4096];
                                int bytesRead = 0;

                                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    requestStream.Write(buffer, 0, bytesRead);
                                }
                            }
                        }

                        byte[] boundarybytesA = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

                        requestStream.Write(boundarybytesA, 0, boundarybytesA.Length);

                        Log.InfoFormat(
                            "Posting to {0} (CSVFilePath: {2};  ImportedHTMLFile: {3}; RecipientListID: {1})", uri,
                            mailMergeRecipientListID,
                            csvFilePath,
                            string.IsNullOrEmpty(composeWrapper.ImportedHtmlFileName) ? "n/a" : composeWrapper.ImportedHtmlFileName);

                        while (true)
                        {
                            try
                            {
                                using (WebResponse response = request.GetResponse())
                                {
                                    try
                                    {
                                        Log.Verbose("Response received - parsing");

                                        using (
                                            var stream = new StreamReader(response.GetResponseStream(),
                                                                          new ASCIIEncoding()))
                                        {
                                            try
                                            {
                                                var responseFromServer = stream.ReadToEnd();
                                                Log.VerboseFormat("Response: {0}", responseFromServer);

                                                var jsonResults = (JObject) JsonConvert.DeserializeObject(responseFromServer);

                                                var mailMergeUploadsResponse = jsonResults.ToObject<CloudMailMergeRecipientListResponse>();

                                                Log.DebugFormat("Status: {0}", mailMergeUploadsResponse.Status);

                                                // A failing status first tries to parse the same
                                                // JSON as an error response. If that parse fails,
                                                // the user sees a generic message whatever
                                                // showErrorDialog says.
                                                if (mailMergeUploadsResponse.Status != "success")
                                                {
                                                    Log.Error("Leaving - server error");

                                                    try
                                                    {
                                                        UploadError =
                                                            jsonResults.ToObject
                                                                <CloudMailMergeRecipientListErrorResponse>();
                                                    }
                                                    catch (Exception exception)
                                                    {
                                                        Log.Warn("Failed to deserialize");
                                                        MessageBox.Show(
                                                            "An unexpected error occurred processing the email recipients. Please contact technical support.",
                                                            mailMergeTypeName + " Error", MessageBoxButtons.OK,
                                                            MessageBoxIcon.Error);
                                                        Log.Error(exception);
                                                    }

                                                    if (showErrorDialog && UploadError != null)
                                                    {
                                                        // The status is shown upper-cased, then two line
                                                        // breaks, then the server's message.
                                                        MessageBox.Show(
                                                            UploadError.Status.ToUpper() +
                                                            ": " + Environment.NewLine + Environment.NewLine +
                                                            UploadError.Message,
                                                            mailMergeTypeName + " Error",
                                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                else
                                                {
                                                    UploadError = null;

                                                    mailMergeRecipientList =
                                                        mailMergeUploadsResponse.MailMergeRecipientList;
                                                }
                                            }
                                            catch (Exception exception)
                                            {
                                                Log.Error(exception);
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Error(exception);
                                    }
                                }

                                break;
                            }

                            catch (WebException exception)
                            {
                                Log.Error(exception);
                                Log.Error(string.Format("Status: {0} (Source: {1})", exception.Status,
                                                         exception.Source));
                                Log.Error(string.Format("Response: {0}", exception.Response));

                                if (exception.Message.ToLower().Contains("proxy authentication required") && !useProxy)
                                {
                                    Log.Warn(
                                        "Proxy Authentication Required, Default Credentials Used; resending POST command");
                                    useProxy = true;
                                    return UploadData(csvFilePath, mailMergeRecipientListID, showErrorDialog);
                                }

                                Log.Error("Unknown exception; leaving");

                                break;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                return mailMergeRecipientList;
            }
        }

        /// <summary>
        /// Applies the compose toggle. It copies TrackAggregatePressed into UseAggregateRecipients,
        /// whose setter writes it back and refreshes the controls, and flags a pending change in
        /// Update mode. It also disables the merge-field grid while aggregate is on, which blocks
        /// drag and double-click insertion.
        /// </summary>
        internal void UseAggregateRecipientsProc()
        {
            using (Log.VerboseCall())
            {
                if (composeWrapper == null)
                {
                    Log.Error("Null composeWrapper!");
                    return;
                }

                if (MailMergeEditMode == MailMergeEditModes.Update)
                {
                    composeWrapper.MailMergeChangesPending = true;
                }

                UseAggregateRecipients = composeWrapper.TrackAggregatePressed;
                gridControl1.Enabled = !UseAggregateRecipients;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Runs Cleanup only on explicit disposal, before the designer components and then the base
        /// form are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Cleanup();

            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);

        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloudMailMergeRegion));
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnFieldName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnFieldLabel = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.lblSendLater = new DevExpress.XtraEditors.LabelControl();
            this.lblImportedHTMLWarning = new DevExpress.XtraEditors.LabelControl();
            this.lblRecipient = new DevExpress.XtraEditors.LabelControl();
            this.cmdClearSendLater = new DevExpress.XtraEditors.SimpleButton();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemHeader = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemImportedHTMLWarning = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemSendLater = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemClearSendLater = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemImportedHTMLWarning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSendLater)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemClearSendLater)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Location = new System.Drawing.Point(7, 110);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1});
            this.gridControl1.Size = new System.Drawing.Size(280, 284);
            this.gridControl1.TabIndex = 0;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnFieldName,
            this.gridColumnFieldLabel});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsView.ShowColumnHeaders = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.OptionsView.ShowIndicator = false;
            this.gridView1.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumnFieldLabel, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // gridColumnFieldName
            // 
            this.gridColumnFieldName.Caption = "Field Name";
            this.gridColumnFieldName.FieldName = "FieldName";
            this.gridColumnFieldName.Name = "gridColumnFieldName";
            // 
            // gridColumnFieldLabel
            // 
            this.gridColumnFieldLabel.Caption = "Merge Field";
            this.gridColumnFieldLabel.ColumnEdit = this.repositoryItemTextEdit1;
            this.gridColumnFieldLabel.FieldName = "FieldLabel";
            this.gridColumnFieldLabel.Name = "gridColumnFieldLabel";
            this.gridColumnFieldLabel.OptionsColumn.AllowEdit = false;
            this.gridColumnFieldLabel.OptionsColumn.ReadOnly = true;
            this.gridColumnFieldLabel.Visible = true;
            this.gridColumnFieldLabel.VisibleIndex = 0;
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.ContextImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("repositoryItemTextEdit1.ContextImageOptions.Image")));
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // layoutControl1
            // 
            this.layoutControl1.AllowCustomization = false;
            this.layoutControl1.Controls.Add(this.lblSendLater);
            this.layoutControl1.Controls.Add(this.lblImportedHTMLWarning);
            this.layoutControl1.Controls.Add(this.lblRecipient);
            this.layoutControl1.Controls.Add(this.gridControl1);
            this.layoutControl1.Controls.Add(this.cmdClearSendLater);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(642, 181, 650, 400);
            this.layoutControl1.OptionsView.UseParentAutoScaleFactor = true;
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(294, 460);
            this.layoutControl1.TabIndex = 1;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // lblSendLater
            // 
            this.lblSendLater.Appearance.BackColor = System.Drawing.Color.Black;
            this.lblSendLater.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSendLater.Appearance.ForeColor = System.Drawing.Color.White;
            this.lblSendLater.Appearance.Options.UseBackColor = true;
            this.lblSendLater.Appearance.Options.UseFont = true;
            this.lblSendLater.Appearance.Options.UseForeColor = true;
            this.lblSendLater.Appearance.Options.UseTextOptions = true;
            this.lblSendLater.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lblSendLater.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblSendLater.Location = new System.Drawing.Point(15, 15);
            this.lblSendLater.Name = "lblSendLater";
            this.lblSendLater.Size = new System.Drawing.Size(201, 42);
            this.lblSendLater.StyleController = this.layoutControl1;
            this.lblSendLater.TabIndex = 9;
            this.lblSendLater.Text = "Scheduled to send at 5/30/2018 9:26 PM";
            // 
            // lblImportedHTMLWarning
            // 
            this.lblImportedHTMLWarning.Appearance.BackColor = System.Drawing.Color.Black;
            this.lblImportedHTMLWarning.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblImportedHTMLWarning.Appearance.ForeColor = System.Drawing.Color.White;
            this.lblImportedHTMLWarning.Appearance.Options.UseBackColor = true;
            this.lblImportedHTMLWarning.Appearance.Options.UseFont = true;
            this.lblImportedHTMLWarning.Appearance.Options.UseForeColor = true;
            this.lblImportedHTMLWarning.Appearance.Options.UseTextOptions = true;
            this.lblImportedHTMLWarning.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lblImportedHTMLWarning.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblImportedHTMLWarning.Location = new System.Drawing.Point(15, 406);
            this.lblImportedHTMLWarning.Name = "lblImportedHTMLWarning";
            this.lblImportedHTMLWarning.Size = new System.Drawing.Size(264, 39);
            this.lblImportedHTMLWarning.StyleController = this.layoutControl1;
            this.lblImportedHTMLWarning.TabIndex = 7;
            this.lblImportedHTMLWarning.Text = "NOTE: Your imported HTML is for preview purposes only - changes you make in the m" +
    "essage body will not be used in the email we\'re sending.";
            // 
            // lblRecipient
            // 
            this.lblRecipient.Appearance.BackColor = System.Drawing.Color.Black;
            this.lblRecipient.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRecipient.Appearance.ForeColor = System.Drawing.Color.White;
            this.lblRecipient.Appearance.Options.UseBackColor = true;
            this.lblRecipient.Appearance.Options.UseFont = true;
            this.lblRecipient.Appearance.Options.UseForeColor = true;
            this.lblRecipient.Appearance.Options.UseTextOptions = true;
            this.lblRecipient.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lblRecipient.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblRecipient.Location = new System.Drawing.Point(15, 77);
            this.lblRecipient.Name = "lblRecipient";
            this.lblRecipient.Size = new System.Drawing.Size(264, 21);
            this.lblRecipient.StyleController = this.layoutControl1;
            this.lblRecipient.TabIndex = 4;
            this.lblRecipient.Text = "<no recipients>";
            // 
            // cmdClearSendLater
            // 
            this.cmdClearSendLater.Location = new System.Drawing.Point(228, 25);
            this.cmdClearSendLater.Name = "cmdClearSendLater";
            this.cmdClearSendLater.Size = new System.Drawing.Size(59, 22);
            this.cmdClearSendLater.StyleController = this.layoutControl1;
            this.cmdClearSendLater.TabIndex = 10;
            this.cmdClearSendLater.Text = "Clear";
            this.cmdClearSendLater.Click += new System.EventHandler(this.cmdClearSendLater_Click);
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.AppearanceGroup.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(83)))), ((int)(((byte)(7)))));
            this.layoutControlGroup1.AppearanceGroup.Options.UseBackColor = true;
            this.layoutControlGroup1.AppearanceItemCaption.BackColor = System.Drawing.Color.Black;
            this.layoutControlGroup1.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.layoutControlGroup1.AppearanceItemCaption.ForeColor = System.Drawing.Color.White;
            this.layoutControlGroup1.AppearanceItemCaption.Options.UseBackColor = true;
            this.layoutControlGroup1.AppearanceItemCaption.Options.UseFont = true;
            this.layoutControlGroup1.AppearanceItemCaption.Options.UseForeColor = true;
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem1,
            this.layoutControlItemHeader,
            this.layoutControlItemImportedHTMLWarning,
            this.layoutControlItemSendLater,
            this.layoutControlItemClearSendLater});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 5, 5, 5);
            this.layoutControlGroup1.Size = new System.Drawing.Size(294, 460);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.gridControl1;
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 103);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(284, 288);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextVisible = false;
            // 
            // layoutControlItemHeader
            // 
            this.layoutControlItemHeader.Control = this.lblRecipient;
            this.layoutControlItemHeader.Location = new System.Drawing.Point(0, 62);
            this.layoutControlItemHeader.Name = "layoutControlItemHeader";
            this.layoutControlItemHeader.Padding = new DevExpress.XtraLayout.Utils.Padding(10, 10, 10, 10);
            this.layoutControlItemHeader.Size = new System.Drawing.Size(284, 41);
            this.layoutControlItemHeader.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.layoutControlItemHeader.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemHeader.TextToControlDistance = 0;
            this.layoutControlItemHeader.TextVisible = false;
            // 
            // layoutControlItemImportedHTMLWarning
            // 
            this.layoutControlItemImportedHTMLWarning.Control = this.lblImportedHTMLWarning;
            this.layoutControlItemImportedHTMLWarning.Location = new System.Drawing.Point(0, 391);
            this.layoutControlItemImportedHTMLWarning.Name = "layoutControlItemImportedHTMLWarning";
            this.layoutControlItemImportedHTMLWarning.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 5, 5, 5);
            this.layoutControlItemImportedHTMLWarning.Size = new System.Drawing.Size(284, 59);
            this.layoutControlItemImportedHTMLWarning.Spacing = new DevExpress.XtraLayout.Utils.Padding(5, 5, 5, 5);
            this.layoutControlItemImportedHTMLWarning.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemImportedHTMLWarning.TextVisible = false;
            this.layoutControlItemImportedHTMLWarning.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItemSendLater
            // 
            this.layoutControlItemSendLater.Control = this.lblSendLater;
            this.layoutControlItemSendLater.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemSendLater.Name = "layoutControlItemSendLater";
            this.layoutControlItemSendLater.Padding = new DevExpress.XtraLayout.Utils.Padding(10, 10, 10, 10);
            this.layoutControlItemSendLater.Size = new System.Drawing.Size(221, 62);
            this.layoutControlItemSendLater.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.layoutControlItemSendLater.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemSendLater.TextToControlDistance = 0;
            this.layoutControlItemSendLater.TextVisible = false;
            this.layoutControlItemSendLater.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItemClearSendLater
            // 
            this.layoutControlItemClearSendLater.Control = this.cmdClearSendLater;
            this.layoutControlItemClearSendLater.ControlAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            this.layoutControlItemClearSendLater.Location = new System.Drawing.Point(221, 0);
            this.layoutControlItemClearSendLater.Name = "layoutControlItemClearSendLater";
            this.layoutControlItemClearSendLater.Size = new System.Drawing.Size(63, 62);
            this.layoutControlItemClearSendLater.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.AutoSize;
            this.layoutControlItemClearSendLater.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemClearSendLater.TextToControlDistance = 0;
            this.layoutControlItemClearSendLater.TextVisible = false;
            this.layoutControlItemClearSendLater.TrimClientAreaToControl = false;
            this.layoutControlItemClearSendLater.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // CloudMailMergeRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 460);
            this.Controls.Add(this.layoutControl1);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "CloudMailMergeRegion";
            this.Text = "PrivoRia Mail Merge";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemImportedHTMLWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSendLater)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemClearSendLater)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
