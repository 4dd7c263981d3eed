/*
 * Adds an Outlook form region for desktop mail merge on top of the cloud mail-merge region, shown
 * only for unsent mail items carrying a "CmDmmId" user property. Before the form shows, it fetches
 * the inspector's template wrapper and registers itself with it; after showing, it tells the
 * wrapper the region is ready. InitializeMailItem resolves the inspector, mail item and wrappers
 * step by step. The merge fields come from the default recipient fields or an imported CSV. On
 * send, Outlook's own send is cancelled and the desktop mail merge manager creates the emails,
 * after which the compose item is closed through a window message.
 */
using AddinExpress.OL;
using RenvaZo.Objects;
using PrivoRia.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Card;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.Tile;
using DevExpress.XtraLayout.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using PrivoRia.Objects;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraSplashScreen;

namespace PrivoRia.Regions
{
    /// <summary>
    /// Works through the inspector wrappers kept by the add-in module. Every Outlook COM object it
    /// fetches is released in a finally block, so the item is not held after each call.
    /// </summary>
    internal class DesktopMailMergeRegion : CloudMailMergeRegion
    {
        /// <summary>
        /// Looked up from the current inspector each time the form is about to show. It stays null
        /// when that inspector is not wrapped by a desktop mail merge template wrapper, and then
        /// the before- and after-show steps skip all wrapper calls.
        /// </summary>
        internal DesktopMailMergeTemplateWrapper TemplateWrapper { get; private set; }
        /// <summary>
        /// Created only by a successful ImportCSV, from the CSV path, its email column name and the
        /// imported fields.
        /// </summary>
        internal CsvEmailAddressProcessor AddressProcessor { get; private set; }

        protected static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("DesktopMailMergeRegion");
        /// <summary>
        /// Filled on Load and again before each show, and fetched lazily in InitializeMailItem if
        /// still null, because send and preview call its manager.
        /// </summary>
        private AddinModule addinModule;
        /// <summary>
        /// Set only through the InspWrapper setter, and is the wrapper that PreviewMailMerge passes
        /// to the manager. It can differ from TemplateWrapper, which is looked up separately.
        /// </summary>
        private DesktopMailMergeTemplateWrapper theWrapper;

        public DesktopMailMergeRegion()
        {
            // This name appears in the log lines and in the CC/BCC warning title.
            mailMergeTypeName = "Desktop Mail Merge";
            this.Load += DesktopMailMergeRegion_Load;
        }

        private void DesktopMailMergeRegion_Load(object sender, EventArgs e)
        {
            addinModule = AddinModule.CurrentInstance;
        }

        protected override void ADXBeforeFormShow_handler()
        {
            base.ADXBeforeFormShow_handler();
            using (Log.DebugCall())
            {
                // 29-Aug-17  Initial visibilty is false
                Visible = false;

                // Fetched again here because this handler can run before the Load event.
                addinModule = AddinModule.CurrentInstance;

                // 04-Jan-17 Test all appropriate things to see if this thing should really
                // be displayed!!

                // Need to know whether this item has UserProperties set e.g. it is an opened item
                TemplateWrapper = AddinModule.GetInspectorWrapper(InspectorObj as Outlook.Inspector) as DesktopMailMergeTemplateWrapper;
                // Only a mail item that is still unsent and carries the "CmDmmId" property makes
                // the region active and visible. Any other item keeps the Visible = false set
                // above. The wrapper is still wired up below either way.
                if (TemplateWrapper != null)
                {
                    if (MailItem != null && !MailItem.Sent)
                    {
                        Outlook.UserProperties userProperties = null;
                        Outlook.UserProperty cmUserProperty = null;
                        try
                        {
                            userProperties = MailItem.UserProperties;
                            // Find is only tried when the item has at least one user property.
                            if (userProperties.Count > 0)
                            {
                                cmUserProperty = userProperties.Find("CmDmmId");
                                if (cmUserProperty != null)
                                {
                                    Log.Debug("Activating Desktop Mail Merge region");
                                    RegionState = ADXRegionState.Active;
                                    Visible = true;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            // The property objects are released even when Find throws, so Outlook
                            // does not keep references to the item's property collection.
                            if (userProperties != null)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(userProperties);
                            }
                            userProperties = null;
                            if (cmUserProperty != null)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(cmUserProperty);
                            }
                            cmUserProperty = null;
                        }

                    }

                    // Wiring happens here, before the form appears. ADXAfterFormShow_handler then
                    // calls AvailableFieldsRegionReady, so the wrapper knows the region before it
                    // is told the region is ready.
                    TemplateWrapper.TemplateWrapperInitialized += new EventHandler<EventArgs>(TemplateWrapper_TemplateWrapperInitialized);
                    TemplateWrapper.SetAvailableFieldsRegion(this);
                }

                Log.DebugFormat("this.Visible={0}", this.Visible);
            } // using Log.DebugCall
        }

