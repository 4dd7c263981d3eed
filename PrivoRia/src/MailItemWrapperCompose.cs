using AddinExpress.MSO;
using AddinExpress.OL;
using PrivoRia.Objects;
using PrivoRia.Regions;
using TorneLin;
using Microsoft.CSharp.RuntimeBinder;
using mshtml;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using TracerX;
using Word = global::Microsoft.Office.Interop.Word;

namespace PrivoRia
{
    internal partial class MailItemWrapperCompose : InspectorWrapper, IComposeWrapper, IItemWrapper
    {

        #region Declarations

        /// <summary>
        /// One logger is shared by all instances; its category string is the name under which
        /// entries from this class appear in the trace output.
        /// </summary>
        private static readonly Logger Log = Logger.GetLogger("AddIn.MailItemWrapperCompose");
        /// <summary>
        /// Backing field for BccToSalesforcePressed. Only that property's setter writes it, and the
        /// setter keeps it false for IC users.
        /// </summary>
        private bool _bccToSalesforcePressed;
        /// <summary>
        /// The ribbon controls are single objects owned by AddinModule.CurrentInstance.
        /// InitializeEventHandlers copies their references into these fields and subscribes this
        /// wrapper's handlers. Until it runs, the fields are null, and the null-conditional
        /// Invalidate calls in this class do nothing.
        /// </summary>
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeCM;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeHideSidebar;
        AddinExpress.MSO.ADXRibbonMenu adxRMInspectorComposeMore;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMSignOut;
        AddinExpress.MSO.ADXRibbonMenu adxRMInspectorComposeMMDDG;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMDDGsEnabled;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMDDGFullContactDetails;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMDDGUseAD;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMImportHTML;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMDesignHTML;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMPreviewMailMerge;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMSendLater;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMUploadCSV;
        AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeMMUseAggregateRecips;
        /// <summary>
        /// These four buttons are internal rather than private.
        /// ApplyDefaultPreferencesForComposeRibbon sets Enabled on them without a null check, so it
        /// depends on InitializeEventHandlers having assigned them first.
        /// </summary>
        internal AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeBCCToSF;
        internal AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeSFTemplates;
        internal AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeEmailTemplates;
        internal AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeTrackEmail;
        internal AddinExpress.MSO.ADXRibbonButton adxRBInspectorComposeTrackHyperlinks;
        /// <summary>
        /// Backing field for IsCloudMailMergeDraft. Going through the property also writes a
        /// verbose log line on every assignment.
        /// </summary>
        private bool _isCloudMailMergeDraft;
        /// <summary>
        /// Backing field for TrackEmailPressed. The setter also asks the add-in module for a new
        /// email session key whenever true is assigned.
        /// </summary>
        private bool _trackEmailPressed;
        private bool _trackHyperlinksPressed;

        /// <summary>
        /// Backing field for ReschedulingMailMerge. The setter invalidates the Send Later button so
        /// its caption is re-queried.
        /// </summary>
        private bool _reschedulingMailMerge;
        /// <summary>
        /// Backing field for SigningOut. Assigning true through the property also forces
        /// KeepSideBarOpen to true.
        /// </summary>
        private bool _signingOut;
        /// <summary>
        /// The compose ribbon group. Its PropertyChanging handler decides group visibility and can
        /// also hide the dashboard region for IC users.
        /// </summary>
        AddinExpress.MSO.ADXRibbonGroup adxRGInspectorCompose;
        /// <summary>
        /// Debounce timer for To, Cc and Bcc changes. It is null until the first qualifying change,
        /// and Item_Send stops it and drops it again. A null Tag means the timer is stopped and can
        /// be restarted; "running" means a tick is pending.
        /// </summary>
        private System.Windows.Forms.Timer recipientChangeTimer;

        #endregion
        /// <summary>
        /// Passes Compose mode and Mail type to the base wrapper. Most setup is deferred to the
        /// first Activate, because it needs the ribbon controls and the Word editor.
        /// </summary>
        public MailItemWrapperCompose(Inspector inspector) : base(inspector, InspectorModes.Compose, InspectorTypes.Mail)
        {
            using (Log.VerboseCall())
            {
                // Points the inherited ComposeWrapper reference at this instance.
                ComposeWrapper = this;

                // The Old recipient strings start empty rather than null, so the first timer tick
                // passes empty strings as the previous To, Cc and Bcc to
                // LoadSalesForceContactLeadsInSidebarForComposeItem3.
                ToOld = "";
                CcOld = "";
                BccOld = "";
            }
        }

        #region Events

        /// <summary>
        /// Each event is raised through its matching protected virtual On method below, with this
        /// wrapper as sender and EventArgs.Empty as arguments.
        /// </summary>
        internal event EventHandler ImportHTMLClicked;
        internal event EventHandler PreviewMailMergeClicked;
        internal event EventHandler SaveChangesClicked;
        internal event EventHandler SendLaterClicked;
        internal event EventHandler UploadCSVClicked;
        internal event EventHandler UseAggregateRecipientsClicked;

        #endregion

        #region Members


        /// <summary>
        /// Recipient strings as they stood after the last timer tick. recipientChangeTimer_Tick
        /// passes them to the sidebar, then overwrites them with the item's current To, CC and BCC.
        /// </summary>
        public string BccOld { get; set; }

        /// <summary>
        /// Per-window pressed state of the BCC-to-SF button. The button's PropertyChanging handler
        /// reports this value as Pressed and uses it to choose image 5 or image 6.
        /// </summary>
        internal bool BccToSalesforcePressed
        {
            get
            {
                return _bccToSalesforcePressed;
            }
            // For an IC user any value is stored as false; for example, IsICUser true and value
            // true stores false. For other users the value is stored unchanged.
            set
            {
                //  This shouldn't happen, but just in case...
                _bccToSalesforcePressed = !AddinModule.CurrentInstance.IsICUser && value;

            }
        }
        /// <summary>
        /// Cached copy of Item.BodyFormat, refreshed in Activate and Item_PropertyChange. The
        /// tracking buttons' Enabled callbacks read this cache instead of the item and disable
        /// themselves when it is olFormatPlain.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.OlBodyFormat BodyFormat { get; set; }

        /// <summary>
        /// Browser URL recorded by GoToEmailTemplatesPage and GoToSFTemplatesPage before they
        /// navigate away. After an SF template is applied, the sidebar returns to this URL, or to
        /// the dashboard page when it is null or empty.
        /// </summary>
        public string CachedDashboardURL { get; set; }

        public string CcOld { get; set; }

        /// <summary>
        /// When true, Activate and Item_PropertyChange skip reading Item.BodyFormat and Activate
        /// skips re-showing the mail merge region. The tracking buttons' Enabled callbacks also
        /// skip their plain-text check.
        /// </summary>
        public bool Closing { get; set; }

        /// <summary>
        /// Set in Activate as soon as the cloud mail merge region has been applied to this
        /// inspector. It stays true even when the region form comes back null, so the region is not
        /// applied a second time.
        /// </summary>
        public bool CloudMailMergeRegionInitialized { get; set; }

        /// <summary>
        /// Set by ApplyDefaultPreferencesForComposeRibbon from the externalContentBlocked result of
        /// InitializeMore. The BCC and tracking buttons read it in their Enabled callbacks.
        /// </summary>
        public bool DisableMenu { get; set; }

        /// <summary>
        /// This flag, EnableFullDDGContactDetailsRetrievalPressed and UseWindowsCredentialsPressed
        /// are first copied from the Pressed state of the shared DDG buttons in
        /// ApplyDefaultPreferencesForComposeRibbon, then updated by those buttons' OnClick
        /// handlers. Their PropertyChanging handlers are empty, so the ribbon keeps its own pressed
        /// state for them.
        /// </summary>
        internal bool EnableDDGProcessingPressed { get; set; }

        internal bool EnableFullDDGContactDetailsRetrievalPressed { get; set; }

        public bool EventHandlersInitialized { get; set; }

        /// <summary>
        /// Written only in InitializeMore, from the out value of PrepareNewMailItemOnCompose, and
        /// only for HTML items.
        /// </summary>
        internal bool ExternalContentBlocked { get; private set; }

        internal string ImportedHtml { get; set; }

        internal bool IsImportedFromServer { get; set; }

        internal string ImportedHtmlFileName { get; set; }

        public bool Initialized { get; set; }

        /// <summary>
        /// Becomes true in Activate when the item carries a CM-MMItem user property. It selects
        /// which mail merge buttons are visible and which settings defaults apply in
        /// ApplyDefaultPreferencesForComposeRibbon and InitializeMore.
        /// </summary>
        public bool IsCloudMailMergeDraft
        {
            get
            {
                return _isCloudMailMergeDraft;
            }
            set
            {
                _isCloudMailMergeDraft = value;
                Log.VerboseFormat("MailItemWrapper.Compose.IsCloudMailMergeDraft: {0}", value);
            }
        }
        /// <summary>
        /// Evaluated on every read from the add-in's current CM user info. While that info is null,
        /// the result is false, so none of the IC restrictions apply.
        /// </summary>
        public bool IsICUser
        {
            get
            {
                return AddinModule.CurrentInstance.CMUserInfo != null && AddinModule.CurrentInstance.CMUserInfo.data.is_internal_communication;
            }
        }

        /// <summary>
        /// Together with IsCloudMailMergeDraft, decides which mail merge buttons are visible. When
        /// either is true, ApplyDefaultPreferencesForComposeRibbon uses the MM tracking defaults.
        /// </summary>
        protected bool IsDesktopMailMerge { get; set; }

        /// <summary>
        /// The Outlook mail item being composed. ApplyEmailTemplate, ApplySalesForceTemplate and
        /// the timer tick return early when it is null.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.MailItem Item { get; private set; }

        /// <summary>
        /// When true, ToggleInspectorRegion and ToggleDMMRegion always take their show branch.
        /// SigningOut sets it to true, and nothing in this class sets it back to false.
        /// </summary>
        public bool KeepSideBarOpen { get; set; }

        /// <summary>
        /// Records page types seen during sign-out. PageLoaded sets it to SignInPage, and
        /// AccountStatusChanged treats the value None as "no page seen yet" when deciding whether
        /// sign-out has finished.
        /// </summary>
        public DashboardHelper.CMPageTypes LastPageType { get; set; }

        public bool MailMergeChangesPending { get; set; }

        internal CloudMailMergeRegion.MailMergeEditModes MailMergeEditMode { get; set; }

        /// <summary>
        /// Result of PrepareNewMailItemOnCompose, set only for HTML items when the user is logged
        /// in. It is logged at the end of the document step in InitializeMore.
        /// </summary>
        internal bool NewEmailPreparedForCM { get; set; }

        /// <summary>
        /// Link list produced by PrepareNewMailItemOnCompose for HTML items. It starts as a new
        /// empty list inside InitializeMore before the call fills it.
        /// </summary>
        internal List<string> PreExistingLinks { get; set; }

        /// <summary>
        /// The item's Recipients COM collection, fetched once on first use by Item_PropertyChange
        /// or the timer tick and reused after that; both read its Count.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Recipients Recipients { get; set; }

        /// <summary>
        /// True while a scheduled cloud mail merge is being rescheduled. The Send Later button's
        /// caption then reads "Reschedule" instead of "Send Later".
        /// </summary>
        internal bool ReschedulingMailMerge
        {
            get
            {
                return _reschedulingMailMerge;
            }
            set
            {
                _reschedulingMailMerge = value;

                ((ADXRibbonCustomControl)adxRBInspectorComposeMMSendLater)?.Invalidate();
            }
        }

        /// <summary>
        /// True from the start of SignOut until AccountStatusChanged sees sign-out complete.
        /// DashboardHelper_PageLoaded only acts while it is true, and the Toggle methods keep the
        /// sidebar shown while it is true.
        /// </summary>
        public bool SigningOut
        {
            get
            {
                return _signingOut;
            }
            // Assigning false leaves KeepSideBarOpen as it was.
            set
            {
                _signingOut = value;
                if (value)
                {
                    KeepSideBarOpen = true;
                }
            }
        }

        /// <summary>
        /// First recipient of the item, found by GoToEmailTemplatesPage. ApplyEmailTemplate refuses
        /// to run while this is null and builds its merge fields from it.
        /// </summary>
        internal TorneLin.CMEmailAddress TemplateRecipient { get; set; }

        public string ToOld { get; set; }

        /// <summary>
        /// Pressed state of the aggregate recipients button. While it is true, the preview mail
        /// merge button reports itself disabled.
        /// </summary>
        internal bool TrackAggregatePressed { get; set; }

        /// <summary>
        /// Setting true requests a new session key every time, even when the value is already true,
        /// so two true assignments in a row generate two keys.
        /// </summary>
        internal bool TrackEmailPressed
        {
            get
            {
                return _trackEmailPressed;
            }
            set
            {
                _trackEmailPressed = value;
                if (value)
                {
                    AddinModule.CurrentInstance.GenerateEmailSessionKey();
                }
            }

        }
        /// <summary>
        /// The setter is protected, so outside this class and its subclasses the state changes only
        /// through the ribbon OnClick handler and the default-setting methods here.
        /// </summary>
        public bool TrackHyperlinksPressed
        {
            get
            {
                return _trackHyperlinksPressed;
            }
            protected set
            {
                _trackHyperlinksPressed = value;
            }

        }

