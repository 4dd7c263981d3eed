/*
 * Wraps an Outlook compose inspector that serves as a desktop mail-merge template. Initialization
 * waits until a validation region, a dashboard region and at least one of the two available-fields
 * region types are registered. Failed attempts are retried from a background thread. Once ready,
 * CollectFieldsAndHyperlinks scans the subject and body for template fields and hyperlinks. The
 * body comes either from an imported HTML file or from the Word editor. GETRECIPIENTS builds the
 * filtered recipient list from Outlook recipients or from the validation region, and
 * CustomizeEmail_Handler resolves fields and inserts tracking markup for each recipient.
 */
using AddinExpress.MSO;
using TorneLin;
using RenvaZo.Objects;
using PrivoRia.Objects;
using PrivoRia.Regions;
using DevExpress.XtraEditors;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Marshal = System.Runtime.InteropServices.Marshal;
using Task = System.Threading.Tasks.Task;

namespace PrivoRia
{
    /// <summary>
    /// Compose wrapper flagged as desktop mail merge; the regions, field sets and body parser
    /// stored here are shared by initialization, field collection, recipient gathering and
    /// per-recipient customization.
    /// </summary>
    internal class DesktopMailMergeTemplateWrapper : MailItemWrapperCompose
    {
        #region Logging

        static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.DesktopMailMergeTemplateWrapper");

        #endregion




        #region Fields & Properties

        /// <summary>
        /// Set to true by ReadHtmlBody when an imported file was read. CollectFieldsAndHyperlinks
        /// resets it to false unless imported HTML is present.
        /// </summary>
        public bool IsImportedHtml { get; private set; }
        /// <summary>
        /// Checks AvailableFieldsRegion first, so AvailableFieldsRegion2 is consulted only when the
        /// first is null; with neither region set the answer is false.
        /// </summary>
        public bool IsCsv
        {
            get
            {
                if (AvailableFieldsRegion != null)
                    return AvailableFieldsRegion.MailMergeRecipientMode ==
                           PrivoRia.Regions.CloudMailMergeRegion.MailMergeRecipientModes.CSVRecipients;
                if (AvailableFieldsRegion2 != null)
                    return AvailableFieldsRegion2.MailMergeRecipientMode ==
                           PrivoRia.Regions.CloudMailMergeRegion.MailMergeRecipientModes.CSVRecipients;
                return false;
            }
        }
        public event EventHandler<EventArgs> TemplateWrapperInitialized;
        private AddinModule addinModule;
        /// <summary>
        /// Counts failed InitializeMore calls so that only a limited number of delayed retries are
        /// scheduled.
        /// </summary>
        private int initializationAttemptCount = 0;
        /// <summary>
        /// Holds the pending retry thread; a newer failed attempt aborts it if it is still alive,
        /// so only one retry is pending at a time.
        /// </summary>
        System.Threading.Thread waitThread;
        /// <summary>
        /// Starts as MailMergeRecipient.AvailableFieldNames and is replaced by the field list of an
        /// imported CSV; used whenever subject or body fields are parsed.
        /// </summary>
        public List<string> AvailableFieldNames { get; set; }
        /// <summary>
        /// Starts empty and is rebuilt by CollectFieldsAndHyperlinks; CustomizeEmail_Handler uses
        /// it to resolve body fields per recipient.
        /// </summary>
        public RenvaZo.Objects.CMSFTemplateFields SFTemplateFieldsInBody { get; private set; }
        /// <summary>
        /// Starts empty, is rebuilt by CollectFieldsAndHyperlinks, and Item_Send adds any fields
        /// whose source names are not yet present.
        /// </summary>
        public RenvaZo.Objects.CMSFTemplateFields SFTemplateFieldsInSubject { get; private set; }
        internal DesktopMailMergeRegion AvailableFieldsRegion { get; private set; }
        internal DesktopMailMergeRegion2 AvailableFieldsRegion2 { get; private set; }
        public List<string> HyperlinkList { get; private set; }
        public HtmlBodyDataObject BodyUpdater { get; private set; }
        public bool DesktopMailMergeRegionInitialized { get; set; } = false;
        internal DesktopMailMergeValidationStatus ValidationStatus { get; set; }
        /// <summary>
        /// Redemption view of the same mail item, taken in the constructor; GETRECIPIENTS reads its
        /// recipient collection.
        /// </summary>
        public Redemption.RDOMail RDOMail { get; private set; }