        protected override void ADXAfterFormShow_handler()
        {
            base.ADXAfterFormShow_handler();
            if (TemplateWrapper != null)
            {
                TemplateWrapper.AvailableFieldsRegionReady();
            }
        }

        private void TemplateWrapper_TemplateWrapperInitialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies each default recipient field's label and name into a new cloud merge field and
        /// binds the grid to that list. An empty AvailableFields list leaves the grid bound to an
        /// empty list.
        /// </summary>
        protected override void LoadDefaultMergeFields()
        {
            // Convert custom MailMergeFields to cloud merge fields
            List<RenvaZo.Objects.MailMergeField> mailMergeFields = RenvaZo.Objects.MailMergeRecipient.AvailableFields;
            List<RenvaZo.Objects.CloudMailMergeFields> cmmfList = new List<RenvaZo.Objects.CloudMailMergeFields>();
            foreach (var fld in mailMergeFields)
            {
                var cmf = new RenvaZo.Objects.CloudMailMergeFields();
                cmf.FieldLabel = fld.FieldLabel;
                cmf.FieldName = fld.FieldName;
                cmmfList.Add(cmf);
            }
            gridControl1.DataSource = cmmfList;
        }

        /// <summary>
        /// Delegates the file choice and parsing to the template wrapper's validation region. When
        /// there is no validation region, or its ImportCSV returns null, the grid, path, recipient
        /// mode and address processor all stay as they were.
        /// </summary>
        internal override void ImportCSV()
        {
            DesktopMailMergeValidationRegion vr = TemplateWrapper.ValidationRegion;
            if (vr != null)
            {
                List<CloudMailMergeFields> fields = vr.ImportCSV();
                if (fields != null)
                {
                    CSVFilePath = vr.CSVFileName;

                    // A visible validation region is hidden through the inspector wrapper before
                    // the grid switches to the CSV fields.
                    if (vr.Visible == true)
                    {
                        InspWrapper.ShowHideValidationRegion(false);
                    }

                    gridControl1.DataSource = fields;
                    // From here on recipients come from the CSV rather than the Outlook
                    // recipients. InitializeMailItem sets the mode back to Outlook recipients.
                    MailMergeRecipientMode = CloudMailMergeRegion.MailMergeRecipientModes.CSVRecipients;

                    // 28-Nov-17 Create the email address processor too
                    AddressProcessor = new CsvEmailAddressProcessor(CSVFilePath, vr.CSVEmailFieldName, fields);
                }
            }
        }

        // 14-Dec-17  DMM HTML Files shouldn't have attachments moved, I think
        internal override bool ImportHTML()
        {
            // The wrapper hears about the imported file only when the base import reports success;
            // a failed import returns false without touching it.
            bool rslt = base.ImportHTML();
            if (rslt)
            {
                TemplateWrapper.HTMLImported(TemplateWrapper.ImportedHtmlFileName);
            }
            return rslt;
        }

        /// <summary>
        /// The setter accepts only a desktop mail merge template wrapper and stores it in three
        /// places: theWrapper, _inspWrapper and composeWrapper. A value of another type leaves the
        /// earlier wrapper in place if one was set; otherwise _inspWrapper is cleared and an error
        /// is logged. Null clears theWrapper and _inspWrapper but leaves composeWrapper.
        /// </summary>
        internal override InspectorWrapper InspWrapper
        {
            get
            {
                return base.InspWrapper;
            }
            set
            {
                if (value != null)
                {
                    if (value is DesktopMailMergeTemplateWrapper)
                    {
                        theWrapper = value as DesktopMailMergeTemplateWrapper;
                        _inspWrapper = theWrapper;
                        composeWrapper = theWrapper;
                    }

                    if (theWrapper == null)
                    {
                        _inspWrapper = null;
                        Log.Error("InspWrapper is NOT a DesktopMailMergeComposeItem!");
                    }

                }
                else
                {
                    theWrapper = null;
                    _inspWrapper = null;
                }
            }
        }