        /// <summary>
        /// Written from PrepareNewMailItemOnCompose's out value and logged by InitializeMore.
        /// </summary>
        internal bool TrackingImageRemoved { get; set; }

        /// <summary>
        /// Read-only alias of TrackAggregatePressed.
        /// </summary>
        internal bool UseAggregateRecipients
        {
            get
            {
                return TrackAggregatePressed;
            }
        }

        /// <summary>
        /// Mirrors the DDG use-AD button. It is set in ApplyDefaultPreferencesForComposeRibbon and
        /// by adxRBInspectorComposeMMDDGUseAD_OnClick.
        /// </summary>
        internal bool UseWindowsCredentialsPressed { get; set; }

        /// <summary>
        /// Runs on each activation of the inspector. First-activation setup is guarded by
        /// Activated, and the refresh steps after it run every time. Every exception is caught and
        /// logged, so the inspector still activates when setup fails.
        /// </summary>
        protected override void Activate()
        {
            try
            {
                // Activated is set to true only at the end of this block. An exception partway
                // through leaves it false, so the whole first-activation setup runs again on the
                // next activation.
                if (!Activated)
                {
                    using (Log.VerboseCall())
                    {
                        Log.Verbose("First activation...");

                        //  Only do this if the message has not yet been sent!
                        if (!Item.Sent)
                        {
                            // Activate is the only place in this class that checks this flag; it
                            // keeps the cloud mail merge region from being applied twice.
                            if (!CloudMailMergeRegionInitialized)
                            {
                                // Both COM references are declared outside the try so the finally
                                // block can release whichever ones were obtained.
                                Microsoft.Office.Interop.Outlook.UserProperties newItemUserProps = null;
                                Microsoft.Office.Interop.Outlook.UserProperty newItemMMProp = null;
                                try
                                {
                                    // The presence of a custom user property named CM-MMItem marks
                                    // the draft as cloud mail merge. The property's value is never
                                    // read.
                                    newItemUserProps = Item.UserProperties;

                                    // Skips Find entirely when the item has no user properties.
                                    if (newItemUserProps.Count > 0)
                                    {
                                        newItemMMProp = newItemUserProps.Find("CM-MMItem", true);
                                        if (newItemMMProp != null)
                                        {
                                            Log.Debug("Activating Cloud Mail Merge region");

                                            IsCloudMailMergeDraft = true;

                                            // ApplyTo attaches the region to this inspector, and
                                            // GetForm then fetches the form instance created for
                                            // it.
                                            AddinModule.CurrentInstance.adxOlFCICloudMailMergeRegion.ApplyTo(Inspector);

                                            ADXOlForm region = null;
                                            region = AddinModule.CurrentInstance.adxOlFCICloudMailMergeRegion.GetForm(Inspector);

                                            // Set before the null check, so a null form is not
                                            // retried on later activations.
                                            CloudMailMergeRegionInitialized = true;
                                            if (region != null)
                                            {
                                                // Shown first and then minimized, which matches how
                                                // the other regions in this class are opened.
                                                region.Show();
                                                region.RegionState = ADXRegionState.Minimized;
                                                CloudMailMergeRegion r = null;
                                                // A direct cast rather than "as", so a form of
                                                // another type throws here and is logged by the
                                                // catch below.
                                                r = (CloudMailMergeRegion)region;
                                                if (r != null)
                                                {
                                                    Log.Verbose("Setting InspectorWrapper in CloudMailMergeRegion region");
                                                    r.InspWrapper = this;
                                                    r = null;
                                                }
                                                else
                                                {
                                                    Log.Error("Could not retrieve CloudMailMergeRegion");
                                                }
                                            }

                                            // The MM defaults replace whatever tracking state the
                                            // wrapper had. UpdateControlStates then makes the
                                            // ribbon re-query every button.
                                            TrackEmailPressed = InspectorWrapper.settings.TrackEmailByDefaultMM;
                                            TrackHyperlinksPressed = InspectorWrapper.settings.TrackHyperlinksByDefaultMM;

                                            UpdateControlStates();
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    Log.Error(ex);
                                }
                                finally
                                {
                                    // Runs on success and on failure alike, releasing both COM
                                    // objects and clearing the local references.
                                    if (newItemUserProps != null)
                                    {
                                        Marshal.ReleaseComObject(newItemUserProps);
                                        newItemUserProps = null;
                                    }
                                    if (newItemMMProp != null)
                                    {
                                        Marshal.ReleaseComObject(newItemMMProp);
                                        newItemMMProp = null;
                                    }
                                }
                            }
                            else
                            {
                                Log.Debug("CloudMailMergeRegionInitialized = true!");
                            }
                        }

                        // Order matters here. InitializeMore calls
                        // ApplyDefaultPreferencesForComposeRibbon, which sets Enabled on ribbon
                        // fields that only InitializeEventHandlers assigns. With the order
                        // reversed, those fields would be null, the exception would be caught
                        // inside ApplyDefaultPreferencesForComposeRibbon, and no defaults would be
                        // applied.
                        InitializeEventHandlers();
                        InitializeMore();

                        // Assigned after InitializeMore has already read IsInlineResponse to
                        // choose between the inline editor and the inspector's WordEditor.
                        IsInlineResponse = false;

                        Activated = true;
                    }
                }

                // Runs on every activation, so the cached BodyFormat read by the tracking buttons
                // follows format changes made while the window was inactive.
                try
                {
                    if (!Closing && Item != null)
                    {
                        BodyFormat = Item.BodyFormat;
                    }
                    else
                    {
                        Log.Warn("Unexpected - Item is null");
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                // Recomputes the logged-in flags and invalidates every ribbon control, so
                // visibility and pressed states are re-queried for this window.
                UpdateControlStates();

                // Re-enables the dashboard browser's parent and passes the cloud mail merge flag
                // on to the helper, both on each activation.
                if (DashboardRegionForm != null)
                {
                    DashboardRegionForm.DashboardHelper?.WebBrowserParentToggleEnable(true);
                    if (DashboardRegionForm.DashboardHelper != null)
                    {
                        DashboardRegionForm.DashboardHelper.IsCloudMailMerge = IsCloudMailMergeDraft;
                    }
                }

                // Re-shows the cloud mail merge region on each activation if the user has closed
                // it, as long as the window is not closing.
                if (IsCloudMailMergeDraft && !Closing)
                {
                    //  Pump region back open if it has been closed!
                    CloudMailMergeRegion region = GetCloudMailMergeRegion();
                    if (region != null && !region.Visible)
                    {
                        Log.Debug("Region not visible - showing");
                        region.Show();
                        region.RegionState = ADXRegionState.Minimized;
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

        }

        /// <summary>
        /// Subscribed in GoToEmailTemplatesPage. When the edit page loads, the item's current
        /// subject and HTML body are pushed into the page through UpdateTemplate.
        /// </summary>
        private void DashboardHelper_EditTemplatePageLoaded(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                //  Updates CMT with current values for SF merge
                DashboardRegionForm.DashboardHelper.UpdateTemplate(Item.Subject, Item.HTMLBody);
            }
        }

        /// <summary>
        /// Same as the edit-page handler but for the new-template page; both are re-subscribed
        /// together in GoToEmailTemplatesPage.
        /// </summary>
        private void DashboardHelper_NewTemplatePageLoaded(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                //  Updates CMT with current values for SF merge
                DashboardRegionForm.DashboardHelper.UpdateTemplate(Item.Subject, Item.HTMLBody);
            }
        }

        /// <summary>
        /// Reads the chosen template from the dashboard browser's DOM and inserts it into the item
        /// through InsertTemplate, then returns the sidebar to the SF templates page for the same
        /// TemplateID. isHTML stays true along this path, so the body is always inserted as HTML.
        /// </summary>
        private void DashboardHelper_InsertSalesforceTemplateClicked(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                // Locals start as empty strings so InsertTemplate always receives non-null values,
                // even when reading fails partway through.
                HtmlElement scriptTag = null;
                string templateBody = "";
                string subject = "";
                bool isHTML = true;
                try
                {
                    // Each missing link in the helper, browser and document chain is logged and
                    // ends the handler without a message to the user.
                    if (DashboardRegionForm.DashboardHelper == null)
                    {
                        Log.Error("Unexpected - null DashboardHelper");
                        return;
                    }
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard == null)
                    {
                        Log.Error("Unexpected - null webBrowserDashboard");
                        return;
                    }
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document == null)
                    {
                        Log.Error("Unexpected - null Document");
                        return;
                    }

                    // The template is carried in an element with id email-template-body. Its inner
                    // text holds the body, and one of its attributes holds the subject.
                    scriptTag = DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document.GetElementById("email-template-body");
                    if (scriptTag != null)
                    {
                        isHTML = true;
                        mshtml.HTMLDivElement div = null;
                        // innerText is read rather than innerHTML, so the template markup arrives
                        // as text. For example, innerText "<![CDATA[<p>Hi</p>]]>" becomes
                        // "<p>Hi</p>" after the two Replace calls.
                        div = (mshtml.HTMLDivElement)scriptTag.DomElement;
                        if (div != null)
                        {
                            templateBody = div.innerText;
                            string tb = templateBody;
                            if (isHTML)
                            {
                                tb = tb.Replace("<![CDATA[", "");
                                tb = tb.Replace("]]>", "");
                            }
                            else
                            {
                                tb = string.Format("<pre>{0}</pre>", tb);
                            }

                            templateBody = tb;
                        }
                        // Here the subject comes from an attribute on the body element itself,
                        // whereas DashboardHelper_InsertEmailTemplateClicked reads it from a
                        // separate element.
                        subject = scriptTag.GetAttribute("email-template-subject");
                    }
                    else
                    {
                        // A missing template element is the only failure here that the user is
                        // told about, and it ends the handler before anything is inserted.
                        System.Windows.Forms.MessageBox.Show("An unexpected error occurred reading the template data. Please contact technical support.", "Invalid Template",
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    Log.DebugFormat("Template retrieved: '{0}' ", templateBody);
                }
                catch (System.Exception ex)
                {
                    // An exception in this block is logged, and execution still continues to
                    // InsertTemplate with whatever was read so far.
                    Log.Error(ex);
                }

                // InsertTemplate passes the helper's TemplateID as the template name and no person
                // ID.
                InsertTemplate(templateBody, subject, isHTML);

                // The second argument tells the helper whether SF user info is loaded, and the
                // third whether this is a cloud mail merge draft.
                DashboardRegionForm.DashboardHelper.NavigateToSFTemplatesPage(DashboardRegionForm.DashboardHelper.TemplateID, AddinModule.CurrentInstance.SalesForceUserInfo != null, IsCloudMailMergeDraft);
            }
        }

        /// <summary>
        /// Reads a template from the dashboard DOM and applies it with ApplyEmailTemplate, which
        /// replaces merge tokens for TemplateRecipient. It differs from the SF handler in taking
        /// the template ID from data-id and the subject from a separate element's title attribute.
        /// </summary>
        private void DashboardHelper_InsertEmailTemplateClicked(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                HtmlElement scriptTag = null;
                HtmlElement subjectTag = null;
                string templateBody = "";
                string subject = "";
                string templateID = "";
                try
                {
                    if (DashboardRegionForm.DashboardHelper == null)
                    {
                        Log.Error("Unexpected - null DashboardHelper");
                        return;
                    }
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard == null)
                    {
                        Log.Error("Unexpected - null webBrowserDashboard");
                        return;
                    }
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document == null)
                    {
                        Log.Error("Unexpected - null Document");
                        return;
                    }
                    scriptTag = DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document.GetElementById("email-template-body");

                    if (scriptTag != null)
                    {
                        // data-id is read before the body, and the last line of this handler uses
                        // it to navigate back to the same template.
                        templateID = scriptTag.GetAttribute("data-id");

                        mshtml.HTMLDivElement div = null;
                        div = (mshtml.HTMLDivElement)scriptTag.DomElement;
                        if (div != null)
                        {
                            templateBody = div.innerText;
                            // Removes the CDATA markers the dashboard wraps around the template
                            // text.
                            templateBody = templateBody.Replace("<![CDATA[", "").Replace("]]>", "");
                        }

                        // The subject element is optional: when it is absent the subject stays
                        // empty, and ApplyEmailTemplate then leaves the item's subject unchanged.
                        subjectTag = DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document.GetElementById("email-template-subject");
                        if (subjectTag != null)
                        {
                            subject = subjectTag.GetAttribute("title");
                        }
                        else
                        {
                            Log.Warn("Could not find 'email-template-subject' element");
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("An unexpected error occurred reading the template data. Please contact technical support.", "Invalid Template",
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // The placeholders are numbered out of order so the template ID is printed
                    // first, ahead of the subject and body.
                    Log.DebugFormat("Template {3} retrieved: Subject: {0}{1}Body: '{2}' ", subject, System.Environment.NewLine, templateBody, templateID);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                // The return value is not checked, so the sidebar navigates back whether or not
                // the template was applied.
                ApplyEmailTemplate(templateBody, subject, true);

                // Uses the single-argument overload with the template ID, unlike
                // GoToEmailTemplatesPage, which passes a recipient address and two flags.
                DashboardRegionForm.DashboardHelper.NavigateToEmailTemplatesPage(templateID);
            }
        }

        /// <summary>
        /// Handles SFTemplateReceived. It reads body, person ID, format, name and subject from the
        /// element with id email-content, applies them through ApplySalesForceTemplate, and then
        /// sends the sidebar back to CachedDashboardURL or to the dashboard page.
        /// </summary>
        private void DashboardHelper_SFTemplateReceived()
        {
            HtmlElement scriptTag = null;
            string templateBody = "";
            string templateName = "";
            string personID = "";
            string subject = "";
            bool isHTML = true;

            using (Log.DebugCall())
            {
                try
                {
                    // The whole handler sits inside one try block, so any DOM failure is logged
                    // and nothing is applied.
                    scriptTag = DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document.GetElementById("email-content");
                    if (scriptTag != null)
                    {
                        templateBody = ((HTMLDivElement)scriptTag.DomElement).innerText;
                    }
                    personID = scriptTag.GetAttribute("data-person-id");
                    // data-email-format-type picks HTML or plain-text insertion in
                    // ApplySalesForceTemplate.
                    string emailFormatType = scriptTag.GetAttribute("data-email-format-type");
                    templateName = scriptTag.GetAttribute("data-template-name");
                    subject = scriptTag.GetAttribute("data-email-subject");
                    // The comparison is exact and case-sensitive: "html" gives HTML insertion,
                    // while "HTML" or "text" both give the <pre>-wrapped plain-text path.
                    isHTML = (emailFormatType == "html");

                    Log.DebugFormat("Template '{0}' selected (personID: {1}; isHTML: {2})", templateName, personID, isHTML);

                    // personID is passed along with the other values; the result of the call is
                    // not checked before navigating.
                    ApplySalesForceTemplate(templateName, templateBody, subject, isHTML, personID);

                    // Null or empty means no template page visit was cached, so the dashboard page
                    // is loaded instead of the previous URL.
                    if (CachedDashboardURL == null || CachedDashboardURL == "")
                    {
                        Log.DebugFormat("Template '{0}' applied; no cached URL - going to dashboard...", templateName);
                        DashboardRegionForm.DashboardHelper.NavigateToDashboardPage(false);
                    }
                    else
                    {
                        Log.DebugFormat("Template '{0}' applied; going to cached URL: {1}", templateName, CachedDashboardURL);
                        DashboardRegionForm.DashboardHelper.webBrowserDashboard.Navigate(CachedDashboardURL);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Reloads the sidebar's SF contacts when an attachment is added, but only while the
        /// dashboard region exists, is visible and is active, and only when SF user info is loaded.
        /// </summary>
        private void Item_AttachmentAdd(Microsoft.Office.Interop.Outlook.Attachment Attachment)
        {
            try
            {
                using (Log.VerboseCall())
                {

                    // The three region checks return silently, so attachments added while the
                    // sidebar is hidden do nothing.
                    if (DashboardRegion == null)
                    {
                        return;
                    }

                    if (!DashboardRegion.Visible)
                    {
                        return;
                    }

                    if (!DashboardRegion.Active)
                    {
                        return;
                    }

                    // An unsaved item is saved before the SF login check, so it is saved even when
                    // the contact reload is then skipped.
                    if (!Item.Saved)
                    {
                        Item.Save();
                    }

                    // SalesForceUserInfo being null is treated as not logged in to SF.
                    if (AddinModule.CurrentInstance.SalesForceUserInfo == null)
                    {
                        Log.Verbose("Not logged into SF");
                        return;
                    }

                    // Passes the item's current To, CC and BCC, whereas the timer tick passes the
                    // values stored from the previous tick.
                    DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem3(this.Item, Item.To, Item.CC, Item.BCC);

                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Stops and discards the recipient timer so that no tick runs against an item that is
        /// being sent. Cancel is left untouched, so the send always proceeds.
        /// </summary>
        protected virtual void Item_Send(ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Stop, unsubscribe and clear happen in that order. A later recipient change
                    // would create a fresh timer through Item_PropertyChange.
                    if (recipientChangeTimer != null)
                    {
                        recipientChangeTimer.Stop();
                        recipientChangeTimer.Tick -= new EventHandler(recipientChangeTimer_Tick);
                        recipientChangeTimer = null;
                    }

                    if (IsInlineResponse)
                    {
                        Log.Verbose("Inline response - leaving...");
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }

        }

        /// <summary>
        /// Gates every item property change: the dashboard region must be found and visible, the CM
        /// account active and SF logged in. To, cc and bcc changes then go through the debounce
        /// timer, and every change that reaches the end refreshes the cached BodyFormat.
        /// </summary>
        private void Item_PropertyChange(string propertyName)
        {
            try
            {
                // The region is looked up lazily on the first property change that finds it null.
                if (DashboardRegion == null)
                {
                    try
                    {
                        // IC users return before the lookup, so DashboardRegion stays null for
                        // them and every later change repeats this check.
                        if (IsICUser)
                        {
                            Log.Verbose("Hiding region for IC user");
                            return;
                        }

                        Log.Verbose("Initializing Region...");
                        DashboardRegion = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                        return;
                    }
                }

                // Covers GetCurrentForm returning null as well as a region that was never set.
                if (DashboardRegion == null)
                {
                    Log.Verbose("Region is null");
                    return;
                }

                if (!DashboardRegion.Visible)
                {
                    Log.Verbose("Region is hidden");
                    return;
                }

                // Any account status other than Active ends processing, including Disconnected
                // during sign-out.
                if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                {
                    Log.Warn("Not logged into CM");
                    return;
                }

                if (AddinModule.CurrentInstance.SalesForceUserInfo == null)
                {
                    Log.Verbose("Not logged into SF");
                    return;
                }

                // Lower-casing makes the match case-insensitive; for example, "CC" or "Cc" both
                // become "cc" and match below.
                propertyName = propertyName.ToLower();
                Log.DebugFormat("propertyName={0}", propertyName);

                // Only recipient fields are debounced. Other property names skip straight to the
                // BodyFormat refresh.
                if (propertyName == "to" || propertyName == "cc" || propertyName == "bcc")
                {
                    try
                    {
                        // The collection is cached on first use and shared with the timer tick.
                        if (Recipients == null)
                        {
                            Recipients = Item.Recipients;
                        }

                        // With no recipients left, the dashboard page is shown at once and no
                        // timer is started.
                        if (Recipients.Count == 0)
                        {
                            Log.Verbose("No recipients - updating Dashboard");
                            DashboardRegionForm.DashboardHelper.NavigateToDashboardPage(false);
                            return;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure reading recipients is logged, and the timer logic below still
                        // runs.
                        Log.Error(ex);
                    }

                    // The first to/cc/bcc change creates and starts the timer. Later changes
                    // start it again once it has ticked, giving a one-second debounce.
                    if (recipientChangeTimer == null)
                    {
                        Log.Verbose("Initializing timer...");
                        recipientChangeTimer = new System.Windows.Forms.Timer();
                        recipientChangeTimer.Tick += new System.EventHandler(recipientChangeTimer_Tick);
                        recipientChangeTimer.Interval = 1000;
                        recipientChangeTimer.Tag = "running";
                        recipientChangeTimer.Start();
                        return;
                    }
                    else
                    {
                        // While Tag is "running", further changes do not restart the count.
                        // Changes at 0, 400 and 900 ms therefore produce one tick at about 1000
                        // ms, and a change at 1200 ms starts a new one-second wait. The first
                        // change creates the timer and returns, so it skips the BodyFormat refresh
                        // below.
                        if (recipientChangeTimer.Tag == null)
                        {
                            Log.Debug("Starting timer...");
                            recipientChangeTimer.Tag = "running";
                            recipientChangeTimer.Start();
                        }
                    }
                }

                // Reached for non-recipient properties, and for recipient changes after the first
                // one that created the timer.
                try
                {
                    if (!Closing)
                    {
                        BodyFormat = Item.BodyFormat;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Subscribed by SignOut and InitializeEventHandlers. Sign-out counts as complete either
        /// when the previous status was LoggedOut, or when it was Disconnected and the account is
        /// now Active, the helper shows the dashboard or sign-in page, and some page type has been
        /// recorded in LastPageType. UpdateControlStates runs whether or not that condition holds.
        /// </summary>
        private void DashboardHelper_AccountStatusChanged(TorneLin.CMAccountStatus originalStatus)
        {
            using (Log.VerboseCall())
            {
                Log.Debug(string.Format("SigningOut: {0}; originalStatus: {1}; DashboardRegionForm.DashboardHelper.PageType: {2}; AccountStatus: {3}; LastPageType: {4}",
                SigningOut, originalStatus, DashboardRegionForm.DashboardHelper.PageType, AddinModule.CurrentInstance.AccountStatus, LastPageType));

                if (originalStatus == CMAccountStatus.LoggedOut || 
                    (originalStatus == CMAccountStatus.Disconnected && 
                     (DashboardRegionForm.DashboardHelper.PageType == DashboardHelper.CMPageTypes.DashboardPage || DashboardRegionForm.DashboardHelper.PageType == DashboardHelper.CMPageTypes.SignInPage) &&
                     AddinModule.CurrentInstance.AccountStatus == CMAccountStatus.Active && LastPageType != DashboardHelper.CMPageTypes.None))
                {
                    try
                    {
                        // Clearing SigningOut lets ToggleInspectorRegion and PageLoaded behave
                        // normally again; KeepSideBarOpen stays as it was.
                        SigningOut = false;

                        // Records the page the helper shows at completion, which is later read in
                        // PageLoaded and in the next completion check.
                        LastPageType = DashboardRegionForm.DashboardHelper.PageType;
                        // A new delegate for the same method and target compares equal to the
                        // subscribed one, so this removes the existing subscription. Further
                        // status changes no longer reach this window until SignOut or
                        // InitializeEventHandlers adds it back.
                        DashboardRegionForm.DashboardHelper.AccountStatusChanged -= new DashboardHelper.AccountStatusChangedEventHandler(DashboardHelper_AccountStatusChanged);

                        Log.Debug("Sign out process complete");
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

                UpdateControlStates();

            }

        }

        /// <summary>
        /// Drives the dashboard side of sign-out. When the dashboard page loads while SigningOut is
        /// set and the account is not already Disconnected, it signs out. When the sign-in page
        /// appears while SigningOut is set and no sign-in page load has been recorded, it
        /// unsubscribes and toggles both regions.
        /// </summary>
        private void DashboardHelper_PageLoaded(DashboardHelper.CMPageTypes pageType)
        {
            using (Log.VerboseCall())
            {
                Log.Debug(string.Format("SigningOut: {0}; pageType: {1};  DashboardRegionForm.DashboardHelper.PageType: {2}; AccountStatus: {3}; LastPageType: {4}",
                   SigningOut, pageType, DashboardRegionForm.DashboardHelper.PageType, AddinModule.CurrentInstance.AccountStatus, LastPageType));

                // LastPageType is recorded before the checks below. When pageType itself is
                // SignInPage, the second branch is therefore skipped, because it requires
                // LastPageType to differ from SignInPage.
                if (pageType == DashboardHelper.CMPageTypes.SignInPage)
                {
                    LastPageType = DashboardHelper.CMPageTypes.SignInPage;
                }

                // This condition matches the one SignOut checks for the dashboard page.
                if (SigningOut && DashboardRegionForm.DashboardHelper.PageType == DashboardHelper.CMPageTypes.DashboardPage && AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Disconnected)
                {
                    Log.Info("Signing out of CM...");
                    try
                    {
                        // The previous status is kept so RecordAccountStatusChange can report the
                        // transition. Setting Disconnected first also makes this branch's
                        // condition false on the next dashboard load, so sign-out runs once.
                        CMAccountStatus wasStatus = AddinModule.CurrentInstance.AccountStatus;
                        AddinModule.CurrentInstance.AccountStatus = CMAccountStatus.Disconnected;
                        // The helper signs out through the dashboard browser's current document.
                        DashboardRegionForm.DashboardHelper.SignOut(DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document);
                        DashboardRegionForm.DashboardHelper.RecordAccountStatusChange(wasStatus);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                else if (SigningOut && DashboardRegionForm.DashboardHelper.PageType == DashboardHelper.CMPageTypes.SignInPage && LastPageType != DashboardHelper.CMPageTypes.SignInPage)
                {
                    // A failure here is logged, and UpdateControlStates below still runs.
                    try
                    {
                        Log.Debug("User has signed back in - hiding sidebar");
                        // Unsubscribes this handler so later page loads do not re-enter the
                        // sequence, then calls both Toggle methods.
                        DashboardRegionForm.DashboardHelper.PageLoaded -= new DashboardHelper.PageLoadedEventHandler(DashboardHelper_PageLoaded);
                        ToggleInspectorRegion();
                        ToggleDMMRegion();
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

                UpdateControlStates();

            }
        }

        /// <summary>
        /// Fires one second after a burst of recipient changes begins. It clears the running flag,
        /// then reloads the sidebar's SF contacts, passing the recipient strings stored on the
        /// previous tick, and finally stores the current ones.
        /// </summary>
        private void recipientChangeTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Item_Send clears the timer reference, so a tick still arriving after send finds
                // it null and stops here.
                if (recipientChangeTimer == null)
                {
                    Log.Error("Null timer!");
                    return;
                }

                Log.Verbose("Stopping timer");
                // Tag is cleared and the timer stopped before any processing, so a recipient
                // change during the sidebar reload restarts the timer instead of being dropped.
                recipientChangeTimer.Tag = null;
                recipientChangeTimer.Stop();

                // Exits before touching recipients when the item reference is gone.
                if (Item == null)
                {
                    Log.Warn("Item object is null");
                    return;
                }

                using (Log.VerboseCall())
                {
                    try
                    {
                        // Uses the same cached collection as Item_PropertyChange.
                        if (Recipients == null)
                        {
                            Recipients = Item.Recipients;
                        }

                        // If every recipient was removed during the wait, the dashboard page is
                        // shown and the Old strings are left unchanged.
                        if (Recipients.Count == 0)
                        {
                            Log.Verbose("No recipients - updating Dashboard");
                            DashboardRegionForm.DashboardHelper.NavigateToDashboardPage(false);
                            return;
                        }

                        Log.Verbose(string.Format("Processing {0} Recipients: To: {1}; Cc: {2}; Bcc: {3}",
                            Recipients.Count, Item.To, Item.CC, Item.BCC));
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    try
                    {
                        // The previous values are sent first and the current ones stored
                        // afterwards, so each call receives the state from the prior tick. If the
                        // call throws, the Old strings keep their earlier values and the next tick
                        // passes them again.
                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem3(Item, ToOld, CcOld, BccOld);
                        ToOld = Item.To;
                        CcOld = Item.CC;
                        BccOld = Item.BCC;
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

        }

        /// <summary>
        /// Applies default button states for a new compose window. InitializeMore passes
        /// externalContentBlocked as disableMenu. When it is true, the four main buttons are
        /// disabled and no defaults are applied; otherwise the buttons are enabled and defaults are
        /// chosen by IC status and mail merge mode.
        /// </summary>
        internal void ApplyDefaultPreferencesForComposeRibbon(bool disableMenu)
        {
            using (Log.VerboseCall())
            {

                // Stored before the branches so the Enabled callbacks of the BCC and tracking
                // buttons can read it later.
                DisableMenu = disableMenu;

                try
                {
                    Log.VerboseFormat("disableMenu = {0}", disableMenu);
                    // These four Enabled assignments act on the shared button objects, not on
                    // per-window state.
                    if (disableMenu)
                    {
                        adxRBInspectorComposeTrackEmail.Enabled = false;
                        adxRBInspectorComposeTrackHyperlinks.Enabled = false;
                        adxRBInspectorComposeBCCToSF.Enabled = false;
                        adxRBInspectorComposeSFTemplates.Enabled = false;
                    }
                    else
                    {
                        // Re-enables the same four buttons before the per-mode defaults below.
                        adxRBInspectorComposeTrackEmail.Enabled = true;
                        adxRBInspectorComposeTrackHyperlinks.Enabled = true;
                        adxRBInspectorComposeBCCToSF.Enabled = true;
                        adxRBInspectorComposeSFTemplates.Enabled = true;

                        ///  Update preferences
                        if (IsICUser || (!IsDesktopMailMerge && !IsCloudMailMergeDraft))
                        {
                            // IC users, and drafts that are neither desktop nor cloud mail merge,
                            // take the plain BCC default; mail merge drafts of other users take
                            // the MM one. The property setter still forces false for IC users.
                            BccToSalesforcePressed = InspectorWrapper.settings.BccToSalesForceByDefault;
                        }
                        else
                        {
                            BccToSalesforcePressed = InspectorWrapper.settings.BccToSalesForceByDefaultForMm;
                        }

                        // Ordinary drafts take the regular tracking defaults and also set the
                        // buttons' Pressed state and image index directly. Mail merge drafts take
                        // the MM tracking defaults plus the aggregate-recipients default.
                        if (!IsCloudMailMergeDraft && !IsDesktopMailMerge)
                        {
                            TrackEmailPressed = InspectorWrapper.settings.TrackEmailByDefault;
                            TrackHyperlinksPressed = InspectorWrapper.settings.TrackHyperlinksByDefault;
                            // The image indexes match those the buttons' PropertyChanging handlers
                            // choose: 10 or 11 for track email, 12 or 13 for track hyperlinks.
                            adxRBInspectorComposeTrackEmail.Pressed = InspectorWrapper.settings.TrackEmailByDefault;
                            adxRBInspectorComposeTrackEmail.Image = (TrackEmailPressed ? 10 : 11);
                            adxRBInspectorComposeTrackHyperlinks.Pressed = InspectorWrapper.settings.TrackHyperlinksByDefault;
                            adxRBInspectorComposeTrackHyperlinks.Image = (TrackHyperlinksPressed ? 12 : 13);

                        }
                        else
                        {
                            // For mail merge drafts the buttons are left to pick up these values
                            // through PropertyChanging when the ribbon next queries them.
                            TrackEmailPressed = InspectorWrapper.settings.TrackEmailByDefaultMM;
                            TrackHyperlinksPressed = InspectorWrapper.settings.TrackHyperlinksByDefaultMM;
                            TrackAggregatePressed = InspectorWrapper.settings.TrackAggregateByDefault;
                        }

                        // For non-cloud drafts the BCC button's Pressed state and image (5
                        // pressed, 6 not) are set directly. For cloud drafts the
                        // aggregate-recipients button is pressed from settings instead, and the
                        // region is told to apply it.
                        if (!IsCloudMailMergeDraft)
                        {
                            adxRBInspectorComposeBCCToSF.Pressed = BccToSalesforcePressed;
                            adxRBInspectorComposeBCCToSF.Image = (BccToSalesforcePressed ? 5 : 6);
                        }
                        else
                        {
                            //  Set styles
                            adxRBInspectorComposeMMUseAggregateRecips.Pressed = InspectorWrapper.settings.TrackAggregateByDefault;

                            // A missing cloud region only logs an error; the rest of the defaults
                            // still apply.
                            CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                            if (currentRegion != null)
                            {
                                currentRegion.UseAggregateRecipientsProc();
                            }
                            else
                            {
                                Log.Error("Unexpected - could not get CloudMailMergeRegion");
                            }

                        }

                        // These flags are read from the shared DDG buttons, so they take whatever
                        // Pressed state those buttons currently hold, not a settings default.
                        EnableDDGProcessingPressed = adxRBInspectorComposeMMDDGsEnabled.Pressed;
                        UseWindowsCredentialsPressed = adxRBInspectorComposeMMDDGUseAD.Pressed;
                        EnableFullDDGContactDetailsRetrievalPressed = adxRBInspectorComposeMMDDGFullContactDetails.Pressed;
                    }

                    Log.VerboseFormat("TrackEmailPressed = {0}; TrackHyperLinksPressed = {1}", TrackEmailPressed, TrackHyperlinksPressed);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

            }
        }

        /// <summary>
        /// Inserts an email template with merge tokens filled in for TemplateRecipient. The subject
        /// is replaced only when one is given, the item is switched to HTML, and the body is
        /// inserted just after the opening body tag and saved. Returns false when the item or
        /// recipient is null or an exception occurs, and true otherwise, even when no body tag was
        /// found.
        /// </summary>
        internal bool ApplyEmailTemplate(string templateBody, string subject, bool isHTML)
        {
            using (Log.DebugCall())
            {
                // Becomes true only after the insertion block finishes without throwing.
                bool bolRetVal = false;
                string newBody = "";
                List<MailMergeField> fields = null;

                // These two checks return before the wait cursor is set, so the cursor is never
                // left in the wait state.
                if (Item == null)
                {
                    Log.Error("Null Item!");
                    return false;
                }
                if (TemplateRecipient == null)
                {
                    Log.Error("Null TemplateRecipient!");
                    return false;
                }

                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // The code below uses fields[0], fields[1] and fields[2], so it requires at
                    // least three default fields. With fewer, the indexer throws, the catch logs
                    // it, and the method returns false.
                    fields = EmailTemplateParser.GetDefaultFields(TemplateRecipient);


                    //  Subject
                    if (!string.IsNullOrEmpty(subject))
                    {

                        // The same three fields are applied in sequence to the subject and to the
                        // body, each pass working on the previous pass's output.
                        string newSubject = EmailTemplateParser.ParseHTMLForField(fields[0], subject);
                        newSubject = EmailTemplateParser.ParseHTMLForField(fields[1], newSubject);
                        newSubject = EmailTemplateParser.ParseHTMLForField(fields[2], newSubject);

                        Item.Subject = newSubject;
                    }

                    // The format is forced to HTML before HTMLBody is read, because the template
                    // is spliced into HTML markup.
                    if (Item.BodyFormat != OlBodyFormat.olFormatHTML)
                    {
                        Item.BodyFormat = OlBodyFormat.olFormatHTML;
                    }

                    // The search for "<body" ignores case. For example, in "<html><BODY
                    // class=x><p>a</p>" it finds position 6; the closing '>' of that tag is at 19,
                    // so the template is inserted at 20, ahead of the existing "<p>a</p>".
                    int bodyTagPos = Item.HTMLBody.IndexOf("<body", 0, Item.HTMLBody.Length, StringComparison.CurrentCultureIgnoreCase);
                    if (bodyTagPos >= 0)
                    {
                        int insertPos = Item.HTMLBody.IndexOf(">", bodyTagPos);
                        // IndexOf returns -1 when no '>' follows, which fails this test and leaves
                        // the body unchanged.
                        if (insertPos > bodyTagPos)
                        {


                            if (isHTML)
                            {
                                // The CDATA markers come from the dashboard DOM and are removed
                                // before token replacement.
                                newBody = templateBody.Replace("<![CDATA[", "");
                                newBody = newBody.Replace("]]>", "");
                                //  SF/CM Template Tokens
                                newBody = EmailTemplateParser.ParseHTMLForField(fields[0], newBody);
                                newBody = EmailTemplateParser.ParseHTMLForField(fields[1], newBody);
                                newBody = EmailTemplateParser.ParseHTMLForField(fields[2], newBody);

                                Log.DebugFormat("Template: {0}", templateBody);
                                Log.DebugFormat("New Body: {0}", newBody);

                                // Inserting at insertPos + 1 keeps the body tag intact and places
                                // the template ahead of any existing content, such as a signature.
                                Item.HTMLBody = Item.HTMLBody.Insert(insertPos + 1, newBody);
                            }
                            else
                            {
                                //  SF/CM Template Tokens
                                newBody = EmailTemplateParser.ParseHTMLForField(fields[0], templateBody);
                                newBody = EmailTemplateParser.ParseHTMLForField(fields[1], newBody);
                                newBody = EmailTemplateParser.ParseHTMLForField(fields[2], newBody);

                                // Plain-text templates are wrapped in <pre> so their whitespace
                                // and line breaks are preserved in the HTML body.
                                Item.HTMLBody = Item.HTMLBody.Insert(insertPos + 1, string.Format("<pre>{0}</pre>", newBody));
                            }
                            // The item is saved only when something was inserted.
                            Item.Save();
                        }
                    }

                    // True here means no exception was thrown; the body may still be unchanged if
                    // no body tag was found.
                    bolRetVal = true;
                    Log.Debug("Complete");
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                // Runs after the catch, so the cursor is restored whether the insertion succeeded
                // or failed.
                Cursor.Current = Cursors.Default;

                return bolRetVal;
            }
        }

        /// <summary>
        /// Inserts an SF template into the item without any token replacement, using the same
        /// body-tag splice as ApplyEmailTemplate. The subject is copied as given when it is
        /// non-empty. templateName appears only in log lines, and the return value follows the same
        /// rule as ApplyEmailTemplate.
        /// </summary>
        internal bool ApplySalesForceTemplate(string templateName, string templateBody, string subject, bool isHTML, string personID)
        {
            using (Log.DebugCall())
            {
                bool bolRetVal = false;
                string newBody = templateBody;
                
                if (Item == null)
                {
                    return false;
                }

                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // An empty or null subject leaves the item's subject as it was.
                    if (!string.IsNullOrEmpty(subject))
                    {
                        Item.Subject = subject;
                    }

                    // Switching to HTML first ensures that the HTMLBody read below holds the
                    // markup the template is spliced into.
                    if (Item.BodyFormat != OlBodyFormat.olFormatHTML)
                    {
                        Item.BodyFormat = OlBodyFormat.olFormatHTML;
                    }

                    // Same case-insensitive body-tag search and insertion point as
                    // ApplyEmailTemplate.
                    int bodyTagPos = Item.HTMLBody.IndexOf("<body", 0, Item.HTMLBody.Length, StringComparison.CurrentCultureIgnoreCase);
                    if (bodyTagPos >= 0)
                    {
                        int insertPos = Item.HTMLBody.IndexOf(">", bodyTagPos);
                        if (insertPos > bodyTagPos)
                        {
                            if (isHTML)
                            {
                                Log.DebugFormat("Applying HTML template '{0}'...", templateName);

                                newBody = templateBody.Replace("<![CDATA[", "");
                                newBody = newBody.Replace("]]>", "");
                                // Only the CDATA markers are removed; the rest of the HTML is
                                // inserted exactly as received.
                                Item.HTMLBody = Item.HTMLBody.Insert(insertPos + 1, newBody);
                            }
                            else
                            {
                                Log.DebugFormat("Applying PlainText template '{0}'...", templateName);

                                // The plain branch inserts the raw templateBody inside <pre>.
                                Item.HTMLBody = Item.HTMLBody.Insert(insertPos + 1, string.Format("<pre>{0}</pre>", templateBody));
                            }
                            Item.Save();
                        }
                    }

                    // As in ApplyEmailTemplate, true only means no exception occurred.
                    bolRetVal = true;
                    Log.Debug("Complete");
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                Cursor.Current = Cursors.Default;

                return bolRetVal;
            }
        }

        /// <summary>
        /// Returns the cloud mail merge form for this inspector, or null when the form is absent or
        /// of another type, because "as" yields null on a type mismatch. Every caller in this class
        /// checks for null.
        /// </summary>
        protected virtual CloudMailMergeRegion GetCloudMailMergeRegion()
        {
            using (Log.VerboseCall())
            {
                return GetMailMergeRegion(AddinModule.CurrentInstance.adxOlFCICloudMailMergeRegion, true) as CloudMailMergeRegion;
            }
        }

        /// <summary>
        /// Opens the email templates page in the sidebar. It makes sure the dashboard region
        /// exists, re-subscribes the three template handlers, caches the current browser URL, finds
        /// the first recipient, navigates, and forces the sidebar open. Without a usable recipient,
        /// the user is asked to address the email and nothing else happens.
        /// </summary>
        internal void GoToEmailTemplatesPage()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // A failed region lookup ends the method, before any handlers are subscribed.
                    if (DashboardRegionForm == null)
                    {
                        try
                        {
                            Log.Debug("Initializing Region...");
                            DashboardRegion = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                            return;
                        }
                    }
                    else
                    {
                        Log.Verbose("Region instantiated");
                    }

                    try
                    {
                        // The -= before each += keeps exactly one subscription; clicking the
                        // button three times still leaves a single handler per event.
                        if (DashboardRegionForm != null)
                        {
                            // Edit and new page loads push the item's subject and body into the
                            // page, and the insert click brings a template back into the item.
                            DashboardRegionForm.DashboardHelper.EditTemplatePageLoaded -= new System.EventHandler(DashboardHelper_EditTemplatePageLoaded);
                            DashboardRegionForm.DashboardHelper.EditTemplatePageLoaded += new System.EventHandler(DashboardHelper_EditTemplatePageLoaded);

                            DashboardRegionForm.DashboardHelper.NewTemplatePageLoaded -= new System.EventHandler(DashboardHelper_NewTemplatePageLoaded);
                            DashboardRegionForm.DashboardHelper.NewTemplatePageLoaded += new System.EventHandler(DashboardHelper_NewTemplatePageLoaded);

                            DashboardRegionForm.DashboardHelper.InsertEmailTemplateClicked -= new System.EventHandler(DashboardHelper_InsertEmailTemplateClicked);
                            DashboardRegionForm.DashboardHelper.InsertEmailTemplateClicked += new System.EventHandler(DashboardHelper_InsertEmailTemplateClicked);

                        }
                        else
                        {
                            Log.Error("DashboardRegionForm is Null");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    //  Preserve URL
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard.Url != null)
                    {
                        // Cached before navigating, so the sidebar can return here after an SF
                        // template is applied.
                        CachedDashboardURL = DashboardRegionForm.DashboardHelper.webBrowserDashboard.Url.ToString();
                        Log.VerboseFormat("Caching URL {0}", CachedDashboardURL);
                    }
                    else
                    {
                        Log.Warn("Null URL - should be okay, not cached yet");
                    }

                    //  Begin process
                    TemplateRecipient = OutlookUtility.GetRecipientEmailAddress(Item);

                    // A null result from GetRecipientEmailAddress means no usable recipient, so
                    // the user is prompted and the sidebar is left as it was.
                    if (TemplateRecipient == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Please address the email first before choosing a template.",
                            "Invalid Recipient", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    else
                    {
                        // ShowTemplatesPage is true only around the navigation and toggle, so
                        // ToggleInspectorRegion shows the sidebar even if it is already visible.
                        // Resetting it afterwards lets later ribbon clicks hide it again.
                        ShowTemplatesPage = true;

                        Log.DebugFormat("Fetching templates for '{0}'", TemplateRecipient.EmailAddress);

                        // The third argument tells the helper whether this is a cloud mail merge
                        // draft.
                        DashboardRegionForm.DashboardHelper.NavigateToEmailTemplatesPage(TemplateRecipient.EmailAddress, true, IsCloudMailMergeDraft);

                        // Opens or keeps open the sidebar that now shows the templates page.
                        ToggleInspectorRegion();

                        ShowTemplatesPage = false;

                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Opens the SF templates page for the item's first To address, using the same steps as
        /// GoToEmailTemplatesPage but with SF handlers. Only To recipients count: a message with an
        /// address only in CC still gets the "address the email first" prompt.
        /// </summary>
        internal void GoToSFTemplatesPage()
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (DashboardRegionForm == null)
                    {
                        try
                        {
                            Log.Debug("Initializing Region...");
                            DashboardRegion = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                            return;
                        }
                    }
                    else
                    {
                        Log.Verbose("Region instantiated");
                    }

                    try
                    {
                        if (DashboardRegionForm != null)
                        {
                            // Re-subscribes both SF handlers with -= then +=, so repeated clicks
                            // leave a single subscription each.
                            DashboardRegionForm.DashboardHelper.SFTemplateReceived -= new DashboardHelper.SFTemplateReceivedEventHandler(DashboardHelper_SFTemplateReceived);
                            DashboardRegionForm.DashboardHelper.SFTemplateReceived += new DashboardHelper.SFTemplateReceivedEventHandler(DashboardHelper_SFTemplateReceived);

                            DashboardRegionForm.DashboardHelper.InsertSalesforceTemplateClicked -= new System.EventHandler(DashboardHelper_InsertSalesforceTemplateClicked);
                            DashboardRegionForm.DashboardHelper.InsertSalesforceTemplateClicked += new System.EventHandler(DashboardHelper_InsertSalesforceTemplateClicked);

                        }
                        else
                        {
                            Log.Error("DashboardRegionForm is Null");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    //  Preserve URL
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard.Url != null)
                    {
                        CachedDashboardURL = DashboardRegionForm.DashboardHelper.webBrowserDashboard.Url.ToString();
                        Log.VerboseFormat("Caching URL {0}", CachedDashboardURL);
                    }
                    else
                    {
                        Log.Warn("Null URL - should be okay, not cached yet");
                    }

                    //  Begin process
                    List<string> toAddresses = OutlookUtility.GetEmailAddressesListByType(Item, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo);

                    // Covers both a null list and an empty one.
                    if (toAddresses == null || toAddresses.Count == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Please address the email first before choosing a template.",
                            "Invalid Recipient", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    else
                    {
                        // Same show-while-navigating flag as in GoToEmailTemplatesPage.
                        ShowTemplatesPage = true;

                        Log.DebugFormat("MailItemWrapperCompose.GoToSFTemplatesPage(): Fetching templates for '{0}'", toAddresses[0]);

                        // Only the first To address is passed, along with whether SF user info is
                        // loaded and whether this is a cloud mail merge draft.
                        DashboardRegionForm.DashboardHelper.NavigateToSFTemplatesPage(toAddresses[0], AddinModule.CurrentInstance.SalesForceUserInfo != null, IsCloudMailMergeDraft);

                        ToggleInspectorRegion();

                        ShowTemplatesPage = false;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// On the first successful call, takes the shared ribbon controls from the add-in module
        /// and subscribes this wrapper's handlers. Later calls only re-subscribe the dashboard
        /// helper's AccountStatusChanged and PageLoaded events, when the helper exists. The first
        /// call does not subscribe the helper events.
        /// </summary>
        internal void InitializeEventHandlers()
        {
            using (Log.VerboseCall())
            {
                //  Initialize Ribbon
                try
                {
                    // Once the ribbon is wired, repeat calls only refresh the helper
                    // subscriptions, using -= then += so each stays single.
                    if (EventHandlersInitialized)
                    {
                        if (DashboardRegionForm != null && DashboardRegionForm.DashboardHelper != null)
                        {
                            Log.Debug("DashboardHelper events initialized");
                            DashboardRegionForm.DashboardHelper.AccountStatusChanged -= new DashboardHelper.AccountStatusChangedEventHandler(DashboardHelper_AccountStatusChanged);
                            DashboardRegionForm.DashboardHelper.AccountStatusChanged += new DashboardHelper.AccountStatusChangedEventHandler(DashboardHelper_AccountStatusChanged);

                            DashboardRegionForm.DashboardHelper.PageLoaded -= new DashboardHelper.PageLoadedEventHandler(DashboardHelper_PageLoaded);
                            DashboardRegionForm.DashboardHelper.PageLoaded += new DashboardHelper.PageLoadedEventHandler(DashboardHelper_PageLoaded);
                        }
                        else
                        {
                            Log.Debug("Can't initialize event handlers for DashboardRegionForm");
                        }

                        Log.Debug("EventHandlersInitialized = true - leaving");
                        return;
                    }


                    ///   Ribbons
                    adxRGInspectorCompose = AddinModule.CurrentInstance.adxRGInspectorCompose;
                    // Each wrapper adds its own handlers to these shared controls, so with two
                    // compose windows open both handlers run for every callback. The
                    // DoesInspectorContextMatch check in each handler keeps a window from
                    // answering for the other.
                    adxRGInspectorCompose.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRGInspectorCompose_PropertyChanging);

                    adxRBInspectorComposeBCCToSF = AddinModule.CurrentInstance.adxRBInspectorComposeBCCToSF;
                    adxRBInspectorComposeBCCToSF.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeBCCToSF_OnClick);
                    adxRBInspectorComposeBCCToSF.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeBCCToSF_PropertyChanging);
                    adxRBInspectorComposeCM = AddinModule.CurrentInstance.adxRBInspectorComposeCM;
                    adxRBInspectorComposeCM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeCM_OnClick);
                    adxRBInspectorComposeCM.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeCM_PropertyChanging);
                    adxRBInspectorComposeHideSidebar = AddinModule.CurrentInstance.adxRBInspectorComposeHideSidebar;
                    adxRBInspectorComposeHideSidebar.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeHideSidebar_PropertyChanging);
                    adxRBInspectorComposeHideSidebar.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeHideSidebar_OnClick);
                    adxRBInspectorComposeSFTemplates = AddinModule.CurrentInstance.adxRBInspectorComposeSFTemplates;
                    adxRBInspectorComposeSFTemplates.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeSFTemplates_PropertyChanging);
                    adxRBInspectorComposeSFTemplates.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeSFTemplates_OnClick);
                    adxRBInspectorComposeEmailTemplates = AddinModule.CurrentInstance.adxRBInspectorComposeEmailTemplates;
                    adxRBInspectorComposeEmailTemplates.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeEmailTemplates_OnClick);
                    adxRBInspectorComposeTrackEmail = AddinModule.CurrentInstance.adxRBInspectorComposeTrackEmail;
                    adxRBInspectorComposeTrackEmail.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeTrackEmail_OnClick);
                    adxRBInspectorComposeTrackEmail.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeTrackEmail_PropertyChanging);
                    adxRBInspectorComposeTrackHyperlinks = AddinModule.CurrentInstance.adxRBInspectorComposeTrackHyperlinks;
                    adxRBInspectorComposeTrackHyperlinks.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeTrackHyperlinks_OnClick);
                    adxRBInspectorComposeTrackHyperlinks.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeTrackHyperlinks_PropertyChanging);

                    adxRBInspectorComposeMMUploadCSV = AddinModule.CurrentInstance.adxRBInspectorComposeMMUploadCSV;
                    adxRBInspectorComposeMMUploadCSV.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeUploadCSV_OnClick);
                    adxRBInspectorComposeMMUploadCSV.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeUploadCSV_PropertyChanging);
                    // The module member for this button is named
                    // adxRBInspectorComposeMMImportHTMLFile, which differs from the field name
                    // here.
                    adxRBInspectorComposeMMImportHTML = AddinModule.CurrentInstance.adxRBInspectorComposeMMImportHTMLFile;
                    adxRBInspectorComposeMMImportHTML.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMImportHTML_OnClick);
                    adxRBInspectorComposeMMImportHTML.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMImportHTML_PropertyChanging);
                    adxRBInspectorComposeMMPreviewMailMerge = AddinModule.CurrentInstance.adxRBInspectorComposeMMPreviewMailMerge;
                    adxRBInspectorComposeMMPreviewMailMerge.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMPreviewMailMerge_OnClick);
                    adxRBInspectorComposeMMPreviewMailMerge.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMPreviewMailMerge_PropertyChanging);
                    adxRBInspectorComposeMMUseAggregateRecips = AddinModule.CurrentInstance.adxRBInspectorComposeMMUseAggregateRecips;
                    adxRBInspectorComposeMMUseAggregateRecips.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeUseAggregateRecips_PropertyChanging);
                    adxRBInspectorComposeMMUseAggregateRecips.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeUseAggregateRecips_OnClick);
                    adxRBInspectorComposeMMSendLater = AddinModule.CurrentInstance.adxRBInspectorComposeMMSendLater;
                    adxRBInspectorComposeMMSendLater.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMSendLater_OnClick);
                    adxRBInspectorComposeMMSendLater.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMSendLater_PropertyChanging);

                    adxRBInspectorComposeMMDesignHTML = AddinModule.CurrentInstance.adxRBInspectorComposeMMDesignHTML;
                    adxRBInspectorComposeMMDesignHTML.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMDesignHTML_OnClick);
                    adxRBInspectorComposeMMDesignHTML.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMDesignHTML_PropertyChanging);
                    adxRMInspectorComposeMore = AddinModule.CurrentInstance.adxRMInspectorComposeMore;
                    adxRMInspectorComposeMore.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRMInspectorComposeMore_PropertyChanging);
                    adxRMInspectorComposeMMDDG = AddinModule.CurrentInstance.adxRMInspectorComposeMMDDG;
                    adxRMInspectorComposeMMDDG.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRMInspectorComposeMMDDG_PropertyChanging);
                    adxRBInspectorComposeMMDDGsEnabled = AddinModule.CurrentInstance.adxRBInspectorComposeMMDDGsEnabled;
                    adxRBInspectorComposeMMDDGsEnabled.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMDDGsEnabled_OnClick);
                    adxRBInspectorComposeMMDDGsEnabled.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMDDGsEnabled_PropertyChanging);
                    adxRBInspectorComposeMMDDGFullContactDetails = AddinModule.CurrentInstance.adxRBInspectorComposeMMDDGFullContactDetails;
                    adxRBInspectorComposeMMDDGFullContactDetails.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMDDGFullContactDetails_OnClick);
                    adxRBInspectorComposeMMDDGFullContactDetails.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMDDGFullContactDetails_PropertyChanging);
                    adxRBInspectorComposeMMDDGUseAD = AddinModule.CurrentInstance.adxRBInspectorComposeMMDDGUseAD;
                    adxRBInspectorComposeMMDDGUseAD.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMDDGUseAD_OnClick);
                    adxRBInspectorComposeMMDDGUseAD.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMDDGUseAD_PropertyChanging);
                    // The field adxRBInspectorComposeMMSignOut holds the module's
                    // adxRBInspectorComposeSignOut button.
                    adxRBInspectorComposeMMSignOut = AddinModule.CurrentInstance.adxRBInspectorComposeSignOut;
                    adxRBInspectorComposeMMSignOut.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBInspectorComposeMMSignOut_OnClick);
                    adxRBInspectorComposeMMSignOut.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBInspectorComposeMMSignOut_PropertyChanging);