        #endregion


        /// <summary>
        /// With an imported file name set, reads the whole file, caches it in ImportedHtml and
        /// marks the body as imported; if the file does not exist, it returns null and changes
        /// nothing. Without a file name it returns the mail item's current HTMLBody.
        /// </summary>
        private string ReadHtmlBody()
        {
            string htmlBody = null;
            if (!string.IsNullOrEmpty(ImportedHtmlFileName))
            {
                if (File.Exists(ImportedHtmlFileName))
                {
                    using (StreamReader sr = new StreamReader(ImportedHtmlFileName))
                    {
                        string htmlBodyLocal = sr.ReadToEnd();
                        ImportedHtml = htmlBodyLocal;
                        htmlBody = htmlBodyLocal;
                        IsImportedHtml = true;
                    }
                }
            }
            else
            {
                htmlBody = ((MailItem)this.Item).HTMLBody;
                IsImportedHtml = false;
            }
            return htmlBody;
        }

        #region Initialization

        /// <summary>
        /// Starts not validated with empty subject and body field sets, and uses the default
        /// recipient field names until a CSV supplies others.
        /// </summary>
        public DesktopMailMergeTemplateWrapper(Inspector inspector) : base(inspector)
        {
            this.IsDesktopMailMerge = true;
            this.addinModule = AddinModule.CurrentInstance;
            this.ValidationStatus = DesktopMailMergeValidationStatus.NotValidated;
            this.SFTemplateFieldsInBody = CmOlBodyTemplateFields.Empty;
            this.SFTemplateFieldsInSubject = CMSFTemplateFields.Empty;
            this.AvailableFieldNames = MailMergeRecipient.AvailableFieldNames;
            this.RDOMail = addinModule.RedemptionSession.GetRDOObjectFromOutlookObject(Item) as RDOMail;
        }

