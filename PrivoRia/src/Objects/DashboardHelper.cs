/*
 * Drives one sidebar browser. It builds backend URLs, navigates with the stored session cookie as
 * a request header, and classifies each completed top-level page by path. Then it acts on the
 * type: finishing sign-in, detecting an ended session, reading the Salesforce flag, raising
 * template events, or handling the add-to-Salesforce form. Click handlers on page buttons and a
 * template watcher are re-hooked on a timer. Cookie, user info and account status live on
 * AddinModule.CurrentInstance; loadPending and the failed-to-load timer decide when the error
 * panel shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TorneLin;
using Outlook = Microsoft.Office.Interop.Outlook;
using Timer = System.Windows.Forms.Timer;

namespace PrivoRia.Objects
{
    /// <summary>
    /// Controller of a sidebar WebBrowser (explorer or inspector region): navigates it to the
    /// backend's pages under CMSettings.PrivoRiaBaseURL with the session cookie, tracks which page
    /// is shown, records sign-in and sign-out on AddinModule, and turns clicks on the page into
    /// events for the wrappers.
    ///
    /// Backend pages (relative to PrivoRiaBaseURL):
    ///   dashboard                          dashboard (AddinModule.DashboardURL)
    ///   auth/index                         sign-in page
    ///   outlook_login_complete             sign-in completed; the session cookie is readable from
    ///                                      document.cookie, optional query account_status=active|inactive
    ///   salesforce/templates               Salesforce templates (?email= or ?template_id=)
    ///   templates/sidebar                  PrivoRia e-mail templates (?email= or ?template_id=)
    ///   templates/new, templates/{id}/edit new / edit template pages
    ///   salesforce/contacts_leads          contacts and leads of an item's addresses (?mode=&amp;email[]=)
    ///   dashboard/add-email/new            add-to-Salesforce form (built by AddToSalesforceHelper)
    ///   dashboard/add-email...             the form's result page
    ///
    /// Element ids the pages carry:
    ///   insert-email-template (button)      -> InsertEmailTemplateClicked
    ///   insert-salesforce-template (button) -> InsertSalesforceTemplateClicked
    ///   salesforce-quick-add (button)       -> SalesforceQuickAddClicked; the explorer's handler files
    ///                                          the item through QuickAddToSalesforce
    ///   salesforce-add-email (button)       -> opens the add-to-Salesforce form for the item
    ///   email-template-body (data-id)       -> TemplateID of the template shown
    ///   email-content (div)                 -> SFTemplateReceived when it receives a template
    ///   quick_add_sobjects (input)          -> GetSObjects()
    ///   sf_signed_in (input, "true"/"false")-> sfSignedIn (dashboard page)
    ///   template_subject, template_body     -> filled by UpdateTemplate (new / edit template pages)
    /// </summary>
    public class DashboardHelper
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.DashboardHelper");

        #region Page paths and element ids

        /// <summary>
        /// Paths are relative to BaseUrl. GetPageType compares them with a lower-cased path that
        /// has no leading or trailing slash, so they must keep that form.
        /// </summary>
        private const string PathDashboard = "dashboard";
        private const string PathSignIn = "auth/index";
        private const string PathSignInComplete = "outlook_login_complete";
        /// <summary>
        /// Unlike the other paths, IsSignInCompleteUrl matches this one anywhere in the address,
        /// not as an exact path.
        /// </summary>
        private const string PathAzureSignInComplete = "azure_login_complete";
        private const string PathSalesforceTemplates = "salesforce/templates";
        private const string PathEmailTemplates = "templates/sidebar";
        private const string PathNewTemplate = "templates/new";
        private const string PathContactsLeads = "salesforce/contacts_leads";
        /// <summary>
        /// GetPageType treats this path plus "/new" as the form itself, and the bare path or any
        /// other path under it as the form's result page.
        /// </summary>
        private const string PathAddEmail = "dashboard/add-email";

        private const string IdInsertEmailTemplate = "insert-email-template";
        private const string IdInsertSalesforceTemplate = "insert-salesforce-template";
        private const string IdSalesforceQuickAdd = "salesforce-quick-add";
        private const string IdSalesforceAddEmail = "salesforce-add-email";
        private const string IdEmailTemplateBody = "email-template-body";
        private const string IdEmailContent = "email-content";
        private const string IdQuickAddSObjects = "quick_add_sobjects";
        private const string IdSfSignedIn = "sf_signed_in";
        private const string IdTemplateSubject = "template_subject";
        private const string IdTemplateBody = "template_body";

        /// <summary>
        /// Only these ids receive the Click handler, and PageElement_Click switches on the same
        /// ids, so an id added here also needs a case there.
        /// </summary>
        private static readonly string[] ClickableElementIds =
        {
            IdInsertEmailTemplate, IdInsertSalesforceTemplate, IdSalesforceQuickAdd, IdSalesforceAddEmail
        };

        #endregion

        #region Types, delegates and events

        /// <summary>
        /// Sent on every URL as container=explorer or container=inspector, so the backend knows
        /// which region is asking.
        /// </summary>
        public enum ContainerTypes
        {
            ExplorerRegion,
            InspectorRegion
        }

        /// <summary>
        /// None only appears before the first completed page or for a null URL; OtherPage covers
        /// addresses outside BaseUrl and unknown paths.
        /// </summary>
        public enum CMPageTypes
        {
            None,
            DashboardPage,
            SignInPage,
            SalesforceTemplatesPage,
            EmailTemplatesPage,
            NewTemplatePage,
            EditTemplatePage,
            ContactsLeadsPage,
            AddToSalesforcePage,
            AddToSalesforceResultPage,
            OtherPage
        }

        /// <summary>
        /// The status passed is the one before the change; the new one is read from AddinModule.
        /// </summary>
        public delegate void AccountStatusChangedEventHandler(CMAccountStatus originalStatus);
        public delegate void PageLoadedEventHandler(CMPageTypes pageType);
        public delegate void SFTemplateReceivedEventHandler();

        /// <summary>Raised with the status before the change, after AddinModule.AccountStatus changed.</summary>
        public event AccountStatusChangedEventHandler AccountStatusChanged;
        /// <summary>Raised after each top-level page completed, once PageType is set.</summary>
        public event PageLoadedEventHandler PageLoaded;
        /// <summary>
        /// Raised when the Salesforce template container holds new non-blank content, or already
        /// holds some when first watched.
        /// </summary>
        public event SFTemplateReceivedEventHandler SFTemplateReceived;
        public event EventHandler EditTemplatePageLoaded;
        public event EventHandler NewTemplatePageLoaded;
        public event EventHandler InsertEmailTemplateClicked;
        public event EventHandler InsertSalesforceTemplateClicked;
        public event EventHandler SalesforceQuickAddClicked;

        #endregion

        /// <summary>
        /// The panels, picture and timers belong to the hosting region; this class only shows,
        /// hides and starts or stops them.
        /// </summary>
        private readonly ContainerTypes containerType;
        private readonly Panel panelGetStarted;
        private readonly PictureBox picBoxLoading;
        private readonly Timer timerReAttachHtmlElementsEventHandlers;
        private readonly Timer timerFailedToLoad;
        private readonly Panel panelErrorMessage;

        // Clickable page elements with our Click handler, by id; page scripts may replace them, so
        // the re-attach timer compares them with the current document's.
        private readonly Dictionary<string, HtmlElement> attachedElements = new Dictionary<string, HtmlElement>();
        /// <summary>
        /// Exists only while a Salesforce templates page is shown; every detach disposes it and
        /// sets it back to null.
        /// </summary>
        private HtmlElementWrapper templateContentWatcher;

        // Item whose contacts/leads page is shown (EntryID, never the COM object: callers release
        // their item right after the Load... call).
        private string contactsItemEntryID;
        /// <summary>
        /// "compose", "read" or "appointment". Together with contactsItemEntryID it lets the
        /// compose reload be skipped and keeps GetContactsMailItem away from appointments.
        /// </summary>
        private string contactsItemMode;

        /// <summary>
        /// True from Navigate until the page completes or the failed-to-load timer fires. While
        /// set, re-attach ticks do nothing, and a non-forced dashboard request still navigates.
        /// </summary>
        private bool loadPending;

        public DashboardHelper(WebBrowser webBrowserDashboard, ContainerTypes containerType, Panel panelGetStarted, PictureBox picBoxLoading,
            Timer timerReAttachHtmlElementsEventHandlers, Timer timerFailedToLoad, Panel panelErrorMessage)
        {
            using (Log.DebugCall())
            {
                // The constructor only stores references; the browser and timer events must be
                // wired to the public handler methods by the owner.
                this.webBrowserDashboard = webBrowserDashboard;
                this.containerType = containerType;
                this.panelGetStarted = panelGetStarted;
                this.picBoxLoading = picBoxLoading;
                this.timerReAttachHtmlElementsEventHandlers = timerReAttachHtmlElementsEventHandlers;
                this.timerFailedToLoad = timerFailedToLoad;
                this.panelErrorMessage = panelErrorMessage;

                PageType = CMPageTypes.None;
                // Gives AddToSalesforceHelper an empty helper from the start; OnPageCompleted and
                // FinishAddToSalesforce dereference it without a null check.
                ResetAddToSalesforceHelper();
            }
        }

        #region Properties

        public WebBrowser webBrowserDashboard { get; private set; }

        /// <summary>"true"/"false": whether the signed-in user has Salesforce connected; null until known.</summary>
        public string sfSignedIn { get; private set; }

        public CMPageTypes PageType { get; private set; }

        /// <summary>
        /// Set by the template navigations and read when building the templates query and the
        /// compose contacts query.
        /// </summary>
        public bool IsCloudMailMerge { get; set; }

        /// <summary>Id of the template the page showed when an insert button was clicked.</summary>
        public string TemplateID { get; private set; }

        internal AddToSalesforceHelper AddToSalesforceHelper { get; private set; }

        /// <summary>Last URL this helper asked the browser to load.</summary>
        internal string RequestedUrl { get; private set; }

        /// <summary>
        /// Read on every use, so a changed URL on AddinModule applies to the next request. BuildUrl
        /// appends paths with no separator, so this value is expected to end in a slash.
        /// </summary>
        private static string BaseUrl
        {
            get { return AddinModule.CurrentInstance.PrivoRiaURL; }
        }

        /// <summary>
        /// Needs both a cookie and an Active or InActive status; any other status counts as signed
        /// out even while a cookie is still stored.
        /// </summary>
        private static bool IsSignedIn
        {
            get
            {
                CMAccountStatus status = AddinModule.CurrentInstance.AccountStatus;
                return !string.IsNullOrEmpty(AddinModule.CurrentInstance.Cookie) &&
                       (status == CMAccountStatus.Active || status == CMAccountStatus.InActive);
            }
        }

        #endregion

        #region Navigation

        /// <param name="forceReload">false leaves an already shown dashboard as it is.</param>
        public void NavigateToDashboardPage(bool forceReload = true)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Skips only when the call is not forced, the dashboard is the last completed
                    // page, and no other load is pending. A pending load may bring a different
                    // page, so the dashboard is requested again.
                    if (!forceReload && PageType == CMPageTypes.DashboardPage && !loadPending)
                    {
                        Log.Verbose("Dashboard already shown - leaving");
                        return;
                    }

                    // A null query yields a URL carrying only the container parameter.
                    Navigate(BuildUrl(PathDashboard, null));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        public void NavigateToSignInPage()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    Navigate(BuildUrl(PathSignIn, null));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <param name="emailOrTemplateId">The recipient to list templates for, or (no "@") the id of a template to show.</param>
        public void NavigateToSFTemplatesPage(string emailOrTemplateId, bool hasSalesforceUser, bool isCloudMailMerge) =>
            NavigateToTemplatesPage(PathSalesforceTemplates, emailOrTemplateId, hasSalesforceUser, isCloudMailMerge);

        /// <summary>Back to the e-mail templates page showing the given template (after an insert).</summary>
        public void NavigateToEmailTemplatesPage(string templateId) =>
            NavigateToEmailTemplatesPage(templateId, AddinModule.CurrentInstance.SalesForceUserInfo != null, IsCloudMailMerge);

        /// <summary>
        /// Reached through the one-argument overload as well, which fills in the Salesforce flag
        /// and the mail-merge flag from current state.
        /// </summary>
        public void NavigateToEmailTemplatesPage(string email, bool hasSalesforceUser, bool isCloudMailMerge) =>
            NavigateToTemplatesPage(PathEmailTemplates, email, hasSalesforceUser, isCloudMailMerge);

        private void NavigateToTemplatesPage(string path, string emailOrTemplateId, bool hasSalesforceUser, bool isCloudMailMerge)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Stored before the URL is built, because TemplatesQuery reads the field
                    // rather than a parameter.
                    IsCloudMailMerge = isCloudMailMerge;
                    Navigate(BuildUrl(path, TemplatesQuery(emailOrTemplateId, hasSalesforceUser)));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private List<KeyValuePair<string, string>> TemplatesQuery(string emailOrTemplateId, bool hasSalesforceUser)
        {
            var query = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrEmpty(emailOrTemplateId))
            {
                query.Add(Pair(emailOrTemplateId.Contains("@") ? "email" : "template_id", emailOrTemplateId));
            }
            query.Add(Pair("sf_connected", hasSalesforceUser ? "true" : "false"));
            query.Add(Pair("mail_merge", IsCloudMailMerge ? "true" : "false"));
            return query;
        }

        /// <param name="resolveRecipients">true resolves typed recipients first (full compose window); false
        /// reads them as they are (inline responses, where resolving would disturb the editor).</param>
        public void LoadSalesForceContactLeadsInSidebarForComposeItem(Outlook.MailItem mailItem, bool resolveRecipients = true)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // A missing item falls back to the dashboard, which is left alone if it is
                    // already shown and settled.
                    if (mailItem == null)
                    {
                        Log.Warn("Null item - showing dashboard");
                        NavigateToDashboardPage(false);
                        return;
                    }

                    if (resolveRecipients)
                    {
                        // The Recipients collection is released in the finally block even if
                        // ResolveAll throws. A false result is only logged, and unresolved
                        // recipients are still read below.
                        Outlook.Recipients recipients = mailItem.Recipients;
                        try
                        {
                            if (!recipients.ResolveAll())
                                Log.Verbose("Not every recipient could be resolved");
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(recipients);
                        }
                    }

                    var addresses = new List<string>();
                    // A null list from the utility counts as no addresses. The order is To, Cc
                    // then Bcc; blanks and duplicates are removed later.
                    addresses.AddRange(OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olTo) ?? new List<string>());
                    addresses.AddRange(OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olCC) ?? new List<string>());
                    addresses.AddRange(OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olBCC) ?? new List<string>());

                    // An unsaved mail may have an empty EntryID. Then no entry_id is sent, and
                    // GetContactsMailItem later declines this page.
                    NavigateToContactsLeadsPage("compose", addresses, mailItem.EntryID);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Reloads the compose item's contacts unless its To/Cc/Bcc lines still equal the ones
        /// given (the lines of the previous load) and its contacts page is already shown.
        /// </summary>
        public void LoadSalesForceContactLeadsInSidebarForComposeItem3(Outlook.MailItem mailItem, string to, string cc, string bcc)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (mailItem == null)
                    {
                        Log.Warn("Null item");
                        return;
                    }

                    // Null and empty compare equal here, so a line that went from null to "" still
                    // counts as unchanged.
                    bool unchanged = (to ?? "") == (mailItem.To ?? "") && (cc ?? "") == (mailItem.CC ?? "") && (bcc ?? "") == (mailItem.BCC ?? "");
                    // All five conditions must hold to skip. A mail with no EntryID, or one whose
                    // page is not the current compose contacts page, always reloads.
                    if (unchanged && PageType == CMPageTypes.ContactsLeadsPage && contactsItemMode == "compose" &&
                        !string.IsNullOrEmpty(mailItem.EntryID) && mailItem.EntryID == contactsItemEntryID)
                    {
                        Log.Verbose("Recipients unchanged and their page is shown - leaving");
                        return;
                    }

                    Log.VerboseFormat("Recipients were To: '{0}'; Cc: '{1}'; Bcc: '{2}'", to, cc, bcc);
                    // Reloads with recipients resolved, since the two-argument call uses the
                    // default of true.
                    LoadSalesForceContactLeadsInSidebarForComposeItem(mailItem);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>Contacts/leads of a received (or sent) mail: its sender and its To and Cc addresses.</summary>
        public void LoadSalesForceContactLeadsInSidebarForReadItem(Outlook.MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (mailItem == null)
                    {
                        Log.Warn("Null item - showing dashboard");
                        NavigateToDashboardPage(false);
                        return;
                    }

                    // The sender comes first and may be null; NavigateToContactsLeadsPage drops
                    // null and address-less entries.
                    var addresses = new List<string> { GetSenderAddress(mailItem) };
                    addresses.AddRange(OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olTo) ?? new List<string>());
                    addresses.AddRange(OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olCC) ?? new List<string>());

                    NavigateToContactsLeadsPage("read", addresses, mailItem.EntryID);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <param name="isEdit">An existing appointment: its EntryID is passed so the page can show what it is linked to.</param>
        public void LoadSalesForceContactLeadsInSidebarForAppointmentComposeItem(Outlook.AppointmentItem appointmentItem, bool isEdit)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (appointmentItem == null)
                    {
                        Log.Warn("Null item - showing dashboard");
                        NavigateToDashboardPage(false);
                        return;
                    }

                    var addresses = new List<string>();
                    Outlook.Recipients recipients = appointmentItem.Recipients;
                    try
                    {
                        // Outlook collections are 1-based, so the index runs from 1 to Count
                        // inclusive.
                        for (int i = 1; i <= recipients.Count; i++)
                        {
                            Outlook.Recipient recipient = recipients[i];
                            Outlook.AddressEntry addressEntry = null;
                            try
                            {
                                if (!recipient.Resolved)
                                {
                                    Log.VerboseFormat("Attendee '{0}' not resolved - skipping", recipient.Name);
                                    // continue still runs the finally block, which releases the
                                    // recipient; addressEntry is still null there, so it is
                                    // skipped.
                                    continue;
                                }

                                addressEntry = recipient.AddressEntry;
                                // One address entry can yield several addresses or none; a null
                                // result adds nothing.
                                List<CMEmailAddress> found = OutlookUtility.GetCMEmailAddressesFromAddressEntry(addressEntry);
                                if (found != null)
                                    addresses.AddRange(found.Select(a => a.EmailAddress));
                            }
                            finally
                            {
                                // Each entry and recipient is released within its iteration, so
                                // COM references do not build up over long attendee lists.
                                if (addressEntry != null) Marshal.ReleaseComObject(addressEntry);
                                Marshal.ReleaseComObject(recipient);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(recipients);
                    }

                    // A new appointment sends no entry_id, so the page does not look for anything
                    // already linked to it.
                    NavigateToContactsLeadsPage("appointment", addresses, isEdit ? appointmentItem.EntryID : null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void NavigateToContactsLeadsPage(string mode, List<string> addresses, string entryId)
        {
            // The signed-in user's own address is no contact; duplicates are sent once.
            string ownAddress = AddinModule.CurrentInstance.CMUserInfo?.data?.email;
            List<string> contacts = addresses
                .Where(a => !string.IsNullOrWhiteSpace(a) && a.Contains("@"))
                .Select(a => a.Trim())
                .Where(a => !string.Equals(a, ownAddress, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // With no contacts left, the dashboard is shown instead of an empty contacts page.
            if (contacts.Count == 0)
            {
                Log.VerboseFormat("No addresses for the {0} item - showing dashboard", mode);
                NavigateToDashboardPage(false);
                return;
            }

            // mode goes first, then each address as a repeated email[] key; BuildUrl keeps the
            // brackets unescaped so the backend reads them as an array.
            var query = new List<KeyValuePair<string, string>> { Pair("mode", mode) };
            query.AddRange(contacts.Select(a => Pair("email[]", a)));
            if (!string.IsNullOrEmpty(entryId))
                query.Add(Pair("entry_id", entryId));
            // The mail-merge flag is sent only for compose mode, never for read or appointment
            // pages.
            if (mode == "compose" && IsCloudMailMerge)
                query.Add(Pair("mail_merge", "true"));

            Log.DebugFormat("Loading contacts/leads for {0} item: {1}", mode, string.Join(", ", contacts));

            // Stored on request, before the page completes. GetContactsMailItem also checks
            // PageType, so these values are used only once a contacts page is actually shown.
            contactsItemEntryID = entryId;
            contactsItemMode = mode;
            Navigate(BuildUrl(PathContactsLeads, query));
        }

        private static string GetSenderAddress(Outlook.MailItem mailItem)
        {
            // The utility's answer wins. Otherwise only an SMTP sender address is returned; any
            // other sender type gives null, which the address filter drops.
            CMEmailAddress sender = OutlookUtility.GetSenderEmailAddressRDO(mailItem);
            if (sender != null && !string.IsNullOrEmpty(sender.EmailAddress))
                return sender.EmailAddress;

            // Without Redemption's answer only an SMTP sender address is usable.
            return mailItem.SenderEmailType == "SMTP" ? mailItem.SenderEmailAddress : null;
        }

        private static KeyValuePair<string, string> Pair(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        private string BuildUrl(string path, List<KeyValuePair<string, string>> query)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                Pair("container", containerType == ContainerTypes.ExplorerRegion ? "explorer" : "inspector")
            };
            if (query != null)
                parameters.AddRange(query);

            // EscapeDataString turns "[]" into "%5B%5D", and the Replace restores it; the Replace
            // is applied to keys only, so brackets in values stay escaped.
            return BaseUrl + path + "?" + string.Join("&",
                parameters.Select(p => Uri.EscapeDataString(p.Key).Replace("%5B%5D", "[]") + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        /// <summary>Loads a page with the session cookie, showing the loading picture until it completes.</summary>
        private void Navigate(string url)
        {
            using (Log.DebugCall())
            {
                // Unhooks the elements of the page being left and stops the re-attach timer, so no
                // tick runs against the outgoing document.
                DetachPageElementHandlers();

                RequestedUrl = url;
                loadPending = true;

                // The get-started panel is hidden only once that step is done; until then it stays
                // over the browser while the page loads behind it.
                if (AddinModule.CurrentInstance.IsGetStartedDoneWith)
                {
                    panelGetStarted.Visible = false;
                    panelGetStarted.SendToBack();
                }

                panelErrorMessage.Visible = false;
                picBoxLoading.Visible = true;
                picBoxLoading.BringToFront();

                // Stop before Start restarts the countdown, so each navigation gets the full
                // interval even if an earlier one was still pending.
                timerFailedToLoad.Stop();
                timerFailedToLoad.Start();

                string cookie = AddinModule.CurrentInstance.Cookie;
                Log.DebugFormat("Navigating to {0} (cookie: {1})", url, !string.IsNullOrEmpty(cookie));

                try
                {
                    // Without a cookie this is a plain navigation. Otherwise the cookie is sent as
                    // an extra header line, which needs its trailing CRLF.
                    if (string.IsNullOrEmpty(cookie))
                        webBrowserDashboard.Navigate(url);
                    else
                        webBrowserDashboard.Navigate(url, null, null, "Cookie: " + cookie + "\r\n");
                }
                catch (Exception ex)
                {
                    // A browser without an engine throws here; the failed-to-load timer shows the
                    // error panel.
                    Log.Error(ex);
                }
            }
        }

        #endregion

        #region Page completion

        /// <summary>
        /// The owner wires this to the browser's DocumentCompleted; all page handling happens in
        /// OnPageCompleted.
        /// </summary>
        public void webBrowserDashboard_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Raised for every frame; only the top-level document counts.
                    if (e.Url == null || !e.Url.Equals(webBrowserDashboard.Url))
                    {
                        Log.VerboseFormat("Frame completed: {0}", e.Url);
                        return;
                    }

                    string documentCookie = null;
                    try
                    {
                        // Reading the document or its cookie can throw, leaving documentCookie
                        // null; on a sign-in completion page that ends in LoggedOut.
                        documentCookie = webBrowserDashboard.Document?.Cookie;
                    }
                    catch (Exception exCookie)
                    {
                        Log.Error(exCookie);
                    }

                    OnPageCompleted(e.Url, documentCookie);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// What follows a completed page, given its URL and its document's cookie string: the page
        /// type, sign-in completion or a forced sign-out, the page's events, and the handlers on
        /// its elements (when a document is present).
        /// </summary>
        internal void OnPageCompleted(Uri url, string documentCookie)
        {
            using (Log.DebugCall())
            {
                // Stopping the timer and clearing loadPending mean a later failed-to-load tick
                // does nothing for this load.
                timerFailedToLoad.Stop();
                loadPending = false;
                picBoxLoading.Visible = false;
                panelErrorMessage.Visible = false;
                AddinModule.CurrentInstance.AwaitingFirstSideBarLoad = false;

                // The new document replaces the elements, so the old handlers and watcher are
                // dropped before the new page's ones are hooked below.
                DetachPageElementHandlers();

                PageType = GetPageType(url);
                Log.DebugFormat("Page completed: {0} ({1})", url, PageType);

                switch (PageType)
                {
                    // This type covers completion URLs and the plain sign-in page. The plain page
                    // while IsSignedIn means the backend ended the session; when signed out,
                    // nothing more happens.
                    case CMPageTypes.SignInPage:
                        if (IsSignInCompleteUrl(url))
                            CompleteSignIn(url, documentCookie);
                        else if (IsSignedIn)
                            EndExpiredSession();
                        break;
                    case CMPageTypes.DashboardPage:
                        ReadSalesforceSignedIn();
                        break;
                    case CMPageTypes.NewTemplatePage:
                        NewTemplatePageLoaded?.Invoke(this, EventArgs.Empty);
                        break;
                    case CMPageTypes.EditTemplatePage:
                        EditTemplatePageLoaded?.Invoke(this, EventArgs.Empty);
                        break;
                    case CMPageTypes.AddToSalesforcePage:
                        // The form's script is injected only when a document is readable.
                        if (GetDocument() != null)
                            AddToSalesforceHelper.InjectJavaScript();
                        break;
                    case CMPageTypes.AddToSalesforceResultPage:
                        FinishAddToSalesforce();
                        break;
                }

                // The re-attach timer starts only when something was hooked, so pages without
                // these elements are not polled.
                AttachPageElementHandlers();
                if (attachedElements.Count > 0 || templateContentWatcher != null)
                    timerReAttachHtmlElementsEventHandlers.Start();

                // Raised last, so handlers see the final PageType and any account change made
                // above.
                PageLoaded?.Invoke(PageType);
            }
        }

        /// <summary>
        /// Example: BaseUrl followed by "Templates/7/Edit/" gives path "templates/7/edit", which is
        /// EditTemplatePage. The order of tests matters: "dashboard/add-email/new" must match the
        /// form before the general add-email test, and add-email before the dashboard test that
        /// "dashboard/" would also match.
        /// </summary>
        internal static CMPageTypes GetPageType(Uri url)
        {
            if (url == null)
                return CMPageTypes.None;

            // Checked before the BaseUrl test, because the Azure completion path is matched
            // anywhere in the address.
            if (IsSignInCompleteUrl(url))
                return CMPageTypes.SignInPage;

            string baseUrl = BaseUrl;
            // GetLeftPart drops the query and fragment, so query strings never affect the page
            // type.
            string address = url.GetLeftPart(UriPartial.Path);
            if (!address.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase))
                return CMPageTypes.OtherPage;

            string path = address.Substring(baseUrl.Length).Trim('/').ToLowerInvariant();

            if (path == PathSignIn)
                return CMPageTypes.SignInPage;
            if (path == PathAddEmail + "/new")
                return CMPageTypes.AddToSalesforcePage;
            if (path == PathAddEmail || path.StartsWith(PathAddEmail + "/"))
                return CMPageTypes.AddToSalesforceResultPage;
            if (path == PathDashboard || path.StartsWith(PathDashboard + "/"))
                return CMPageTypes.DashboardPage;
            // A prefix match, so any deeper Salesforce template path counts as the same page.
            if (path.StartsWith(PathSalesforceTemplates))
                return CMPageTypes.SalesforceTemplatesPage;
            if (path.StartsWith(PathContactsLeads))
                return CMPageTypes.ContactsLeadsPage;
            if (path == PathNewTemplate)
                return CMPageTypes.NewTemplatePage;
            if (path.StartsWith("templates/") && path.EndsWith("/edit"))
                return CMPageTypes.EditTemplatePage;
            if (path.StartsWith(PathEmailTemplates))
                return CMPageTypes.EmailTemplatesPage;

            return CMPageTypes.OtherPage;
        }

        /// <summary>The pages a finished login lands on (the same ones CMWebBrowser watches for).</summary>
        private static bool IsSignInCompleteUrl(Uri url)
        {
            // The trailing slash is trimmed, so addresses with and without one match the same way.
            string address = url.GetLeftPart(UriPartial.Path).TrimEnd('/');
            string baseUrl = BaseUrl;
            // Three cases count as completion: the exact completion path, the Azure path anywhere,
            // or the sign-in page with a code parameter. A bare "code" with no value counts too,
            // because GetQueryValue returns "" for it.
            return string.Equals(address, baseUrl + PathSignInComplete, StringComparison.OrdinalIgnoreCase)
                   || address.IndexOf(PathAzureSignInComplete, StringComparison.OrdinalIgnoreCase) >= 0
                   || (string.Equals(address, baseUrl + PathSignIn, StringComparison.OrdinalIgnoreCase) && GetQueryValue(url, "code") != null);
        }

        private static string GetQueryValue(Uri url, string key)
        {
            // Keys and values are unescaped, and "+" becomes a space in values only. The first
            // match wins. Example: for "?a=1&code", looking up "code" gives "" and looking up "b"
            // gives null.
            foreach (string part in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyValue = part.Split(new[] { '=' }, 2);
                if (string.Equals(Uri.UnescapeDataString(keyValue[0]), key, StringComparison.OrdinalIgnoreCase))
                    return keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1].Replace('+', ' ')) : "";
            }
            return null;
        }

        /// <summary>
        /// Records a finished sign-in: the session cookie, the user's info and e-mail address, the
        /// account status (account_status in the completion URL; a plan not reported counts as
        /// inactive) and the Salesforce link; then shows the dashboard.
        /// </summary>
        private void CompleteSignIn(Uri url, string documentCookie)
        {
            using (Log.DebugCall())
            {
                AddinModule addin = AddinModule.CurrentInstance;
                // Captured before any change, so RecordAccountStatusChange can compare against it.
                CMAccountStatus originalStatus = addin.AccountStatus;

                // With no cookie, the status becomes LoggedOut and the change is recorded; nothing
                // else is stored and no page is loaded.
                if (string.IsNullOrEmpty(documentCookie))
                {
                    Log.Error("Sign-in completed without a session cookie");
                    addin.AccountStatus = CMAccountStatus.LoggedOut;
                    RecordAccountStatusChange(originalStatus);
                    return;
                }

                // The cookie is stored before the user info request and undone below if the
                // backend does not report success.
                addin.Cookie = documentCookie;
                addin.CMUserInfo = WebRequests.GetUserInfo();

                // A null answer or any status other than "success" rolls back the cookie and user
                // info.
                if (addin.CMUserInfo == null || addin.CMUserInfo.status != "success")
                {
                    Log.ErrorFormat("The backend did not accept the session (status: {0})", addin.CMUserInfo?.status);
                    addin.Cookie = null;
                    addin.CMUserInfo = null;
                    addin.AccountStatus = CMAccountStatus.LoggedOut;
                    RecordAccountStatusChange(originalStatus);
                    return;
                }

                if (!string.IsNullOrEmpty(addin.CMUserInfo.data?.email))
                    addin.SetCMUserEmailAddress(addin.CMUserInfo.data.email);

                // Compared case-insensitively, so account_status=ACTIVE gives Active; "inactive",
                // a missing value or anything else gives InActive.
                addin.AccountStatus = string.Equals(GetQueryValue(url, "account_status"), "active", StringComparison.OrdinalIgnoreCase)
                    ? CMAccountStatus.Active
                    : CMAccountStatus.InActive;

                // sfSignedIn reflects whether the Salesforce login check left SalesForceUserInfo
                // set.
                addin.SalesForceCheckLogin(true);
                sfSignedIn = addin.SalesForceUserInfo != null ? "true" : "false";

                // Completing sign-in also dismisses the get-started step for good.
                addin.IsGetStartedDoneWith = true;
                panelGetStarted.Visible = false;
                panelGetStarted.SendToBack();

                Log.InfoFormat("Signed in as {0} ({1}; Salesforce: {2})", addin.CMUserInfo.data?.email, addin.AccountStatus, sfSignedIn);

                // Recorded before the dashboard navigation, so AccountStatusChanged handlers see
                // the new status before the page loads.
                RecordAccountStatusChange(originalStatus);
                // A forced reload, even if the dashboard was already the last page.
                NavigateToDashboardPage();
            }
        }

        /// <summary>The backend sent a signed-in sidebar to its sign-in page: the session has ended there.</summary>
        private void EndExpiredSession()
        {
            using (Log.DebugCall())
            {
                AddinModule addin = AddinModule.CurrentInstance;
                CMAccountStatus originalStatus = addin.AccountStatus;

                Log.Warn("Session ended by the backend - signed out");
                // Salesforce info is cleared too; there is no navigation, because the sign-in page
                // is already shown.
                ClearSession();
                addin.AccountStatus = CMAccountStatus.LoggedOut;
                RecordAccountStatusChange(originalStatus);
            }
        }

        /// <summary>
        /// Leaves AccountStatus to the caller, which sets it and records the change.
        /// </summary>
        private void ClearSession()
        {
            AddinModule addin = AddinModule.CurrentInstance;
            addin.Cookie = null;
            addin.CMUserInfo = null;
            addin.SalesForceUserInfo = null;
            sfSignedIn = "false";
        }

        /// <summary>The dashboard says whether Salesforce is connected; a change made there refreshes the Salesforce user info.</summary>
        private void ReadSalesforceSignedIn()
        {
            // A missing element or empty value leaves sfSignedIn as it was.
            string value = GetElementValue(IdSfSignedIn);
            if (string.IsNullOrEmpty(value))
                return;

            // Normalised, so " True " becomes "true"; any value other than "true" or "false" is
            // stored but triggers nothing below.
            sfSignedIn = value.Trim().ToLowerInvariant();
            AddinModule addin = AddinModule.CurrentInstance;

            // The Salesforce refresh runs only while signed in to the backend; with no session
            // there is nothing to check.
            if (sfSignedIn == "true" && addin.SalesForceUserInfo == null && IsSignedIn)
            {
                Log.Debug("Salesforce connected on the dashboard - refreshing user info");
                addin.SalesForceCheckLogin(true);
            }
            else if (sfSignedIn == "false" && addin.SalesForceUserInfo != null)
            {
                Log.Debug("Salesforce disconnected on the dashboard");
                addin.SalesForceUserInfo = null;
            }
        }

        #endregion

        #region Account

        /// <summary>
        /// The caller sets the new status first and passes the old one. The event fires only when
        /// the two differ, and carries the old status.
        /// </summary>
        public void RecordAccountStatusChange(CMAccountStatus originalStatus)
        {
            using (Log.DebugCall())
            {
                try
                {
                    CMAccountStatus status = AddinModule.CurrentInstance.AccountStatus;
                    if (status == originalStatus)
                    {
                        Log.VerboseFormat("Account status unchanged ({0})", status);
                        return;
                    }

                    Log.InfoFormat("Account status changed: {0} -> {1}", originalStatus, status);
                    AccountStatusChanged?.Invoke(originalStatus);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Ends the session at the backend and in the given page's document (its cookies can only
        /// be expired from a page of the backend's own site), clears it on AddinModule and shows
        /// the sign-in page. The caller records the status change.
        /// </summary>
        public void SignOut(HtmlDocument document)
        {
            using (Log.DebugCall())
            {
                try
                {
                    AddinModule addin = AddinModule.CurrentInstance;

                    // Backend sign-out is attempted only with a cookie, and its result is only
                    // logged; local clearing goes ahead either way.
                    if (!string.IsNullOrEmpty(addin.Cookie))
                    {
                        Log.InfoFormat("Backend sign-out: {0}", WebRequests.SignOut() ? "done" : "failed");
                    }

                    if (document != null)
                    {
                        try
                        {
                            // Each cookie name is rewritten with an expiry date in the past and
                            // path "/". For example, "a=1; b=2" expires "a" and "b".
                            foreach (string cookie in (document.Cookie ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string name = cookie.Split('=')[0].Trim();
                                document.Cookie = name + "=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/";
                            }
                        }
                        catch (Exception exCookie)
                        {
                            Log.Error(exCookie);
                        }
                    }

                    ClearSession();
                    // Disconnected, not LoggedOut; IsSignedIn is false for both. This method
                    // raises no AccountStatusChanged event itself.
                    addin.AccountStatus = CMAccountStatus.Disconnected;

                    NavigateToSignInPage();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        #endregion

        #region Page content

        /// <summary>The Salesforce objects selected on the page for a quick add; empty when there are none.</summary>
        public string GetSObjects()
        {
            using (Log.VerboseCall())
            {
                // A missing element or value becomes "", so callers never get null.
                string sobjects = GetElementValue(IdQuickAddSObjects) ?? "";
                Log.VerboseFormat("sobjects = '{0}'", sobjects);
                return sobjects;
            }
        }

        /// <summary>Fills the new / edit template page with the mail's subject and HTML.</summary>
        public void UpdateTemplate(string subject, string html)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    HtmlDocument document = GetDocument();
                    if (document == null)
                    {
                        Log.Warn("No document to update");
                        return;
                    }

                    SetElementValue(document, IdTemplateSubject, subject);
                    SetElementValue(document, IdTemplateBody, html);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// A textarea takes its text as content, while other fields take a value attribute; a
        /// missing element is logged and skipped, so one missing field does not stop the other.
        /// Null becomes "".
        /// </summary>
        private static void SetElementValue(HtmlDocument document, string id, string value)
        {
            HtmlElement element = document.GetElementById(id);
            if (element == null)
            {
                Log.WarnFormat("Element '{0}' not found", id);
                return;
            }

            if (string.Equals(element.TagName, "textarea", StringComparison.OrdinalIgnoreCase))
                element.InnerText = value ?? "";
            else
                element.SetAttribute("value", value ?? "");
        }

        /// <summary>
        /// Reading Document can throw, for example once the control is disposed; callers get null
        /// instead.
        /// </summary>
        private HtmlDocument GetDocument()
        {
            try
            {
                return webBrowserDashboard.Document;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Null when there is no document, no element, no value attribute, or reading any of them
        /// throws.
        /// </summary>
        private string GetElementValue(string id)
        {
            try
            {
                HtmlElement element = GetDocument()?.GetElementById(id);
                return element?.GetAttribute("value");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        #endregion

        #region Page element handlers

        /// <summary>
        /// Hooks the page's buttons and the Salesforce template container; page scripts can replace
        /// them, so this runs again on every tick of the re-attach timer.
        /// </summary>
        private void AttachPageElementHandlers()
        {
            HtmlDocument document = GetDocument();
            if (document == null)
                return;

            foreach (string id in ClickableElementIds)
            {
                HtmlElement current = document.GetElementById(id);
                attachedElements.TryGetValue(id, out HtmlElement attached);
                // HtmlElement's == compares the underlying DOM elements, so a new wrapper for the
                // same element counts as unchanged and is not hooked twice.
                if (current == attached)
                    continue;

                // A replaced element is unhooked and the new one hooked; an element gone from the
                // page is dropped from the map.
                if (attached != null)
                    attached.Click -= PageElement_Click;
                if (current != null)
                {
                    current.Click += PageElement_Click;
                    attachedElements[id] = current;
                }
                else
                {
                    attachedElements.Remove(id);
                }
            }

            // The watcher exists only on the Salesforce templates page, and is replaced when the
            // container element itself changes.
            if (PageType == CMPageTypes.SalesforceTemplatesPage)
            {
                HtmlElement content = document.GetElementById(IdEmailContent);
                if (content != null && (templateContentWatcher == null || templateContentWatcher.Element != content))
                {
                    templateContentWatcher?.Dispose();
                    templateContentWatcher = new HtmlElementWrapper(content, HtmlElementWrapper.ElementModes.DivElement);
                    templateContentWatcher.CustomChange += TemplateContentWatcher_CustomChange;

                    // A page that arrives with the template already in it.
                    if (!string.IsNullOrWhiteSpace(content.InnerHtml))
                        SFTemplateReceived?.Invoke();
                }
            }
        }

        private void DetachPageElementHandlers()
        {
            // Stopped first, so a tick cannot re-attach while the handlers are being removed.
            timerReAttachHtmlElementsEventHandlers.Stop();

            foreach (HtmlElement element in attachedElements.Values)
            {
                // Errors are caught per element, so one failed removal still lets the rest be
                // removed.
                try
                {
                    element.Click -= PageElement_Click;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            attachedElements.Clear();

            if (templateContentWatcher != null)
            {
                templateContentWatcher.CustomChange -= TemplateContentWatcher_CustomChange;
                templateContentWatcher.Dispose();
                templateContentWatcher = null;
            }
        }

        private void TemplateContentWatcher_CustomChange(object sender, EventArgs e)
        {
            // The cast assumes the only sender is templateContentWatcher, the sole object this
            // handler is added to.
            var watcher = (HtmlElementWrapper)sender;
            // The watcher's first tick reports without a change; only new content is a template.
            if (watcher.CustomValue != watcher.OldCustomValue && !string.IsNullOrWhiteSpace(watcher.CustomValue))
            {
                Log.Debug("Salesforce template received");
                SFTemplateReceived?.Invoke();
            }
        }

        private void PageElement_Click(object sender, HtmlElementEventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // A sender that is not an HtmlElement gives a null id, which matches no case.
                    string id = (sender as HtmlElement)?.Id;
                    Log.DebugFormat("Page element clicked: {0}", id);

                    switch (id)
                    {
                        case IdInsertEmailTemplate:
                            // Read at click time from the template shown; TemplateID is null when
                            // the element or its data-id is missing.
                            TemplateID = GetDocument()?.GetElementById(IdEmailTemplateBody)?.GetAttribute("data-id");
                            InsertEmailTemplateClicked?.Invoke(this, EventArgs.Empty);
                            break;
                        case IdInsertSalesforceTemplate:
                            TemplateID = GetDocument()?.GetElementById(IdEmailTemplateBody)?.GetAttribute("data-id");
                            InsertSalesforceTemplateClicked?.Invoke(this, EventArgs.Empty);
                            break;
                        case IdSalesforceQuickAdd:
                            SalesforceQuickAddClicked?.Invoke(this, EventArgs.Empty);
                            break;
                        case IdSalesforceAddEmail:
                            OpenAddToSalesforceForm();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The owner wires this to the re-attach timer's Tick.
        /// </summary>
        public void timerReAttachHtmlElementsEventHandlers_Tick(object sender, EventArgs e)
        {
            try
            {
                // Skipped while a load is pending, so handlers are not attached to a document
                // about to be replaced.
                if (loadPending)
                    return;

                AttachPageElementHandlers();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion

        #region Add to Salesforce

        private Outlook.MailItem GetContactsMailItem()
        {
            // Needs a completed contacts page for a compose or read mail with an EntryID;
            // appointment pages and unsaved mails give null.
            if (PageType != CMPageTypes.ContactsLeadsPage || contactsItemMode == "appointment" || string.IsNullOrEmpty(contactsItemEntryID))
            {
                Log.WarnFormat("No saved mail behind this page ({0}, {1})", PageType, contactsItemMode);
                return null;
            }

            // Fetches the item fresh by EntryID. "as" gives null for a non-mail item, and the
            // caller owns the returned reference and must release it.
            return AddinModule.CurrentInstance.OutlookApp.Session.GetItemFromID(contactsItemEntryID, Type.Missing) as Outlook.MailItem;
        }

        /// <summary>Files the page's mail against the Salesforce objects selected on the page.</summary>
        internal void QuickAddToSalesforce()
        {
            using (Log.DebugCall())
            {
                Outlook.MailItem mailItem = GetContactsMailItem();
                if (mailItem == null)
                    return;

                try
                {
                    // The item is released in the finally block whether the add succeeds, fails or
                    // throws.
                    bool added = AddinModule.CurrentInstance.AddEmailToSalesForce(mailItem, this);
                    Log.InfoFormat("Quick add to Salesforce: {0}", added ? "done" : "failed");
                }
                finally
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>Opens the add-to-Salesforce form prefilled with the page's mail and its attachments.</summary>
        private void OpenAddToSalesforceForm()
        {
            using (Log.DebugCall())
            {
                Outlook.MailItem mailItem = GetContactsMailItem();
                if (mailItem == null)
                    return;

                string from = GetSenderAddress(mailItem) ?? "";
                List<string> to = OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olTo) ?? new List<string>();
                List<string> cc = OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olCC) ?? new List<string>();
                List<string> bcc = OutlookUtility.GetEmailAddressesListByType(mailItem, Outlook.OlMailRecipientType.olBCC) ?? new List<string>();
                // Each To address is encoded and prefixed with "&to_address[]=", giving one query
                // fragment ready to append.
                string toJoined = string.Concat(to.Select(a => "&to_address[]=" + CMUtility.HttpUtilityUrlEncode(a)));

                // Releases any item held by an earlier form and resets the helper, so at most one
                // mail is held at a time.
                ReleaseAddToSalesforceItem();
                // The helper keeps the item until the form's result page has been handled.
                AddToSalesforceHelper = new AddToSalesforceHelper(webBrowserDashboard, AddinModule.CurrentInstance.DashboardURL,
                    AddToSalesforceHelper.AddModes.AddEmail, false, mailItem, mailItem.SenderName,
                    string.Join(",", to), toJoined, from, string.Join(",", cc), string.Join(",", bcc),
                    mailItem.Subject, mailItem.Body, false);

                // When this page completes as AddToSalesforcePage, OnPageCompleted injects the
                // helper's script.
                Navigate(AddToSalesforceHelper.FullURL);
            }
        }

        /// <summary>After the form was submitted: uploads the attachments chosen on it, unless Salesforce rejected the form.</summary>
        private void FinishAddToSalesforce()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Null after a reset, meaning no form was opened from this helper.
                    Outlook.MailItem mailItem = AddToSalesforceHelper.MailItemForAddToSF;
                    if (mailItem == null || GetDocument() == null)
                    {
                        Log.Warn("No add-to-Salesforce form in progress");
                        return;
                    }

                    // The finally block below still runs on this and the earlier return.
                    if (AddToSalesforceHelper.HasSFValidationError())
                    {
                        Log.Warn("The form reported an error - left for the user to correct");
                        return;
                    }

                    AddToSalesforceHelper.GetAttachmentData(webBrowserDashboard);
                    // Blank ids are dropped and a null list becomes empty, so the count test below
                    // is reliable.
                    AddToSalesforceHelper.SelectedAttachmentIDs = (AddToSalesforceHelper.SelectedAttachmentIDs ?? new List<string>())
                        .Where(id => !string.IsNullOrWhiteSpace(id)).ToList();

                    // Upload runs only with at least one id, attachment data present and the size
                    // check passed.
                    if (AddToSalesforceHelper.SelectedAttachmentIDs.Count > 0 && AddToSalesforceHelper.AttachmentsData != null &&
                        AddToSalesforceHelper.CheckSelectedAttachmentSizes())
                    {
                        Log.InfoFormat("Attachment upload: {0}", AddToSalesforceHelper.UploadAttachments() ? "done" : "failed");
                    }

                    // The category is assigned whether or not attachments were uploaded.
                    OutlookUtility.AssignCategoryToMailItem(mailItem, AddinModule.outlookCategoryAddedToSalesForce);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    // Always releases the item and resets the helper, whatever happened above.
                    ReleaseAddToSalesforceItem();
                }
            }
        }

        private void ReleaseAddToSalesforceItem()
        {
            // A release error is logged; the helper is reset regardless.
            if (AddToSalesforceHelper?.MailItemForAddToSF != null)
            {
                try
                {
                    Marshal.ReleaseComObject(AddToSalesforceHelper.MailItemForAddToSF);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            ResetAddToSalesforceHelper();
        }

        private void ResetAddToSalesforceHelper()
        {
            // With no current module instance, the null-conditional gives a null URL instead of
            // throwing.
            AddToSalesforceHelper = new AddToSalesforceHelper(webBrowserDashboard, AddinModule.CurrentInstance?.DashboardURL,
                AddToSalesforceHelper.AddModes.AddEmail, false);
        }

        #endregion

        #region Region handlers

        public void btnGetStarted_Click(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Marks the get-started step done, then shows the dashboard if signed in, or
                    // the sign-in page if not.
                    AddinModule.CurrentInstance.IsGetStartedDoneWith = true;

                    if (IsSignedIn)
                        NavigateToDashboardPage();
                    else
                        NavigateToSignInPage();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>Enables or disables the browser's container (off while the window is inactive).</summary>
        public void WebBrowserParentToggleEnable(bool visible)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Without a parent container there is nothing to toggle, and the call does
                    // nothing.
                    if (webBrowserDashboard?.Parent != null)
                        webBrowserDashboard.Parent.Enabled = visible;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        public void webBrowserDashboard_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            try
            {
                Log.VerboseFormat("Progress: {0}/{1}", e.CurrentProgress, e.MaximumProgress);

                // -1 (or the maximum) means the page is drawn; frames may still be completing.
                if (e.CurrentProgress < 0 || (e.MaximumProgress > 0 && e.CurrentProgress >= e.MaximumProgress))
                    picBoxLoading.Visible = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void timerFailedToLoad_Tick(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Stopped on its first tick, so each navigation gets at most one timeout
                    // check.
                    timerFailedToLoad.Stop();

                    // A completed page has already cleared loadPending, so a late tick does
                    // nothing.
                    if (!loadPending)
                        return;

                    Log.ErrorFormat("Page did not load in {0} ms: {1}", timerFailedToLoad.Interval, RequestedUrl);
                    // Clearing loadPending lets re-attach ticks and non-forced dashboard requests
                    // treat the browser as settled. If the page completes later, OnPageCompleted
                    // hides the error panel again.
                    loadPending = false;
                    picBoxLoading.Visible = false;
                    panelErrorMessage.Visible = true;
                    panelErrorMessage.BringToFront();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        #endregion
    }
}