                    // If any line above throws, this stays false and the next call runs the whole
                    // block again, including subscriptions that were already added.
                    EventHandlersInitialized = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                // Only logged; the ribbon wiring above does not depend on the account status.
                if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                {
                    Log.Warn("CM Account not active");
                }
            }
        }

        /// <summary>
        /// Prepares the item for tracking and sets the initial button states. When the user is
        /// logged in, it fetches the Word document behind the editor and, for HTML items, calls
        /// PrepareNewMailItemOnCompose. It then either applies the ribbon defaults or copies the
        /// button states from the explorer's inline response. Returns false when logged in without
        /// a Word document, when an inline response has blocked content, or when an exception
        /// occurs.
        /// </summary>
        internal bool InitializeMore()
        {
            using (Log.VerboseCall())
            {
                // Both locals stay false unless PrepareNewMailItemOnCompose sets them, and
                // externalContentBlocked later becomes the disableMenu argument.
                bool externalContentBlocked = false;
                bool trackingImageRemoved = false;

                ///  Prepare MailItem wrapper
                if (LoggedIntoPrivoRia)
                {
                    // When not logged in, the document step is skipped and externalContentBlocked
                    // stays false, so the defaults below are applied with the buttons enabled.
                    List<string> preExistingLinks = new List<string>();
                    
                    Microsoft.Office.Interop.Word.Document document = null;

                    // An inline response is edited in the explorer, so its Word editor is read
                    // through the ActiveInlineResponseWordEditor property of the active explorer.
                    if (IsInlineResponse)
                    {
                        try
                        {
                            // Read through OutlookUtility.GetProperty, and a failure only logs and
                            // leaves document null.
                            document = (Microsoft.Office.Interop.Word.Document)(OutlookUtility.GetProperty(AddinModule.CurrentInstance.OutlookApp.ActiveExplorer(), "ActiveInlineResponseWordEditor"));
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            // For a normal compose window the Word document comes from the
                            // inspector's WordEditor.
                            document = (Microsoft.Office.Interop.Word.Document)Inspector.WordEditor;
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    // A null document makes the method return false before any ribbon defaults are
                    // applied.
                    if (document != null)
                    {
                        try
                        {
                            if (Item != null)
                            {
                                // Only HTML bodies are prepared. Plain-text and rich-text items
                                // leave the out values false and the tracking properties as they
                                // were.
                                if (Item.BodyFormat == OlBodyFormat.olFormatHTML)
                                {
                                    //  Track Tagged Links
                                    NewEmailPreparedForCM = OutlookUtility.PrepareNewMailItemOnCompose(Item, document, InspectorWrapper.settings, out externalContentBlocked, out preExistingLinks, out trackingImageRemoved);
                                    // The out values are copied to properties so other code can
                                    // read the results of preparation.
                                    PreExistingLinks = preExistingLinks;
                                    TrackingImageRemoved = trackingImageRemoved;
                                    ExternalContentBlocked = externalContentBlocked;
                                }
                            }
                            else
                            {
                                Log.Warn("Unexpected - Item is null");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            // The Word document COM reference is released whether preparation
                            // succeeded or failed.
                            if (document != null)
                            {
                                Marshal.ReleaseComObject(document);
                            }

                            document = null;
                        }
                    }
                    else
                    {
                        // Returning here skips ApplyDefaultPreferencesForComposeRibbon, so the
                        // ribbon keeps its current button states.
                        return false;
                    }
                }



                // Logged on both the prepared and the unprepared paths.
                Log.VerboseFormat("NewEmailPreparedForCM = {0}; TrackingImageRemoved = {1}", NewEmailPreparedForCM, TrackingImageRemoved);

                try
                {
                    //  Only set things if this is not an inline response
                    if (!IsInlineResponse)
                    {
                        // A full compose window receives the defaults, with buttons disabled when
                        // external content was blocked.
                        ApplyDefaultPreferencesForComposeRibbon(externalContentBlocked);
                    }
                    else
                    {
                        // An inline response with blocked content copies nothing and reports
                        // false.
                        if (externalContentBlocked)
                        {
                            Log.Debug("externalContentBlocked - leaving...");
                            
                            return false;
                        }

                        //  Get buttons states from other inline response -- technically another compose item
                        ExplorerWrapper explorerWrapper = null;
                        // Inline responses take their BCC and tracking states from the explorer
                        // wrapper that hosts the inline editor.
                        explorerWrapper = AddinModule.CurrentInstance.GetActiveExplorerWrapper();
                        if (explorerWrapper != null)
                        {
                            if (explorerWrapper.ActiveInlineResponse != null)
                            {
                                // The BCC state is copied in every case; the setter still forces
                                // false for IC users.
                                BccToSalesforcePressed = explorerWrapper.BccToSalesforcePressed;

                                // Cloud mail merge drafts take the MM settings defaults instead of
                                // the explorer's track-email state.
                                if (!IsCloudMailMergeDraft)
                                {
                                    TrackEmailPressed = explorerWrapper.TrackEmailPressed;

                                }
                                else
                                {
                                    TrackAggregatePressed = InspectorWrapper.settings.TrackAggregateByDefault;
                                    TrackEmailPressed = InspectorWrapper.settings.TrackEmailByDefaultMM;
                                    TrackHyperlinksPressed = InspectorWrapper.settings.TrackHyperlinksByDefaultMM;
                                }
                                //  Always copy hyperlinks
                                TrackHyperlinksPressed = explorerWrapper.TrackHyperlinksPressed;

                                Log.VerboseFormat("Button states copied from Inline Response: TrackEmailPressed = {0}; TrackHyperLinksPressed = {1}", TrackEmailPressed, TrackHyperlinksPressed);
                            }
                        }
                        else
                        {
                            Log.Error("explorerWrapper = null!");
                        }
                    }

                    // true here means the defaults were applied or the inline states were copied,
                    // or that the explorer wrapper could not be found; that last case only logs an
                    // error.
                    return true;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Forwards to ApplySalesForceTemplate, using the helper's TemplateID as the template name
        /// and null as the person ID.
        /// </summary>
        private void InsertTemplate(string templatebody, string subject, bool isHTML)
        {
            using (Log.VerboseCall())
            {
                ApplySalesForceTemplate(DashboardRegionForm.DashboardHelper.TemplateID, templatebody, subject, isHTML, null);
            }
        }

        /// <summary>
        /// The null-conditional invoke makes raising safe when nothing is subscribed.
        /// </summary>
        protected virtual void OnImportHTMLClicked()
        {
            ImportHTMLClicked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPreviewMailMergeClicked()
        {
            PreviewMailMergeClicked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSaveChangesClicked()
        {
            SaveChangesClicked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSendLaterClicked()
        {
            SendLaterClicked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUploadCSVClicked()
        {
            UploadCSVClicked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUseAggregateRecipientsClicked()
        {
            UseAggregateRecipientsClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lets callers outside this class set the inherited DashboardRegion reference; subclasses
        /// may override it.
        /// </summary>
        internal virtual void SetDashboardRegion(DashboardInspectorRegion dashboardRegion)
        {
            DashboardRegion = dashboardRegion;
        }

        /// <summary>
        /// Starts sign-out. If no dashboard form exists yet, it applies the dashboard region to
        /// this inspector and activates it; otherwise it makes sure the region is minimized and
        /// visible. It then sets SigningOut and subscribes the status and page handlers. If the
        /// dashboard or sign-in page is already showing and the account is not Disconnected, it
        /// signs out directly; otherwise PageLoaded signs out once the dashboard loads.
        /// </summary>
        internal virtual void SignOut()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Diagnostic logging only; the branches that act follow below.
                    if (DashboardRegionForm != null && DashboardRegionForm.DashboardHelper != null)
                    {
                        Log.Debug(string.Format("SigningOut: {0}; DashboardRegionForm.DashboardHelper.PageType: {1}; AccountStatus: {2}; LastPageType: {3}",
                        SigningOut, DashboardRegionForm.DashboardHelper.PageType, AddinModule.CurrentInstance.AccountStatus, LastPageType));
                    }
                    else if (DashboardRegionForm == null)
                    {
                        Log.Warn("DashboardRegionForm is null!");
                    }
                    else if (DashboardRegionForm.DashboardHelper == null)
                    {
                        Log.Debug("DashboardRegionForm.DashboardHelper is null!");
                    }

                    // A null form means the region was never created for this inspector, so it is
                    // applied and activated here.
                    if (DashboardRegionForm == null)
                    {
                        Log.Debug("Showing hidden region");
                        // Set before ApplyTo so that any Toggle call made while the region appears
                        // keeps it shown; SigningOut also forces KeepSideBarOpen to true.
                        SigningOut = true;
                        AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.ApplyTo(Inspector);
                        if (DashboardRegion != null)
                        {
                            Log.Verbose("Activating DashboardRegion");
                            DashboardRegion.Activate();
                        }
                        else
                        {
                            Log.Warn("DashboardRegion is null!");
                        }
                    }
                    else
                    {
                        // The existing region is only un-hidden and minimized, never toggled, so a
                        // visible sidebar stays open.
                        Log.Debug(string.Format("RegionState: {0}; Visible: {1}", DashboardRegion.RegionState, DashboardRegion.Visible));

                        if (DashboardRegion.RegionState != ADXRegionState.Minimized)
                        {
                            DashboardRegion.RegionState = ADXRegionState.Minimized;
                        }

                        if (!DashboardRegion.Visible)
                        {
                            DashboardRegion.Visible = true;
                        }
                    }

                    // If applying the region did not produce a form, nothing more happens, and
                    // SigningOut remains as set above.
                    if (DashboardRegionForm == null)
                    {
                        Log.Warn("DashboardRegionForm is null - can't sign out!");
                        return;
                    }

                    // Set here for the path where the form already existed, which did not set it
                    // above.
                    SigningOut = true;

                    // Both handlers are re-subscribed with -= then +=, so repeated sign-out clicks
                    // leave one subscription each.
                    if (DashboardRegionForm != null && DashboardRegionForm.DashboardHelper != null)
                    {
                        DashboardRegionForm.DashboardHelper.AccountStatusChanged -= new DashboardHelper.AccountStatusChangedEventHandler(DashboardHelper_AccountStatusChanged);
                        DashboardRegionForm.DashboardHelper.AccountStatusChanged += new DashboardHelper.AccountStatusChangedEventHandler(DashboardHelper_AccountStatusChanged);

                        DashboardRegionForm.DashboardHelper.PageLoaded -= new DashboardHelper.PageLoadedEventHandler(DashboardHelper_PageLoaded);
                        DashboardRegionForm.DashboardHelper.PageLoaded += new DashboardHelper.PageLoadedEventHandler(DashboardHelper_PageLoaded);

                        // Signs out immediately only when the dashboard or sign-in page is already
                        // showing. Any other page leaves the work to PageLoaded once the dashboard
                        // page loads.
                        if ((DashboardRegionForm.DashboardHelper.PageType == DashboardHelper.CMPageTypes.DashboardPage || DashboardRegionForm.DashboardHelper.PageType == DashboardHelper.CMPageTypes.SignInPage) && AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Disconnected)
                        {
                            Log.Info("Signing out of CM...");
                            try
                            {
                                // Same sequence as in PageLoaded: remember the old status, mark
                                // Disconnected, sign out through the browser document, then record
                                // the transition.
                                CMAccountStatus wasStatus = AddinModule.CurrentInstance.AccountStatus;
                                AddinModule.CurrentInstance.AccountStatus = CMAccountStatus.Disconnected;
                                DashboardRegionForm.DashboardHelper.SignOut(DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document);
                                DashboardRegionForm.DashboardHelper.RecordAccountStatusChange(wasStatus);

                            }
                            catch (System.Exception ex)
                            {
                                Log.Error(ex);
                            }
                        }
                    }
                    else
                    {
                        Log.Warn("Can't initialize event handlers");
                    }

                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

            }
        }

        /// <summary>
        /// Shows or hides the desktop mail merge region. When initialState is true and the region
        /// is shown, SetInitialState is also called on it.
        /// </summary>
        internal void ToggleDMMRegion(bool initialState = false)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Looks up the form for the current window each time instead of caching it.
                    ADXOlForm desktopMailMergeRegion = AddinModule.CurrentInstance.adxDmmInspectorRegionItem2.GetCurrentForm();

                    if (desktopMailMergeRegion == null)
                    {
                        Log.Error("Unexpected - null Region");
                        return;
                    }

                    // Hides only when the region is visible and none of ShowTemplatesPage,
                    // SigningOut and KeepSideBarOpen is set. For example, a visible region with
                    // SigningOut true is shown and minimized again rather than hidden.
                    if (desktopMailMergeRegion.Visible && !ShowTemplatesPage  && !SigningOut && !KeepSideBarOpen)
                    {
                        Log.Debug("Hiding region");
                        desktopMailMergeRegion.Hide();

                    }
                    else
                    {
                        // Show is followed by minimizing, the same pattern used for the other
                        // regions in this class.
                        desktopMailMergeRegion.Show();
                        desktopMailMergeRegion.RegionState = ADXRegionState.Minimized;
                        if (initialState)
                        {
                            (desktopMailMergeRegion as DesktopMailMergeRegion2).SetInitialState();
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Shows or hides the dashboard sidebar with the same rule as ToggleDMMRegion. The region
        /// is looked up if it is not yet known, and HasSideBarLoaded is set first, before any
        /// lookup.
        /// </summary>
        internal void ToggleInspectorRegion()
        {
            using (Log.VerboseCall())
            {
                // Set even when the lookup below fails and the method returns early.
                this.HasSideBarLoaded = true;
                try
                {
                    // Caches the found form in DashboardRegion for later calls.
                    if (DashboardRegion == null)
                    {
                        DashboardRegion = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
                    }

                    if (DashboardRegion == null)
                    {
                        Log.Error("Unexpected - null Region");
                        return;
                    }

                    // With KeepSideBarOpen true, which SigningOut forces, this always shows. A
                    // visible sidebar therefore cannot be hidden from here once a sign-out has
                    // started.
                    if (DashboardRegion.Visible && !ShowTemplatesPage && !SigningOut && !KeepSideBarOpen)
                    {
                        Log.Debug("Hiding region");
                        DashboardRegion.Hide();

                    }
                    else
                    {
                        DashboardRegion.Show();
                        DashboardRegion.RegionState = ADXRegionState.Minimized;
                    }

                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Recomputes LoggedIntoPrivoRia from the CM account status and LoggedIntoSalesforce from
        /// SF user info, then invalidates every ribbon control so the ribbon re-queries them
        /// through PropertyChanging. Controls that InitializeEventHandlers has not yet assigned are
        /// skipped by the null-conditional calls.
        /// </summary>
        internal void UpdateControlStates()
        {
            try
            {
                // Only the Active status counts as logged in; Disconnected and LoggedOut both give
                // false.
                if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                {
                    LoggedIntoPrivoRia = false;
                }
                else
                {
                    LoggedIntoPrivoRia = true;
                }

                // SF login is judged solely by whether SalesForceUserInfo is loaded.
                if (AddinModule.CurrentInstance.SalesForceUserInfo != null)
                {
                    LoggedIntoSalesforce = true;
                }
                else
                {
                    LoggedIntoSalesforce = false;
                }

                ((ADXRibbonCustomControl)adxRGInspectorCompose)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeBCCToSF)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeCM)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeHideSidebar)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMImportHTML)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMPreviewMailMerge)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMSendLater)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMDesignHTML)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeSFTemplates)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeTrackEmail)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeTrackHyperlinks)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMUploadCSV)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMUseAggregateRecips)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMDDGFullContactDetails)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMDDGUseAD)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMDDGsEnabled)?.Invalidate();
                ((ADXRibbonCustomControl)adxRMInspectorComposeMMDDG)?.Invalidate();
                ((ADXRibbonCustomControl)adxRMInspectorComposeMore)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMSignOut)?.Invalidate();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion

        #region Ribbon Events

        /// <summary>
        /// Stores the new BCC-to-SF state for this window only, and only when the click came from
        /// this inspector. The setter keeps the value false for IC users.
        /// </summary>
        protected virtual void adxRBInspectorComposeBCCToSF_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
            bool isMatch = DoesInspectorContextMatch(objItem);

            // The context is released before the match result is used, whether or not it matched.
            if (objItem != null)
            {
                Marshal.ReleaseComObject(objItem);
            }

            objItem = null;

            if (!isMatch)
            {
                return;
            }

            // Invalidating the button makes the ribbon read the stored value back, and the
            // property setter may have replaced it with false.
            BccToSalesforcePressed = pressed;

            ((ADXRibbonCustomControl)adxRBInspectorComposeBCCToSF)?.Invalidate();
        }

        /// <summary>
        /// Answers ribbon queries for the BCC-to-SF button in this window. Pressed and Image come
        /// from BccToSalesforcePressed. Visibility depends on login state, and then on the custom
        /// feature override or IC status.
        /// </summary>
        protected virtual void adxRBInspectorComposeBCCToSF_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Pressed)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                // The ribbon's Pressed value is overridden whenever it differs from this window's
                // stored state, so each window shows its own state on the shared button.
                if ((bool)e.Value != BccToSalesforcePressed)
                {
                    e.Value = BccToSalesforcePressed;
                    ((ADXRibbonCustomControl)adxRBInspectorComposeBCCToSF)?.Invalidate();
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Enabled)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != DisableMenu)
                {
                    e.Value = !DisableMenu;
                }

            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Image)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                Image ico = null;

                // Image 5 is used when pressed and image 6 when not, the same indexes
                // ApplyDefaultPreferencesForComposeRibbon sets directly.
                ImageList.ImageCollection ics = AddinModule.CurrentInstance.imageList32.Images;
                ico = BccToSalesforcePressed ? ics[5] : ics[6];

                e.Value = ico;
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != LoggedIntoPrivoRia)
                {
                    e.Value = LoggedIntoPrivoRia;
                }

                if ((bool)e.Value != LoggedIntoSalesforce)
                {
                    e.Value = LoggedIntoSalesforce;
                }

                //  Restrict functionality in IC
                if ((bool)e.Value)
                {
                    // With custom features in use, DisableSalesForcePreferences decides
                    // visibility, and a null FeatureOverride leaves the button visible. Without
                    // them, IC users have the button hidden.
                    if (InspectorWrapper.settings.UseCustomFeatures())
                    {
                        if (InspectorWrapper.settings.FeatureOverride != null)
                        {
                            e.Value = !InspectorWrapper.settings.FeatureOverride.Features.DisableSalesForcePreferences;
                        }
                    }
                    else
                    {
                        e.Value = !IsICUser;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the desktop mail merge region when the click comes from this inspector.
        /// </summary>
        private void adxRBInspectorComposeCM_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                ToggleDMMRegion();
            }
        }

        /// <summary>
        /// Only visibility is handled: the button shows when the user is logged in and is an IC
        /// user; every other combination hides it.
        /// </summary>
        private void adxRBInspectorComposeCM_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != LoggedIntoPrivoRia)
                {
                    e.Value = LoggedIntoPrivoRia;
                }

                // Non-IC users have the button hidden even when logged in.
                if ((bool)e.Value && !IsICUser)
                {
                    e.Value = false;
                }
               
            }
        }

        /// <summary>
        /// Opens the email templates page for this window. InitializeEventHandlers subscribes no
        /// PropertyChanging handler for this button, so its visibility and enabled state come from
        /// the ribbon definition.
        /// </summary>
        protected virtual void adxRBInspectorComposeEmailTemplates_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
            bool isMatch = DoesInspectorContextMatch(objItem);

            if (objItem != null)
            {
                Marshal.ReleaseComObject(objItem);
            }

            objItem = null;

            if (!isMatch)
            {
                return;
            }
            // All checks and errors are handled inside GoToEmailTemplatesPage.
            this.GoToEmailTemplatesPage();
        }

        /// <summary>
        /// Shows or hides the dashboard sidebar for this window through ToggleInspectorRegion.
        /// </summary>
        protected virtual void adxRBInspectorComposeHideSidebar_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                ToggleInspectorRegion();
            }
        }

        /// <summary>
        /// The caption follows the sidebar state: "Show Sidebar" when there is no region or it is
        /// hidden, "Hide Sidebar" when it is visible. Visibility requires a logged-in, non-IC user.
        /// </summary>
        protected virtual void adxRBInspectorComposeHideSidebar_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Caption)
            {
                if (DashboardRegion == null)
                {
                    e.Value = "Show Sidebar";
                }
                else if (!DashboardRegion.Visible)
                {
                    e.Value = "Show Sidebar";
                }
                else
                {
                    e.Value = "Hide Sidebar";
                }
            }

            // IC users never see this button, even when logged in.
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != LoggedIntoPrivoRia)
                {
                    e.Value = LoggedIntoPrivoRia;
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }

        }

        /// <summary>
        /// Sends a design-HTML request to this window's cloud mail merge region, when one exists.
        /// </summary>
        protected virtual void adxRBInspectorComposeMMDesignHTML_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }

                // No region means nothing happens and nothing is logged.
                CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                if (currentRegion != null)
                {
                    currentRegion.DesignHTML();
                }
            }
        }

        /// <summary>
        /// Visible only in desktop mail merge mode and only for non-IC users.
        /// </summary>
        private void adxRBInspectorComposeMMDesignHTML_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != IsDesktopMailMerge)
                {
                    e.Value = IsDesktopMailMerge;
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Copies the pressed state into EnableFullDDGContactDetailsRetrievalPressed for this
        /// window only.
        /// </summary>
        private void adxRBInspectorComposeMMDDGFullContactDetails_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                EnableFullDDGContactDetailsRetrievalPressed = pressed;

            }
        }

        /// <summary>
        /// Empty, so the ribbon keeps its own pressed state for this shared button and every window
        /// sees the same one.
        /// </summary>
        private void adxRBInspectorComposeMMDDGFullContactDetails_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
        }

        /// <summary>
        /// Copies the pressed state into EnableDDGProcessingPressed for this window.
        /// </summary>
        private void adxRBInspectorComposeMMDDGsEnabled_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                EnableDDGProcessingPressed = pressed;
            }
        }

        private void adxRBInspectorComposeMMDDGsEnabled_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
        }

        /// <summary>
        /// Copies the pressed state into UseWindowsCredentialsPressed for this window.
        /// </summary>
        private void adxRBInspectorComposeMMDDGUseAD_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                UseWindowsCredentialsPressed = pressed;

            }
        }

        private void adxRBInspectorComposeMMDDGUseAD_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
        }

        /// <summary>
        /// Sends an HTML import request to this window's cloud mail merge region, when one exists.
        /// </summary>
        protected virtual void adxRBInspectorComposeMMImportHTML_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }

                CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                if (currentRegion != null)
                {
                    currentRegion.ImportHTML();
                }
            }
        }

        /// <summary>
        /// Visible in either mail merge mode, cloud or desktop, and only for non-IC users.
        /// </summary>
        protected virtual void adxRBInspectorComposeMMImportHTML_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != (IsCloudMailMergeDraft || IsDesktopMailMerge))
                {
                    e.Value = (IsCloudMailMergeDraft || IsDesktopMailMerge);
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Starts the sign-out sequence through SignOut.
        /// </summary>
        private void adxRBInspectorComposeMMSignOut_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            SignOut();
        }

        private void adxRBInspectorComposeMMSignOut_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != IsDesktopMailMerge && IsICUser)
                {
                    e.Value = (IsDesktopMailMerge && IsICUser);
                }


                if ((bool)e.Value == IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Asks this window's cloud mail merge region for a preview.
        /// </summary>
        protected virtual void adxRBInspectorComposeMMPreviewMailMerge_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                if (currentRegion != null)
                {
                    currentRegion.PreviewMailMerge();
                }
            }


        }

        /// <summary>
        /// Enabled is the inverse of TrackAggregatePressed, so turning aggregate recipients on
        /// disables preview. Visibility requires a mail merge mode and a non-IC user.
        /// </summary>
        private void adxRBInspectorComposeMMPreviewMailMerge_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Enabled)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != !TrackAggregatePressed)
                {
                    e.Value = !TrackAggregatePressed;
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != (IsCloudMailMergeDraft || IsDesktopMailMerge))
                {
                    e.Value = (IsCloudMailMergeDraft || IsDesktopMailMerge);
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Opens the Send Later dialog of this window's cloud mail merge region.
        /// </summary>
        protected virtual void adxRBInspectorComposeMMSendLater_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                if (currentRegion != null)
                {
                    currentRegion.ShowSendLaterDialog();
                }
            }
        }

        /// <summary>
        /// Visible only for cloud mail merge drafts that are not desktop mail merge. The caption
        /// switches between "Reschedule" and "Send Later" according to ReschedulingMailMerge.
        /// </summary>
        protected virtual void adxRBInspectorComposeMMSendLater_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != (IsCloudMailMergeDraft && !IsDesktopMailMerge))
                {
                    e.Value = IsCloudMailMergeDraft && !IsDesktopMailMerge;
                }
            }

            // The caption is replaced only when it differs from the text wanted, judged by
            // comparing e.Value's string form.
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Caption)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if (ReschedulingMailMerge)
                {
                    if (e.Value.ToString() != "Reschedule")
                    {
                        e.Value = "Reschedule";
                    }
                }
                else
                {
                    if (e.Value.ToString() != "Send Later")
                    {
                        e.Value = "Send Later";
                    }
                }
            }

        }

        /// <summary>
        /// Opens the SF templates page for this window. All checks happen in GoToSFTemplatesPage.
        /// </summary>
        protected virtual void adxRBInspectorComposeSFTemplates_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Log.Verbose("AdxRBInspectorComposeSFTemplates_OnClick");
            object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
            bool isMatch = DoesInspectorContextMatch(objItem);

            if (objItem != null)
            {
                Marshal.ReleaseComObject(objItem);
            }

            objItem = null;

            if (!isMatch)
            {
                return;
            }
            this.GoToSFTemplatesPage();
        }

        /// <summary>
        /// Uses the same visibility rules as the BCC-to-SF button: login state first, then the
        /// custom feature override or IC status.
        /// </summary>
        protected virtual void adxRBInspectorComposeSFTemplates_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }


                if ((bool)e.Value != LoggedIntoPrivoRia)
                {
                    e.Value = LoggedIntoPrivoRia;
                }
                if ((bool)e.Value != LoggedIntoSalesforce)
                {
                    e.Value = LoggedIntoSalesforce;
                }

                //  Restrict functionality in IC
                if ((bool)e.Value)
                {
                    if (InspectorWrapper.settings.UseCustomFeatures())
                    {
                        if (InspectorWrapper.settings.FeatureOverride != null)
                        {
                            e.Value = !InspectorWrapper.settings.FeatureOverride.Features.DisableSalesForcePreferences;
                        }
                    }
                    else
                    {
                        e.Value = !IsICUser;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the track-email state for this window. Setting it to true also generates a new
        /// session key. Both tracking buttons are then invalidated so the ribbon re-queries them.
        /// </summary>
        protected virtual void adxRBInspectorComposeTrackEmail_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }

                TrackEmailPressed = pressed;

                ((ADXRibbonCustomControl)adxRBInspectorComposeTrackEmail)?.Invalidate();
                ((ADXRibbonCustomControl)adxRBInspectorComposeTrackHyperlinks)?.Invalidate();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

        }

        /// <summary>
        /// Answers ribbon queries for the track-email button. Pressed and Image come from
        /// TrackEmailPressed, Enabled turns false for plain-text bodies, and visibility requires a
        /// logged-in, non-IC user.
        /// </summary>
        protected virtual void adxRBInspectorComposeTrackEmail_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Pressed)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != TrackEmailPressed)
                {
                    e.Value = TrackEmailPressed;
                    ((ADXRibbonCustomControl)adxRBInspectorComposeTrackEmail)?.Invalidate();
                    ((ADXRibbonCustomControl)adxRBInspectorComposeTrackHyperlinks)?.Invalidate();
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Enabled)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }
                //  Disable for plain text items
                try
                {
                    // Reads the cached BodyFormat rather than the item. While Closing is true this
                    // check is skipped.
                    if (!Closing && BodyFormat == OlBodyFormat.olFormatPlain)
                    {
                        e.Value = false;
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                if ((bool)e.Value != DisableMenu)
                {
                    e.Value = !DisableMenu;
                    return;
                }
                if ((bool)e.Value != TrackEmailPressed)
                {
                    e.Value = TrackEmailPressed;
                }

            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Image)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                Image ico = null;

                ImageList.ImageCollection ics = AddinModule.CurrentInstance.imageList32.Images;
                // Image 10 is used when tracking is on and image 11 when it is off.
                ico = TrackEmailPressed ? ics[10] : ics[11];

                e.Value = ico;
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != LoggedIntoPrivoRia)
                {
                    e.Value = LoggedIntoPrivoRia;
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Stores the track-hyperlinks state for this window and invalidates the button so it
        /// re-queries.
        /// </summary>
        protected virtual void adxRBInspectorComposeTrackHyperlinks_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
            bool isMatch = DoesInspectorContextMatch(objItem);

            if (objItem != null)
            {
                Marshal.ReleaseComObject(objItem);
            }

            objItem = null;

            if (!isMatch)
            {
                return;
            }

            TrackHyperlinksPressed = pressed;

            ((ADXRibbonCustomControl)adxRBInspectorComposeTrackHyperlinks)?.Invalidate();
        }

        /// <summary>
        /// Mirrors the track-email handler for hyperlinks: Pressed from TrackHyperlinksPressed,
        /// Enabled false for plain text, images 12 or 13, and visibility for logged-in non-IC
        /// users.
        /// </summary>
        protected virtual void adxRBInspectorComposeTrackHyperlinks_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Pressed)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != TrackHyperlinksPressed)
                {
                    e.Value = TrackHyperlinksPressed;
                    ((ADXRibbonCustomControl)adxRBInspectorComposeTrackHyperlinks)?.Invalidate();
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Enabled)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }
                //  Disable for plain text items
                try
                {
                    if (!Closing && BodyFormat == OlBodyFormat.olFormatPlain)
                    {
                        e.Value = false;
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                if ((bool)e.Value != DisableMenu)
                {
                    e.Value = !DisableMenu;
                    return;
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Image)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                Image ico = null;

                ImageList.ImageCollection ics = AddinModule.CurrentInstance.imageList32.Images;
                ico = TrackHyperlinksPressed ? ics[12] : ics[13];

                e.Value = ico;
            }


            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != LoggedIntoPrivoRia)
                {
                    e.Value = LoggedIntoPrivoRia;
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Sends a CSV import request to this window's cloud mail merge region.
        /// </summary>
        protected virtual void adxRBInspectorComposeUploadCSV_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                if (currentRegion != null)
                {
                    currentRegion.ImportCSV();
                }
            }
        }

        /// <summary>
        /// Visible in either mail merge mode, and only for non-IC users.
        /// </summary>
        protected virtual void adxRBInspectorComposeUploadCSV_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != (IsCloudMailMergeDraft || IsDesktopMailMerge))
                {
                    e.Value = (IsCloudMailMergeDraft || IsDesktopMailMerge);
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Stores the aggregate-recipients state, updates the preview button, and lets the cloud
        /// mail merge region react through UseAggregateRecipientsProc.
        /// </summary>
        protected virtual void adxRBInspectorComposeUseAggregateRecips_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                object objItem = control.Context;   //  Context Items are the windows - Explorer and Inspector
                bool isMatch = DoesInspectorContextMatch(objItem);

                if (objItem != null)
                {
                    Marshal.ReleaseComObject(objItem);
                }

                objItem = null;

                if (!isMatch)
                {
                    return;
                }
                TrackAggregatePressed = pressed;
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMUseAggregateRecips)?.Invalidate();

                // Sets Enabled directly on the shared preview button. Its PropertyChanging handler
                // also derives Enabled from TrackAggregatePressed, so both agree for this window.
                this.adxRBInspectorComposeMMPreviewMailMerge.Enabled = !pressed;
                ((ADXRibbonCustomControl)adxRBInspectorComposeMMPreviewMailMerge)?.Invalidate();

                CloudMailMergeRegion currentRegion = GetCloudMailMergeRegion();
                if (currentRegion != null)
                {
                    currentRegion.UseAggregateRecipientsProc();
                }
            }

        }

        /// <summary>
        /// Pressed follows TrackAggregatePressed and invalidates the preview button whenever it
        /// changes. Visibility requires a mail merge mode and a non-IC user.
        /// </summary>
        protected virtual void adxRBInspectorComposeUseAggregateRecips_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Pressed)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != TrackAggregatePressed)
                {
                    e.Value = this.TrackAggregatePressed;
                    ((ADXRibbonCustomControl)adxRBInspectorComposeMMPreviewMailMerge)?.Invalidate();
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool)e.Value != (IsCloudMailMergeDraft || IsDesktopMailMerge))
                {
                    e.Value = (IsCloudMailMergeDraft || IsDesktopMailMerge);
                }

                //  Restrict functionality in IC
                if ((bool)e.Value && IsICUser)
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Decides whether the compose group is visible in this window. For IC users outside
        /// desktop mail merge, or users not logged in, the group is hidden. For logged-in IC users
        /// whose sidebar is visible and past the sign-in page, this callback also hides the
        /// dashboard region and opens the desktop mail merge region. Non-IC users see the group
        /// whenever logged in.
        /// </summary>
        private void adxRGInspectorCompose_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }
                try
                {


                    // For IC users the group is hidden except in desktop mail merge, and even then
                    // only when logged in.
                    if (IsICUser)
                    {
                        if (!IsDesktopMailMerge)
                        {
                            if ((bool)e.Value)
                            {
                                e.Value = false;
                            }
                        }

                        if ((bool)e.Value && !LoggedIntoPrivoRia)
                        {
                            e.Value = false;
                        }

                        // This callback has side effects: each time the ribbon queries the group's
                        // visibility, the dashboard region may be hidden for IC users.
                        if (DashboardRegion != null)
                        {
                            if (DashboardRegion.RegionState != ADXRegionState.Hidden)
                            {
                                if (DashboardRegion.Visible && !SigningOut)
                                {
                                    if (LoggedIntoPrivoRia
                                        && DashboardRegionForm.DashboardHelper.PageType != DashboardHelper.CMPageTypes.SignInPage
                                        && DashboardRegionForm.DashboardHelper.PageType != DashboardHelper.CMPageTypes.None
                                        )  // avoid race condition when the new email is being prepared and does not show blank sidebar as a result when sign in
                                    {
                                        Log.Debug("Hiding region for IC user");
                                        DashboardRegion.Hide();
                                        ToggleDMMRegion(true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-IC users see the group exactly when logged in.
                        if ((bool)e.Value != LoggedIntoPrivoRia)
                        {
                            e.Value = LoggedIntoPrivoRia;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void adxRMInspectorComposeMMDDG_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
        }

        /// <summary>
        /// Hides the More menu for IC users in desktop mail merge and for anyone not logged in to
        /// SF. Enabled is forced to true for every query.
        /// </summary>
        private void adxRMInspectorComposeMore_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Visible)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                // Only a visible value is narrowed down; a false value from the ribbon is never
                // turned back to true.
                if ((bool)e.Value)
                {
                    if (IsDesktopMailMerge && IsICUser)
                    {
                        e.Value = false;
                    }

                    if (!LoggedIntoSalesforce)
                    {
                        e.Value = false;
                    }
                }
            }
            // This branch does not check the window context, so the menu is enabled in every
            // window.
            if (e.PropertyType == ADXRibbonControlPropertyType.ADXRibbonControl_Enabled)
            {
                e.Value = true;
            }

        }

        #endregion
    }
}