        /// <summary>
        /// Returns true once the inspector wrapper, compose wrapper and mail item are all known,
        /// and builds whatever is missing in order: inspector, mail item, "CmDmmId" check,
        /// inspector wrapper, compose wrapper. A missing user property collection or a missing
        /// "CmDmmId" property hides the region and returns false. The step counter goes up before
        /// each stage, so an exception log shows how far it got.
        /// </summary>
        internal override bool InitializeMailItem()
        {
            using (Log.VerboseCall())
            {
                int step = 0;

                Outlook.UserProperties userProperties = null;
                Outlook.UserProperty cmUserProperty = null;

                try
                {
                    // 19-Dec-17  CMR-343 It would be nice if the content of DMM mail didn't show up in the CM sent pane
                    layoutControlItemHeader.Visibility = LayoutVisibility.Never;

                    step++;
                    // The quick path: an item already set up returns at once without another look
                    // at its user properties.
                    if (InspWrapper != null && composeWrapper != null && MailItem != null)
                    {
                        Log.Debug("All good");
                        return true;
                    }

                    step++;
                    if (_inspector == null)
                    {
                        _inspector = InspectorObj as Outlook.Inspector;
                        if (_inspector == null)
                        {
                            Log.Error("Could not get Inspector!");
                            return false;
                        }

                        Log.Verbose("Inspector set");
                    }

                    step++;
                    // The mail item is read from the inspector only when neither a compose wrapper
                    // nor a cached item exists.
                    if (composeWrapper == null && _mailItem == null)
                    {
                        _mailItem = _inspector.CurrentItem as Outlook.MailItem;
                        if (MailItem == null)
                        {
                            Log.Error("Could not get MailItem from Inspector!");
                            return false;
                        }

                        Log.Verbose("MailItem retrieved from InspectorObj");
                    }

                    step++;
                    if (_mailItem == null)
                    {
                        Log.Error("Could not get MailItem at all!");
                        return false;
                    }

                    step++;
                    userProperties = MailItem.UserProperties;

                    step++;
                    if (userProperties == null)
                    {
                        Log.Error("Can't check if the item is a {0} item; hiding region", mailMergeTypeName);
                        Visible = false;
                        return false;
                    }

                    step++;
                    cmUserProperty = userProperties.Find("CmDmmId");

                    step++;
                    if (cmUserProperty == null)
                    {
                        Log.InfoFormat("Not a {0} item; hiding region", mailMergeTypeName);
                        Visible = false;
                        return false;
                    }

                    step++;

                    if (_inspWrapper == null)
                    {
                        // Set the inspectorWrapper if possible
                        if (addinModule == null)
                            addinModule = AddinModule.CurrentInstance;

                        // The add-in module matches the inspector to a GUID, and the GUID is the
                        // key into wrappedInspectors. An empty GUID skips the lookup, and the null
                        // check below then returns false.
                        var guid = addinModule.GetInspectorIdByMatchingInspector(InspectorObj as Outlook.Inspector);
                        if (guid != Guid.Empty)
                        {
                            // Goes through the property setter, so a wrapper of any other type is
                            // refused rather than stored.
                            InspWrapper = addinModule.wrappedInspectors[guid];
                            if (_inspWrapper == null)
                            {
                                Log.Error("Failed to retrieve inspectorWrapper!");
                            }


                        }

                        if (InspWrapper != null)
                        {
                            Log.Verbose("InspWrapper set");
                        }
                    }
                    else
                    {
                        Log.Verbose("InspWrapper Ok");
                    }

                    step++;
                    if (_inspWrapper == null)
                    {
                        Log.Verbose("Null InspWrapper");
                        return false;
                    }

                    step++;
                    if (composeWrapper == null)
                    {
                        // The compose wrapper is taken from the inspector wrapper when the setter
                        // has not already filled it.
                        composeWrapper = _inspWrapper.ComposeWrapper;
                        Log.DebugFormat("Initialized for wrapper {0}", _inspWrapper.Id);
                    }

                    step++;
                    // A successful setup always sets the recipient mode back to Outlook
                    // recipients.
                    MailMergeRecipientMode = CloudMailMergeRegion.MailMergeRecipientModes.OutlookRecipients;

                    Log.Debug("Done");
                    return true;
                }
                catch (Exception exc)
                {
                    Log.ErrorFormat("step={0}. Exception={1}", step, exc);
                    return false;
                }
                finally
                {
                    if (userProperties != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(userProperties);
                        userProperties = null;
                    }
                    if (cmUserProperty != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(cmUserProperty);
                        cmUserProperty = null;
                    }
                }

            } // using
        }