        /// <summary>
        /// Indicates whether this object has been initialized, or not
        /// </summary>
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Returns true at once after a successful initialization. Returns false without counting
        /// an attempt while any required region is missing. Called from ValidationRegionReady,
        /// AvailableFieldsRegionReady and SetDashboardRegion, so whichever region arrives last
        /// triggers the real work.
        /// </summary>
        internal bool AttemptToInitialize()
        {
            if (this.IsInitialized) return true;
            if ((this.ValidationRegion == null) || ((this.AvailableFieldsRegion == null) && (this.AvailableFieldsRegion2 == null)) || (this.DashboardRegion == null))
                return false;
            using (Log.DebugCall())
            {
                this.IsInitialized = this.InitializeMore();
                if (!this.IsInitialized)
                {
                    // Post-increment: the counts 0, 1 and 2 each schedule a retry, so after the
                    // fourth failure the count is 3 and only a log line is written.
                    if (initializationAttemptCount++ < 3)
                    {
                        if (waitThread?.IsAlive == true)
                            waitThread.Abort();
                        // The retry thread sleeps 500 ms, asks the add-in module to send message
                        // 1138, then clears its own reference.
                        waitThread = new System.Threading.Thread(() =>
                        {
                            //Wait half a second...
                            System.Threading.Thread.Sleep(500);
                            Log.Verbose("Sending WM_GetWordEditorAttempt");
                            this.addinModule.SendMessage(1138);
                            waitThread = null;
                        });
                        waitThread.Start();
                    }
                    else
                        Log.Debug("initializationAttemptCount==3");
                    return false;
                }
                Log.Debug("InitializeMore succeeded");
                // The following steps run only once, after InitializeMore succeeds: tracking
                // toggles take their mail-merge defaults from settings before event handlers are
                // attached.
                this.IsInlineResponse = false;
                this.TrackEmailPressed = InspectorWrapper.settings.TrackEmailByDefaultMM;
                this.TrackHyperlinksPressed = InspectorWrapper.settings.TrackHyperlinksByDefaultMM;
                this.InitializeEventHandlers();
                // A failure while reading BodyFormat is logged and swallowed, so initialization
                // still completes.
                try
                {
                    if (!this.Closing && this.Item != null)
                        this.BodyFormat = this.Item.BodyFormat;
                    else
                        Log.Warn("Unexpected - Item is null or Closing");
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
                this.UpdateControlStates();
                this.DashboardRegionForm?.DashboardHelper.WebBrowserParentToggleEnable(visible: true);
                // Gives each present region a back reference to this wrapper.
                if (AvailableFieldsRegion != null)
                    AvailableFieldsRegion.InspWrapper = this;
                if (AvailableFieldsRegion2 != null)
                    AvailableFieldsRegion2.InspWrapper = this;
                // Subscribers are notified before the item is saved and Activated is set.
                TemplateWrapperInitialized?.Invoke(this, new EventArgs());
                this.Item.Save();
                Activated = true;
                return true;
            }
        }

        /// <summary>
        /// Sets the specified <see cref="DesktopMailMergeValidationRegion"/> that will be managed by this object
        /// </summary>
        /// <param name="validationRegion">A mail merge validation region object</param>
        internal override void SetValidationRegion(DesktopMailMergeValidationRegion validationRegion)
        {
            // Ignored once initialized. Unsubscribing before subscribing keeps repeated calls from
            // attaching the CSV handler twice.
            if (this.IsInitialized) return;
            base.SetValidationRegion(validationRegion);
            this.ValidationRegion.CSVImported -= ValidationRegion_CSVImported;
            this.ValidationRegion.CSVImported += ValidationRegion_CSVImported;
        }

        internal void ValidationRegionReady()
        {
            this.AttemptToInitialize();
        }

        /// <summary>
        /// Sets the specified <see cref="DesktopMailMergeRegion"/> that will be managed by this object
        /// </summary>
        /// <param name="availableFieldsRegion"></param>
        internal void SetAvailableFieldsRegion(DesktopMailMergeRegion availableFieldsRegion)
        {
            // Only stores the region; initialization is attempted separately through
            // AvailableFieldsRegionReady.
            if (this.IsInitialized) return;
            this.AvailableFieldsRegion = availableFieldsRegion;
        }

        internal void SetAvailableFieldsRegion(DesktopMailMergeRegion2 availableFieldsRegion)
        {
            if (IsInitialized)
                return;
            AvailableFieldsRegion2 = availableFieldsRegion;
        }

        internal void AvailableFieldsRegionReady()
        {
            this.AttemptToInitialize();
        }

        /// <summary>
        /// Sets the specified <see cref="DashboardInspectorRegion"/> that will be managed by this object
        /// </summary>
        /// <param name="dashboardRegion"></param>
        internal override void SetDashboardRegion(DashboardInspectorRegion dashboardRegion)
        {
            // Unlike the other setters, this one also attempts initialization immediately.
            if (this.IsInitialized) return;
            base.SetDashboardRegion(dashboardRegion);
            this.AttemptToInitialize();
        }


        /// <summary>
        /// A CSV import replaces the known field names, so subject and body are rescanned against
        /// the new names.
        /// </summary>
        private void ValidationRegion_CSVImported(object sender, ImportCSVEventArgs e)
        {
            this.AvailableFieldNames = e.AvailableFields;
            this.CollectFieldsAndHyperlinks();
        }

        /// <summary>
        /// Rebuilds the subject fields, the body fields, BodyUpdater and HyperlinkList. With
        /// imported HTML, the body is reread from the file when a file name is set, or taken from
        /// the cached ImportedHtml otherwise. It is then parsed, and fields are read from the
        /// modified HTML. Without imported HTML, fields and links are read from the Word editor
        /// document.
        /// </summary>
        internal void CollectFieldsAndHyperlinks()
        {
            using (Log.DebugCall())
            {
                this.SFTemplateFieldsInSubject = new CMSFTemplateFields(((MailItem)this.Item).Subject, this.AvailableFieldNames, true);
                // Taken on both paths and released at the end of the method.
                var item = ((Inspector)this.Inspector).WordEditor as Microsoft.Office.Interop.Word.Document;
                this.IsImportedHtml = false;
                var settings = AddinModule.CurrentInstance.Settings;
                if (!string.IsNullOrEmpty(this.ImportedHtml))
                {
                    if (!string.IsNullOrEmpty(this.ImportedHtmlFileName))
                    {
                        string htmlBodyLocal;
                        this.BodyUpdater = RedemptionUtils.ParseHtmlBody2(htmlBodyLocal = this.ReadHtmlBody(), settings.PrivoRiaBaseURL);
                    }
                    else
                        this.BodyUpdater = RedemptionUtils.ParseHtmlBody2(this.ImportedHtml, settings.PrivoRiaBaseURL);
                    this.IsImportedHtml = true;
                    this.SFTemplateFieldsInBody = new CMSFTemplateFields(this.BodyUpdater.ModifiedHtmlBody, this.AvailableFieldNames, false);
                    this.HyperlinkList = this.BodyUpdater.Hyperlinks;
                }
                else
                {
                    this.BodyUpdater = new HtmlBodyDataObject(((MailItem)this.Item).HTMLBody, AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL);
                    this.IsImportedHtml = false;
                    this.SFTemplateFieldsInBody = new CmOlBodyTemplateFields(item, this.AvailableFieldNames);
                    this.HyperlinkList = OutlookUtility.GetHyperlinksFromInspectorUsingWord(item);
                }
                // Logs the links joined with trailing semicolons; for example, links a and b log
                // as "a;b;".
                if (this.HyperlinkList != null && this.HyperlinkList.Count > 0)
                {
                    string str = "";
                    foreach (string hyperlink in this.HyperlinkList)
                        str = str + hyperlink + ";";
                    Log.Debug("hyperlinks: " + str);
                }
                else
                    Log.Debug("no hyperlinks");
                // Releases the Word document COM reference obtained above.
                Marshal.ReleaseComObject(item);
                item = (Microsoft.Office.Interop.Word.Document)null;
            }
        }
        /// <summary>
        /// ReadHtmlBody fills ImportedHtml, so CollectFieldsAndHyperlinks takes the imported branch
        /// and reads the file again through the same file name.
        /// </summary>
        internal void HTMLImported(string importedHTMLFile)
        {
            ImportedHtmlFileName = importedHTMLFile;
            ReadHtmlBody();
            CollectFieldsAndHyperlinks();
        }

        /// <summary>
        /// Reparses the current subject at send time and adds only fields whose SourceFieldName is
        /// not already known. Subject edits made after the last scan are therefore still resolved.
        /// Cancel is never set, so sending proceeds.
        /// </summary>
        protected override void Item_Send(ref bool Cancel)
        {
            var subject = this.Item.Subject;
            CMSFTemplateFields subjectFields = null;
            if (!string.IsNullOrEmpty(subject))
                subjectFields = new CMSFTemplateFields(subject, this.AvailableFieldNames, false);
            if (subjectFields != null)
            {
                foreach (var aSubjectField in subjectFields)
                {
                    var existingField = this.SFTemplateFieldsInSubject.SingleOrDefault(fields => fields.SourceFieldName == aSubjectField.SourceFieldName);
                    if (existingField == null)
                        this.SFTemplateFieldsInSubject.Add(aSubjectField);
                }
            }
        }

        /// <summary>
        /// Returns the valid recipients, or null with errorMessage set. The error cases are: no
        /// Outlook recipients, a processor failure, no list at all, no valid recipients, or a
        /// missing first recipient in aggregate mode.
        /// </summary>
        internal MailMergeRecipients GETRECIPIENTS(out MailMergeRecipient firstRecipientParam, out RecipientProcessor recipientProcessor, out string errorMessage)
        {
            using (Log.VerboseCall())
            {
                List<MailMergeRecipient> MM_recipients_list = null;
                firstRecipientParam = null;
                recipientProcessor = null;
                if (this.AvailableFieldsRegion2 == null && this.AvailableFieldsRegion == null)
                    Log.Fatal("this.AvailableFieldsRegion2 == null && this.AvailableFieldsRegion == null");
                // Defaults to Outlook recipients; when both regions exist, AvailableFieldsRegion2
                // decides because it is checked last, the reverse of IsCsv.
                var mode = PrivoRia.Regions.CloudMailMergeRegion.MailMergeRecipientModes.OutlookRecipients;
                if (this.AvailableFieldsRegion != null)
                    mode = this.AvailableFieldsRegion.MailMergeRecipientMode;
                if (this.AvailableFieldsRegion2 != null)
                    mode = this.AvailableFieldsRegion2.MailMergeRecipientMode;
                if (mode == PrivoRia.Regions.CloudMailMergeRegion.MailMergeRecipientModes.OutlookRecipients)
                {
                    if (this.RDOMail.Recipients.Count == 0)
                    {
                        errorMessage = "No recipients provided.\nA fatal error occurred. Please contact technical support.";
                        Log.Error(errorMessage);
                        return null;
                    }
                    // Options come from the ribbon toggle states. ProcessSelectedRecipients
                    // reports failure by returning an Exception object rather than throwing.
                    recipientProcessor = new RecipientProcessor(this.RDOMail.Recipients, this.UseAggregateRecipients,
                        expandDDGs: this.EnableDDGProcessingPressed, getFullDDGContactDetails: this.EnableFullDDGContactDetailsRetrievalPressed, useWindowsAuth: this.UseWindowsCredentialsPressed, expandDGsForMemberCountOnly: false, isDesktopMailMerge: true);
                    object resultOrError = recipientProcessor.ProcessSelectedRecipients();
                    if (resultOrError is System.Exception)
                    {
                        errorMessage = ((System.Exception)resultOrError).Message;
                        Log.Error(errorMessage);
                        return null;
                    }
                    MM_recipients_list = recipientProcessor.GetMembers();
                    // In Outlook mode the expanded list is also pushed to the validation region,
                    // so its mode matches the recipients being sent.
                    this.ValidationRegion.SERVICE_SetMailMergeMode(RenvaZo.Objects.MailMergeSender.MailMergeModes.Outlook, new MailMergeRecipients(MM_recipients_list));
                }
                else
                    MM_recipients_list = this.ValidationRegion.GETRECIPIENTS();
                if (MM_recipients_list == null)
                {
                    errorMessage = "No recipients found.\nA fatal error occurred. Please contact technical support.";
                    Log.Error(errorMessage);
                    return null;
                }
                // Keeps only recipients that no validation error references. For example, with 10
                // recipients of which 2 have errors, 8 are returned and the log reads "8 out of
                // 10".
                MailMergeRecipients TheRecipients = new MailMergeRecipients((List<MailMergeRecipient>)null);
                for (int i = 0; i < MM_recipients_list.Count; i++)
                {
                    ValidationError error = null;
                    foreach (ValidationError validationError in this.ValidationRegion.ValidationErrors)
                    {
                        if (validationError.Recipient != null && validationError.Recipient == MM_recipients_list[i])
                        {
                            error = validationError;
                            break;
                        }
                    }
                    if (error == null)
                        TheRecipients.Add(MM_recipients_list[i]);
                }
                if (TheRecipients.Count == 0)
                {
                    errorMessage = "No valid recipients found.\nA fatal error occurred. Please contact technical support.";
                    Log.Error(errorMessage);
                    return null;
                }
                // In aggregate mode, a first recipient must be obtainable from the filtered list,
                // otherwise the whole call fails.
                if (this.UseAggregateRecipients)
                {
                    firstRecipientParam = RecipientProcessor.GetFirstRecipient(TheRecipients);
                    if (firstRecipientParam == null)
                    {
                        Log.Error("The first recipient not found.");
                        errorMessage = "A fatal error occurred. Please contact technical support.";
                        return null;
                    }
                }
                Log.InfoFormat("{0} out of {1} mail merge recipients are valid", (object)TheRecipients.Count, (object)MM_recipients_list?.Count);
                errorMessage = (string)null;
                return TheRecipients;
            }
        }

        /// <summary>
        /// Called once per recipient. It always starts from OriginalHtmlBody, so substitutions for
        /// one recipient never carry into the next. CSV placeholders are resolved before template
        /// fields, first in the body and then in the subject. After that come tracking pixel, link
        /// rewriting, social reactions, events and read-time image, each applied to the previous
        /// ModifiedHtmlBody.
        /// </summary>
        internal void CustomizeEmail_Handler(object sender, CustomizeEmailEventArgs e)
        {
            using (Log.DebugCall())
            {
                Log.Debug("Resolving body fields");
                string htmlBody = e.HtmlBodyUpdater.OriginalHtmlBody;
                // Exact string match: the short charset meta is swapped for the http-equiv form
                // only when it appears exactly as written.
                if (this.IsImportedFromServer)
                    htmlBody = htmlBody.Replace("<title></title><meta charset=\"UTF-8\">",
                        "<title></title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
                if (ValidationRegion.MailMergeMode == RenvaZo.Objects.MailMergeSender.MailMergeModes.CSV)
                    htmlBody = ValidationRegion.ResolveCsvFieldsForRecipient(htmlBody, e.Recipient);
                htmlBody = SFTemplateFieldsInBody.ResolveFieldsForRecipient(htmlBody, e.Recipient);
                e.HtmlBodyUpdater.ModifiedHtmlBody = htmlBody;
                Log.Debug("Resolving subject fields");
                string subject = e.SubjectUpdated;
                if (ValidationRegion.MailMergeMode == RenvaZo.Objects.MailMergeSender.MailMergeModes.CSV)
                    subject = ValidationRegion.ResolveCsvFieldsForRecipient(subject, e.Recipient);
                subject = SFTemplateFieldsInSubject.ResolveFieldsForRecipient(subject, e.Recipient);
                e.SubjectUpdated = subject;
                if (sender is RenvaZo.Objects.MailMergeSender && (sender as RenvaZo.Objects.MailMergeSender).EnableEmailTracking)
                {
                    Log.Debug("Email tracking");
                    // Tracking images matching any of four prefixes are stripped before the new
                    // tag is inserted, so a body that already carries one is not tagged twice.
                    string trackingImageTag = addinModule.Settings.GetEmailTrackingImageTag(e.Recipient.SessionID, e.CustomApiUrl, e.HtmlBodyUpdater.CampaignStatUuid);
                    string html = e.HtmlBodyUpdater.ModifiedHtmlBody;
                    html = CMUtility.RemoveTrackingImageFromHtml(html, addinModule.UrlEmailTrackingImagePrefix(e.ApiUrl));
                    html = CMUtility.RemoveTrackingImageFromHtml(html, addinModule.UrlEmailTrackingImagePrefix(e.CustomApiUrl));
                    html = CMUtility.RemoveTrackingImageFromHtml(html, e.ApiUrl + "api/v1/tracker?cm_session=");
                    html = CMUtility.RemoveTrackingImageFromHtml(html, e.CustomApiUrl + "api/v1/tracker?cm_session=");
                    html = CMUtility.InsertTrackingImageIntoHtml(html, trackingImageTag);
                    e.HtmlBodyUpdater.ModifiedHtmlBody = html;
                }
                if (sender is RenvaZo.Objects.MailMergeSender && (sender as RenvaZo.Objects.MailMergeSender).EnableLinkTracking)  //LINK TRACKING
                {
                    Log.Debug("Link tracking");
                    // An empty or null result leaves the body from the previous step in place.
                    string html = RedemptionUtils.ConvertHtmlLinks2(e.ApiUrl, e.CustomApiUrl, e.HtmlBodyUpdater.ModifiedHtmlBody, e.Recipient.SessionID, e.Recipient.Links, e.IsImportedHtml, campaignStatUuid: e.HtmlBodyUpdater.CampaignStatUuid, htmlBodyDataObject: e.HtmlBodyUpdater);
                    if (!string.IsNullOrEmpty(html))
                        e.HtmlBodyUpdater.ModifiedHtmlBody = html;
                }
                if (e.HtmlBodyUpdater.SocialReactionsReceived != null && e.HtmlBodyUpdater.SocialReactionsReceived.Count > 0)
                {
                    Log.Debug("update social reactions");
                    string errorMessage;
                    RedemptionUtils.UpdateSocialReactions(e.HtmlBodyUpdater, out errorMessage);
                    // When both social reactions and events report errors, the later message
                    // overwrites the earlier one in e.ErrorMessage.
                    if (errorMessage != null)
                        e.ErrorMessage = errorMessage;
                }
                if (e.HtmlBodyUpdater.EventsReceived != null && e.HtmlBodyUpdater.EventsReceived.Count > 0)
                {
                    Log.Debug("update events");
                    var settings = AddinModule.CurrentInstance.Settings;
                    string errorMessage;
                    RedemptionUtils.UpdateEvents(e.HtmlBodyUpdater, settings.PrivoRiaBaseURL, out errorMessage);
                    if (errorMessage != null)
                        e.ErrorMessage = errorMessage;
                }
                if (e.HtmlBodyUpdater.CampaignStatReadtimeEnable)
                {
                    Log.Debug("ReadTime_Enable");
                    string trackingImageTag = InspectorWrapper.settings.GetReadTimeImageTag(e.CustomApiUrl, e.Recipient.SessionID, e.HtmlBodyUpdater.CampaignStatUuid);
                    string html = e.HtmlBodyUpdater.ModifiedHtmlBody;
                    // The existing read-time image for the custom API prefix is removed before the
                    // new tag is inserted.
                    html = CMUtility.RemoveTrackingImageFromHtml(e.HtmlBodyUpdater.ModifiedHtmlBody, addinModule.UrlReadTimeImagePrefix( e.CustomApiUrl));
                    html = CMUtility.RemoveTrackingImageFromHtml(html, addinModule.UrlReadTimeImagePrefix(e.CustomApiUrl));
                    html = CMUtility.InsertTrackingImageIntoHtml(html, trackingImageTag);
                    e.HtmlBodyUpdater.ModifiedHtmlBody = html;
                }
            }
        }

        #endregion
        #region Ribbon Item Handlers

        /// <summary>
        /// The "as" cast yields null when the region found is of another type.
        /// </summary>
        DesktopMailMergeRegion GetDesktopMailMergeRegion()
        {
            using (Log.VerboseCall())
            {
                return this.GetMailMergeRegion(this.addinModule.adxDmmInspectorRegionItem, true) as DesktopMailMergeRegion;
            }
        }

        /// <summary>
        /// Makes the shared cloud mail-merge logic in the base class operate on the desktop region.
        /// </summary>
        protected override CloudMailMergeRegion GetCloudMailMergeRegion()
        {
            using (Log.VerboseCall())
            {
                return this.GetDesktopMailMergeRegion();
            }
        }

        /// <summary>
        /// Acts only when the ribbon control's context belongs to this wrapper's inspector; the
        /// context COM object is released before that check decides anything.
        /// </summary>
        protected override void adxRBInspectorComposeMMImportHTML_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var ctx = control.Context;
            bool matches = DoesInspectorContextMatch(ctx);
            if (ctx != null)
                    Marshal.ReleaseComObject(ctx);

            ctx = null;
            if (!matches) return;
            this.OnImportHTMLClicked();
            if (this.AvailableFieldsRegion != null)
                this.AvailableFieldsRegion.ImportHTML();
            if (this.AvailableFieldsRegion2 != null)
                this.AvailableFieldsRegion2.ImportHTML();
        }
        /// <summary>
        /// Same context check as the HTML import handler, then CSV import is forwarded to whichever
        /// available-fields regions are set.
        /// </summary>
        protected override void adxRBInspectorComposeUploadCSV_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var ctx = control.Context;
            bool matches = DoesInspectorContextMatch(ctx);
            if (ctx != null)
                    Marshal.ReleaseComObject(ctx);

            ctx = null;
            if (!matches) return;
            this.OnUploadCSVClicked();
            if (this.AvailableFieldsRegion != null)
                this.AvailableFieldsRegion.ImportCSV();
            if (this.AvailableFieldsRegion2 != null)
                this.AvailableFieldsRegion2.ImportCSV();
        }
        /// <summary>
        /// After the context check, preview is delegated to the base implementation.
        /// </summary>
        protected override void adxRBInspectorComposeMMPreviewMailMerge_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var ctx = control.Context;
            bool matches = DoesInspectorContextMatch(ctx);
            if (ctx != null)
                    Marshal.ReleaseComObject(ctx);

            ctx = null;
            if (!matches) return;
            base.adxRBInspectorComposeMMPreviewMailMerge_OnClick(sender, control, pressed);
        }
        #endregion
    }
}