        // Could put this in a base implementation, I guess.
        protected override void mailItem_Send(ref bool Cancel)
        {
            using (Log.DebugCall())
            {
                Outlook.UserProperties userProperties = null;
                Outlook.UserProperty cmUserProperty = null;
                try
                {
                    // Cancel starts true, so Outlook never sends the compose item itself. Only the
                    // two early exits below, with no user properties or no "CmDmmId" property, set
                    // it back to false and let a normal send go ahead. Every other return,
                    // including errors and success, keeps the send cancelled.
                    Cancel = true;
                    userProperties = _mailItem.UserProperties;
                    if (userProperties == null)
                    {
                        Log.Error("Can't check if the item is a " + mailMergeTypeName + " item");
                        // 17-Feb-17  This is bad, but no reason to cancel at this point, I think
                        Cancel = false;
                        return;
                    }

                    // 20-Feb-18 Now that we've implemented signout functionality we have to check it here
                    if (!InspWrapper.LoggedIntoPrivoRia)
                    {
                        Log.Warn("Use not signed into CM");
                        MessageBox.Show("Your Desktop Mail Merge cannot be sent while you are signed out of PrivoRia. Please sign in and try again.",
                                    "PrivoRia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Cancel = true;
                        return;
                    }

                    cmUserProperty = userProperties.Find("CmDmmId");
                    if (cmUserProperty == null)
                    {
                        Log.Error("No CMDMM_ID property found");
                        // 17-Feb-17 same
                        Cancel = false;
                        return;
                    }

                    // When the email tracking helper has seen network errors, a network-error
                    // dialog is shown and the send stays cancelled.
                    if (AddinModule.CurrentInstance.EmailTrackingHelper.NetworkErrorsDetected)
                    {
                        Log.Warn("Network errors detected - aborting tracking.");
                        CMMessage cmError = new CMMessage(CMMessage.MessageType.NetworkError);
                        cmError.ShowDialog();
                        cmError.Dispose();
                        return;
                    }

                    // 29-Nov-17  This changed for v1.7.0
                    DesktopMailMergeTemplateWrapper iw = InspWrapper as DesktopMailMergeTemplateWrapper;
                    if (iw != null)
                    {
                        // Also blocks the send when the shared validity check fails; any message
                        // is left to that check.
                        if (!CheckBasicValidityOfEmail(true, true, "Desktop Mail Merge"))
                        {
                            return;
                        }

                        // CC or BCC entries block the merge, because all recipients must start in
                        // the To field.
                        if (!string.IsNullOrEmpty(MailItem.CC) || !string.IsNullOrEmpty(MailItem.BCC))
                        {
                            MessageBox.Show("You have included recipients in the 'CC' or 'BCC' field. Please move these to the 'To' field when sending with PrivoRia Mail Merge. We will ensure all recipients are placed in the 'BCC' field upon clicking send. Please contact support@helpdesk.example with any questions.", this.mailMergeTypeName + " Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            Log.Warn("CC or BCC recipients detected");
                            return;
                        }

                        // Just call a method on the desktopmailmergemanager via addinmodule, maybe?
                        var recipient = new RenvaZo.Objects.MailMergeRecipient(RenvaZo.Objects.RedemptionUtils.GetSenderSMTPAddress());

                        if (UseAggregateRecipients)
                        {
                            // Move every recipient of the compose item to BCC

                            Outlook.Recipients recips = MailItem.Recipients;

                            if (recips != null)
                            {
                                // Outlook collections are 1-based, so the loop runs from Count
                                // down to 1. Each recipient is released in its own finally, so a
                                // failure on one recipient is logged and the loop goes on to the
                                // next. With three recipients, indexes 3, 2 and 1 are each moved
                                // to BCC.
                                for (int i = recips.Count; i > 0; i--)
                                {
                                    Outlook.Recipient recip = recips[i];

                                    try
                                    {
                                        recip.Type = (int)Outlook.OlMailRecipientType.olBCC;
                                    }
                                    catch (Exception exc)
                                    {
                                        Log.Error(exc.ToString());
                                    }
                                    finally
                                    {
                                        if (recip != null)
                                        {
                                            System.Runtime.InteropServices.Marshal.ReleaseComObject(recip);
                                        }
                                        recip = null;

                                    }

                                }

                                System.Runtime.InteropServices.Marshal.ReleaseComObject(recips);
                                recips = null;

                                // The item is saved only after every recipient's type has changed,
                                // so the BCC moves are kept.
                                MailItem.Save();
                            }
                        }

                        // The template item is saved before the manager is called, so it works
                        // from the current content.
                        iw.Item.Save();

                        string responseMessage = null;

                        List<string> rslt = addinModule.DesktopMailMergeManager.CREATE_AND_SEND_Emails(iw, out responseMessage);

                        // Any splash screen still open is closed before the result message box
                        // appears.
                        if (SplashScreenManager.Default != null && SplashScreenManager.Default.IsSplashFormVisible == true)
                        {
                            SplashScreenManager.CloseForm();
                        }

                        // A null or empty list from the manager counts as failure, and the
                        // manager's response message is shown to the user.
                        if (rslt == null || rslt.Count == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Failed to create emails to be sent." + "\n" + responseMessage);
                        }
                        else
                        {
                            // This flag is set only on a successful hand-off to the manager, just
                            // before the item is closed.
                            submitting = true;

                            Log.Info("Your Emails will now begin sending");
                            MessageBox.Show("Your Emails will now begin sending");


                            // 19-Dec-17  CMR-343  Things work better if you don't send the email...

                            // 20-Dec-17  CMR-62 If the item "Keep a copy" setting is no, work fine, but if it is on I get "EntryID is invalid";
                            // This happens if I save the item to close it. I should be able to close it without saving, by calling IDX_CloseItem,
                            // but I got erratic behavior.  So the thinking now is to send a WM_ message (defined in the included
                            // outlook.h C++ header), which the CMAddin will pick up
                            // in an override of an addin express method meant for that.
                            addinModule.DesktopMailMergeManager.ItemToClose = _mailItem.EntryID;
                            Log.Verbose("Sending WM_CloseMailItem");
                            // The EntryID stored above tells the add-in module which item to close
                            // when it handles this message.
                            addinModule.SendMessage(0x0474);


                        }


                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Something went wrong.");
                    }
                }
                catch (Exception exc)
                {
                    // Exceptions are only logged, so Cancel keeps whatever value it had when the
                    // error happened; after the first line that is true.
                    Log.ErrorFormat("mailItem_Send produced an exception: {0}", exc);
                }
                finally
                {
                    // The property objects are released on every path, including the early returns
                    // above.
                    if (cmUserProperty != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(cmUserProperty);
                    }
                    cmUserProperty = null;
                    if (userProperties != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(userProperties);
                    }
                    userProperties = null;
                }


            } // using Log.DebugCall
        }

        /// <summary>
        /// Defers to the base region's write handling without change.
        /// </summary>
        protected override void mailItem_Write(ref bool Cancel)
        {
            // 27-Feb-17 I moved this code because this class doesn't derive from BaseMailMergeRegion now

            base.mailItem_Write(ref Cancel);
        }

        /// <summary>
        /// Uses the same validity check as sending but with both flags false. It passes theWrapper,
        /// not TemplateWrapper, to the manager's preview. Failures are logged and not shown to the
        /// user.
        /// </summary>
        internal override void PreviewMailMerge()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (!CheckBasicValidityOfEmail(false, false, "Desktop Mail Merge"))
                    {
                        return;
                    }

                    addinModule.DesktopMailMergeManager.PREVIEW(theWrapper);
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
            } // using
        }

        /// <summary>
        /// Designer layout: it sizes the region, sets its icon from the resources and places the
        /// header layout item. The layout control and header item are wrapped in BeginInit/EndInit
        /// so their settings are applied together.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopMailMergeRegion));
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemHeader)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(642, 181, 650, 400);
            this.layoutControl1.OptionsView.UseParentAutoScaleFactor = true;
            // 
            // layoutControlItemHeader
            // 
            this.layoutControlItemHeader.Location = new System.Drawing.Point(0, 62);
            // 
            // DesktopMailMergeRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(294, 460);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "DesktopMailMergeRegion";
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemHeader)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
