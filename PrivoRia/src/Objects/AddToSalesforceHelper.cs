/*
 * Prepares an Outlook mail item to be added to Salesforce, either through a web form shown in an
 * embedded WebBrowser or through HTTP POSTs to the add-in server's v2 API. The full constructor
 * gathers the message fields and gives each visible attachment a fresh GUID in AttachmentsData. It
 * then builds FullURL from the form path, a cached client query string and mode-specific
 * parameters. After the form page loads, GetAttachmentData reads TaskIDs and SelectedAttachmentIDs
 * from hidden inputs. CheckSelectedAttachmentSizes, UploadAttachments and GetAttachmentFiles then
 * map each selected GUID back to an Outlook attachment by file name, save it to the temp folder
 * and upload it. The methods therefore depend on that order: GetAttachmentParameters fills
 * AttachmentsData, GetAttachmentData fills the selection, and only then do the upload methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using mshtml;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using System.Text;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia.Objects
{
    /// <summary>
    /// Carries the state of one add operation. Constructors and page reads fill the properties, and
    /// the validation, injection and upload methods consume them. uploadProxy and baseQueryString
    /// persist across calls on the same instance.
    /// </summary>
    internal class AddToSalesforceHelper
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.AddToSalesforceHelper");

        /// <summary>
        /// Relative path joined to DashboardURL by FormURL, with no separator added.
        /// </summary>
        private static string urlAddEmailPath = "/add-email/new";
        /// <summary>
        /// Raised once at the end of UploadAttachments, whether or not any upload failed.
        /// </summary>
        internal event EventHandler<EventArgs> AttachmentsUploadComplete;
        protected virtual void OnAttachmentsUploadComplete(EventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<EventArgs> handler = AttachmentsUploadComplete;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The full constructor may replace the mode passed in with its WithAttachments counterpart
        /// when the mail item has attachments.
        /// </summary>
        internal AddModes AddMode { get; set; }

        internal Outlook.AppointmentItem AppointmentItemForAddToSF { get; set; }

        /// <summary>
        /// GUID-to-file-name pairs created by GetAttachmentParameters, one per non-hidden
        /// attachment. The size check and the upload methods search it for each GUID in
        /// SelectedAttachmentIDs and then look the attachment up again by FileName.
        /// </summary>
        internal List<AttachmentData> AttachmentsData { get; set; }

        internal string BccAddresses { get; set; }

        internal string Body { get; set; }

        internal string CcAddresses { get; set; }

        internal string DashboardURL { get; set; }

        /// <summary>
        /// Concatenation only. For example, a DashboardURL of "base" yields "base/add-email/new",
        /// so DashboardURL must not end with a slash if a doubled slash is unwanted.
        /// </summary>
        internal string FormURL
        {
            get
            {
                return DashboardURL + urlAddEmailPath;
            }
        }

        /// <summary>
        /// Set only by the full constructor: FormURL, then the base query string, then the mode and
        /// attachment parameters.
        /// </summary>
        internal string FullURL { get; set; }

        internal bool ForSendAndAdd { get; set; }

        internal string FromAddress { get; set; }

        internal Outlook.MailItem MailItemForAddToSF { get; set; }

        internal string Name { get; set; }

        /// <summary>
        /// When true, InjectJavaScript swaps the from and to values it keeps locally.
        /// </summary>
        internal bool ReverseRecipients { get; set; }

        /// <summary>
        /// A value type, so each foreach pass over AttachmentsData works on a copy. Entries are
        /// matched by Guid, not by position.
        /// </summary>
        internal struct AttachmentData
        {
            internal string FileName { get; set; }
            internal string Guid { get; set; }
        }

        /// <summary>
        /// Filled by GetAttachmentData from the comma-separated "selected_attachments" input. Every
        /// upload loop iterates it and compares each entry with AttachmentData.Guid.
        /// </summary>
        internal List<string> SelectedAttachmentIDs { get; set; }

        internal string Subject { get; set; }

        /// <summary>
        /// Raw value of the page's "task_ids" input. The two-argument UploadAttachmentViaV2API
        /// sends it as the task_ids form field.
        /// </summary>
        internal string TaskIDs { get; set; }

        internal string ToAddress { get; set; }

        /// <summary>
        /// The full constructor maps the three base modes to their WithAttachments variants. It
        /// builds query parameters only for the three base modes, so a WithAttachments value passed
        /// in gets no mode parameters.
        /// </summary>
        internal enum AddModes
        {
            AddEmail,
            AddEmailWithAttachments,
            CreateCase,
            CreateCaseWithAttachments,
            SendAndAdd,
            SendAndAddWithAttachments
        }

        /// <summary>
        /// Browser hosting the add form. InjectJavaScript, the progress injection and
        /// HasSFValidationError all work on its current Document.
        /// </summary>
        private WebBrowser webBrowserPrivoRia;

        /// <summary>
        /// Cached result of GetBaseQueryString. It is rebuilt on each call until it contains a
        /// cookies_enabled parameter.
        /// </summary>
        private string baseQueryString;

        /// <summary>
        /// Proxy created after the first proxy-authentication failure in an upload. It is then
        /// reused for every later upload made through this instance.
        /// </summary>
        private IWebProxy uploadProxy;

        /// <summary>
        /// Sets only the URL, mode and browser. It neither reads a mail item nor builds FullURL, so
        /// callers must set the remaining properties themselves.
        /// </summary>
        internal AddToSalesforceHelper(WebBrowser webBrowser, string dashBoardURL, AddModes addMode, bool forSendAndAdd)
        {
            DashboardURL = dashBoardURL;
            ForSendAndAdd = forSendAndAdd;
            AddMode = addMode;
            webBrowserPrivoRia = webBrowser;
        }

        /// <summary>
        /// toJoined is a pre-built query fragment that is inserted unencoded. Every argument is
        /// stored before any URL building, because GetAttachmentParameters reads
        /// MailItemForAddToSF.
        /// </summary>
        internal AddToSalesforceHelper(WebBrowser webBrowser, string dashBoardURL, AddModes addMode, bool forSendAndAdd, Outlook.MailItem mailItem, string contactName, string toAddresses, string toJoined, string fromAddress, string ccAddresses, string bccAddresses, string subject, string emailBody, bool reverseRecipients)
        {
            using (Log.VerboseCall())
            {
                string parameters = "";
                string activityDate = "";

                DashboardURL = dashBoardURL;
                ForSendAndAdd = forSendAndAdd;
                AddMode = addMode;
                webBrowserPrivoRia = webBrowser;
                MailItemForAddToSF = mailItem;
                this.Name = contactName;
                this.FromAddress = fromAddress;
                this.ToAddress = toAddresses;
                this.CcAddresses = ccAddresses;
                this.BccAddresses = bccAddresses;
                this.Subject = subject;
                this.Body = emailBody;
                Outlook.Attachments attachments = mailItem.Attachments;
                this.ReverseRecipients = reverseRecipients;

                // The received time is formatted as year-month-day and then URL-encoded into an
                // "activity_date=" pair, which the AddEmail and SendAndAdd formats append after a
                // literal "&".
                activityDate = mailItem.ReceivedTime.ToString("yyyy-MM-dd");
                activityDate = "activity_date=" + TorneLin.CMUtility.HttpUtilityUrlEncode(activityDate);

                // Each format string skips index 0, so the empty first argument is never printed.
                // The subject is URL-encoded, but toJoined and fromAddress go in as given, so
                // toJoined must begin with "&" to form its own parameter.
                switch (addMode)
                {
                    case AddModes.AddEmail:
                        parameters = string.Format("&subject={1}{2}&from_address[]={3}&{4}", "", TorneLin.CMUtility.HttpUtilityUrlEncode(subject), toJoined, fromAddress, activityDate);
                        break;
                    case AddModes.CreateCase:
                        // The case form carries no activity date.
                        parameters = string.Format("&subject={1}{2}&from_address[]={3}", "", TorneLin.CMUtility.HttpUtilityUrlEncode(subject), toJoined, fromAddress);
                        break;
                    case AddModes.SendAndAdd:
                        // Adds send=1 and takes the activity date at index 4, like AddEmail.
                        parameters = string.Format("&subject={1}&to_address[]={2}&from_address[]={3}&send=1&{4}", "", TorneLin.CMUtility.HttpUtilityUrlEncode(subject), fromAddress, toJoined, activityDate);
                        break;
                }

                // Checks the raw Outlook count, which includes hidden attachments. The mode is
                // upgraded even if every attachment is later skipped as hidden.
                if (attachments.Count > 0)
                {
                    // Switches on the addMode parameter, not the property, so a mode passed in as
                    // a WithAttachments value stays unchanged.
                    switch (addMode)
                    {
                        case AddModes.AddEmail:
                            AddMode = AddModes.AddEmailWithAttachments;
                            break;
                        case AddModes.CreateCase:
                            AddMode = AddModes.CreateCaseWithAttachments;
                            break;
                        case AddModes.SendAndAdd:
                            AddMode = AddModes.SendAndAddWithAttachments;
                            break;
                    }

                    // Also resets and fills AttachmentsData. Even when the returned fragment is
                    // empty, AttachmentsData is an empty list rather than null.
                    string attachmentParameters = GetAttachmentParameters();
                    if (!string.IsNullOrEmpty(attachmentParameters))
                    {
                        Log.DebugFormat("Parsing {0} attachments...", attachments.Count);
                        parameters += attachmentParameters;
                    }
                    else
                    {
                        Log.Debug("No 'usable' attachments");
                    }
                }

                // Drops this method's reference to the COM collection; the collection is not
                // released explicitly here.
                attachments = null;

                // Tests the parameter. Only CreateCase can reach the first comparison from the
                // mode switch, so a passed CreateCaseWithAttachments still gets "&sobject=Case"
                // but no subject parameters.
                if (addMode == AddModes.CreateCase || addMode == AddModes.CreateCaseWithAttachments)
                {
                    parameters += "&sobject=Case";
                }

                // For example: FormURL, then "?cm_client_identifier=...", then
                // "&subject=...&from_address[]=...", then "&available_attachments[...]=..." and,
                // for cases, "&sobject=Case". If the base string is empty, the first parameter
                // starts with "&" and no "?".
                FullURL = FormURL + GetBaseQueryString() + parameters;

                Log.DebugFormat("AddToSalesforceHelper.New(): URL: {4}; Parameters: Name = {3}; Subject = {0}; To = {1}; From = {2}", Subject, ToAddress, FromAddress, Name, FullURL);
            }
        }

        /// <summary>
        /// Stores only the appointment. A null argument is logged and leaves the property null.
        /// </summary>
        internal AddToSalesforceHelper(Outlook.AppointmentItem appointmentItem)
        {
            using (Log.VerboseCall())
            {
                if (appointmentItem != null)
                {
                    this.AppointmentItemForAddToSF = appointmentItem;
                }
                else
                {
                    Log.Error("Unexpected - null appointmentItem!");
                }
            }
        }

        /// <summary>
        /// Stores only the mail item. A null argument is logged and leaves MailItemForAddToSF null,
        /// which the attachment methods later dereference.
        /// </summary>
        internal AddToSalesforceHelper(Outlook.MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                if (mailItem != null)
                {
                    this.MailItemForAddToSF = mailItem;
                    Outlook.Attachments attachments = mailItem.Attachments;
                }
                else
                {
                    Log.Error("Unexpected - null mailItem!");
                }
            }
        }

        /// <summary>
        /// Posts one form-encoded request with the email fields, then uploads each listed file
        /// using the task ids from the JSON reply. It returns true as soon as the email POST gets a
        /// response, whatever the attachment uploads return. It returns false after a non-proxy web
        /// error or any other exception.
        /// </summary>
        internal bool AddEmailToSalesForceWithAttachmentViaV2API(
            string fromAddress,
            List<string> toAddressList,
            List<string> ccAddressList,
            string subject,
            string emailBody,
            string sObjects,
            string emailId,
            List<string> attachmentsList = null)
        {
            using (Log.VerboseCall())
            {
                bool result = false;

                try
                {
                    IWebProxy proxy = null;

                    // Nulls become empty values, so the format below never prints nothing for a
                    // missing field. Subject and body are URL-encoded here; sObjects and emailId
                    // are not encoded at any point.
                    fromAddress = fromAddress == null ? string.Empty : fromAddress;
                    subject = subject == null ? string.Empty : TorneLin.CMUtility.HttpUtilityUrlEncode(subject);
                    emailBody = emailBody == null ? string.Empty : TorneLin.CMUtility.HttpUtilityUrlEncode(emailBody);
                    toAddressList = toAddressList == null ? new List<string>() : toAddressList;
                    ccAddressList = ccAddressList == null ? new List<string>() : ccAddressList;
                    sObjects = sObjects == null ? string.Empty : sObjects;
                    emailId = emailId == null ? string.Empty : emailId;

                    // An empty from address adds no entry, so the joined string is "" rather than
                    // an empty element.
                    List<string> fromAddressList = new List<string>();

                    if (!string.IsNullOrEmpty(fromAddress))
                    {
                        fromAddressList.Add(fromAddress);
                    }

                    // Lists are joined with commas before encoding; for example, ["A","B"] gives
                    // "A,B", which is then encoded as one value.
                    string fromAddresses = string.Join(",", fromAddressList.ToArray());
                    string toAddresses = string.Join(",", toAddressList.ToArray());
                    string ccAddresses = string.Join(",", ccAddressList.ToArray());

                    // The base URL is expected to end with a slash, since "api/v2/..." is appended
                    // directly.
                    Uri uri = new Uri(string.Format("{0}api/v2/salesforce/add_to_sf", AddinModule.CurrentInstance.PrivoRiaURL));

                    string postData = string.Format(
                        "sobjects={0}&email_id={1}&subject={2}&from_address={3}&to_address={4}&cc_address={5}&body={6}",
                        sObjects,
                        emailId,
                        subject,
                        TorneLin.CMUtility.HttpUtilityUrlEncode(fromAddresses),
                        TorneLin.CMUtility.HttpUtilityUrlEncode(toAddresses),
                        TorneLin.CMUtility.HttpUtilityUrlEncode(ccAddresses),
                        emailBody);

                    // The info log shows addresses before encoding and leaves out the body, which
                    // is written only at verbose level below.
                    Log.InfoFormat("Sending ASCII encoded POST data to {0}: {1}{2}", uri, System.Environment.NewLine,
                                 string.Format(
                                        "sobjects={0}&email_id={1}&subject={2}&from_address={3}&to_address={4}&cc_address={5}",
                                        sObjects,
                                        emailId,
                                        subject,
                                        fromAddresses,
                                        toAddresses,
                                        ccAddresses
                                    )
                    );

                    Log.VerboseFormat("Email body: {0}", emailBody);

                    // Each pass builds a new request, because an HttpWebRequest cannot be sent
                    // twice. The loop repeats only through the continue statements after a
                    // proxy-authentication error; every other path returns.
                    while (true)
                    {
                        var webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);

                        webRequest.Method = "POST";
                        webRequest.UserAgent = "PrivoRia Outlook Agent";
                        webRequest.UseDefaultCredentials = true;
                        // Sends the add-in's session cookie string as a raw header so the server
                        // accepts the call.
                        webRequest.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                        // Null on the first pass, so the request uses its default proxy. It is set
                        // only after a proxy-authentication failure.
                        if (proxy != null)
                        {
                            try
                            {
                                Log.Verbose("Setting proxy");
                                webRequest.Proxy = proxy;
                                Log.Verbose("proxy set");
                            }
                            catch (Exception xProxySet)
                            {
                                Log.Error(xProxySet);
                            }
                        }

                        // This outer handler covers failures from GetRequestStream or writing the
                        // body. The inner handler covers GetResponse. Both react the same way.
                        try
                        {
                            using (var stream = webRequest.GetRequestStream())
                            {
                                webRequest.ContentType = "application/x-www-form-urlencoded";

                                // The post data is URL-encoded text. Any character outside ASCII
                                // that is not escaped, such as in sObjects or emailId, is written
                                // as '?'.
                                var encoding = new ASCIIEncoding();
                                var postBytes = encoding.GetBytes(postData);

                                stream.Write(postBytes, 0, postBytes.Length);

                                try
                                {
                                    using (WebResponse response = webRequest.GetResponse())
                                    {
                                        Log.Verbose("Response received - parsing");

                                        // Attachments are uploaded only after the email POST has
                                        // succeeded, because they need the task ids from its
                                        // reply.
                                        if (attachmentsList != null && attachmentsList.Count > 0)
                                        {
                                            try
                                            {
                                                Log.DebugFormat("Uploading {0} attachments", attachmentsList.Count);
                                                using (StreamReader reader = new StreamReader(((HttpWebResponse)response).GetResponseStream(), encoding))
                                                {
                                                    string responseResult = reader.ReadToEnd();
                                                    // The reply must be a JSON object. Any other shape
                                                    // makes the cast throw, which the surrounding
                                                    // handler logs; the method still returns true.
                                                    Newtonsoft.Json.Linq.JObject responseResultObject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(responseResult);
                                                    var responseResultDict = responseResultObject.ToObject<Dictionary<string, object>>();

                                                    string taskIds = "";
                                                    // If "task_ids_str" is absent, taskIds stays "" and
                                                    // every file is still uploaded, with an empty
                                                    // task_ids field.
                                                    if (responseResultDict.ContainsKey("task_ids_str"))
                                                    {
                                                        taskIds = responseResultDict["task_ids_str"].ToString();
                                                    }

                                                    if (!string.IsNullOrEmpty(responseResult))
                                                    {
                                                        for (int i = 0; i < attachmentsList.Count; i++)
                                                        {
                                                            // Each file is sent under its full path. The boolean
                                                            // result is not collected, so a failed upload does
                                                            // not change this method's return value.
                                                            UploadAttachmentViaV2API(Path.GetFileName(attachmentsList[i]), attachmentsList[i], taskIds);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Unexpected - null responseResult");
                                                    }
                                                }
                                            }
                                            catch (Exception xAttachUpload)
                                            {
                                                Log.Error(xAttachUpload);
                                            }
                                        }

                                        result = true;

                                        Log.Info("Returning {0}", result);

                                        return result;
                                    }
                                }
                                catch (WebException xWebRequest)
                                {
                                    Log.Error(xWebRequest);
                                    Log.Error(string.Format("Status: {0} (Source: {1})", xWebRequest.Status, xWebRequest.Source));
                                    Log.Error(string.Format("Response: {0}", xWebRequest.Response));

                                    // Proxy failures are detected by message text,
                                    // case-insensitively. The retry uses the system proxy with the
                                    // current user's default credentials.
                                    if (xWebRequest.Message.ToLower().Contains("proxy authentication required"))
                                    {
                                        // try again with default proxy credentials
                                        Log.Warn("Proxy Authentication Required (after GetResponse), Default Credentials Used; resending POST command");
                                        proxy = WebRequest.GetSystemWebProxy();
                                        proxy.Credentials = CredentialCache.DefaultCredentials;

                                        continue;
                                    }
                                    else
                                    {
                                        // Any other web error ends the method with result still
                                        // false.
                                        Log.Error("Leaving");
                                        return result;
                                    }
                                }
                            }
                        }
                        catch (WebException xWebRequest)
                        {
                            Log.Error(xWebRequest);
                            Log.Error(string.Format("Status: {0} (Source: {1})", xWebRequest.Status, xWebRequest.Source));
                            Log.Error(string.Format("Response: {0}", xWebRequest.Response));

                            if (xWebRequest.Message.ToLower().Contains("proxy authentication required"))
                            {
                                // try again with default proxy credentials
                                Log.Warn("Proxy Authentication Required, Default Credentials Used; resending POST command");
                                proxy = WebRequest.GetSystemWebProxy();
                                proxy.Credentials = CredentialCache.DefaultCredentials;

                                continue;
                            }
                            else
                            {
                                Log.Error("Leaving");
                                return result;
                            }
                        }
                    }
                }
                catch (Exception xAddEmail)
                {
                    Log.Error(xAddEmail);
                    return result;
                }
            }
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors. The upload
        /// methods install it as the process-wide validation callback.
        /// </summary>
        public static bool CertificateCheck(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns false and shows a warning as soon as one selected attachment exceeds 5,000,000
        /// bytes, or when the sum exceeds 25,000,000 bytes. For example, six files of 4,800,000
        /// bytes pass one by one but total 28,800,000 and fail. SelectedAttachmentIDs,
        /// AttachmentsData and MailItemForAddToSF must already be set; a null there throws to the
        /// caller.
        /// </summary>
        internal bool CheckSelectedAttachmentSizes()
        {
            using (Log.VerboseCall())
            {
                int totalBytes = 0;
                double megaBytes = 0;

                Outlook.Attachments attachments = MailItemForAddToSF.Attachments;

                Log.VerboseFormat("Checking {0} attachments", SelectedAttachmentIDs.Count);
                foreach (string guid in SelectedAttachmentIDs)
                {
                    Log.VerboseFormat("Comparing with {0} cached attachments", AttachmentsData.Count);
                    foreach (AttachmentData attachmentData in AttachmentsData)
                    {
                        if (attachmentData.Guid == guid)
                        {
                            Outlook.Attachment currentAttachment = null;
                            // The Outlook collection indexer is given the file name, so the
                            // attachment is found by name. Two attachments sharing a name resolve
                            // to the same one.
                            currentAttachment = attachments[attachmentData.FileName];

                            if (currentAttachment == null)
                            {
                                Log.ErrorFormat("Attachment is null for file '{0}; skipping", attachmentData.FileName);
                                // Moves on to the next cached entry, so a missing attachment adds
                                // nothing to the total.
                                continue;
                            }

                            try
                            {
                                Log.VerboseFormat("Checking size: {0}", currentAttachment.Size);

                                //  5 MB individual limit comes from https://help.salesforce.com/s/articleView?id=000384490&type=1
                                if (currentAttachment.Size > 5000000)
                                {
                                    // Shown in binary megabytes with two decimals. For example,
                                    // 6,000,000 bytes gives 6,000,000 / 1,048,576 = 5.72.
                                    megaBytes = Math.Round(currentAttachment.Size / 1048576.0, 2);

                                    MessageBox.Show(string.Format("The size ({1} MB) of attachment '{0}' exceeds the maximum of 5 MB. Please try again.", currentAttachment.FileName, megaBytes), "Invalid Attachment Size", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                                    Log.ErrorFormat("Invalid file size for attachment '{0}'", currentAttachment.FileName);

                                    return false;
                                }

                                // An attachment whose Size throws is logged and skipped, so it
                                // does not count toward the total.
                                totalBytes += currentAttachment.Size;
                            }
                            catch (Exception getSizeAttachment)
                            {
                                Log.Error(getSizeAttachment);
                                continue;
                            }
                        }
                    }
                }

                try
                {
                    Log.DebugFormat("Checking total attachment size: {0}", totalBytes);

                    //  25 MB total limit comes from https://help.salesforce.com/s/articleView?id=000384490&type=1
                    if (totalBytes > 25000000)
                    {
                        MessageBox.Show("All selected attachments exceeds the maximum of 25 MB total. Please try again.", "Invalid Attachment Size Total", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Log.ErrorFormat("Attachment size exceeded 25MB: {0}", totalBytes);
                        return false;
                    }
                }
                catch (Exception xGetTotalSize)
                {
                    Log.Error(xGetTotalSize);
                }

                // Also reached when nothing was selected or nothing matched, because an empty
                // total passes.
                return true;
            }
        }

        /// <summary>
        /// Reads hidden inputs from the page the add form produced. The redirect flag and who_id
        /// are only logged. TaskIDs and SelectedAttachmentIDs are the state later upload methods
        /// use. defaultValue is the value attribute from the markup, not text a script may have
        /// changed.
        /// </summary>
        internal void GetAttachmentData(WebBrowser webBrowserAddToSF)
        {
            using (Log.DebugCall())
            {
                string whoId = "";

                HtmlElement element = null;
                HTMLInputElementClass inputElement = null;

                try
                {
                    element = webBrowserAddToSF.Document.GetElementById("force_redirect_to_save_and_send_complete");

                    if (element != null)
                    {
                        inputElement = (HTMLInputElementClass)element.DomElement;

                        // When the redirect flag is "true", who_id is not read at all.
                        if (inputElement.defaultValue == "true")
                        {
                            Log.Info("forceRedirect = true");
                        }
                        else
                        {
                            element = null;
                            inputElement = null;
                            element = webBrowserAddToSF.Document.GetElementById("who_id");

                            if (element != null)
                            {
                                inputElement = (HTMLInputElementClass)element.DomElement;

                                whoId = inputElement.defaultValue;

                                Log.InfoFormat("whoID = {0}", whoId);
                            }
                            else
                            {
                                Log.Error("Could not find element 'who_id'");
                            }
                        }
                    }
                    else
                    {
                        Log.Error("Could not find element 'force_redirect_to_save_and_send_complete'");
                    }
                }
                catch (Exception xForceRedirect)
                {
                    Log.Error(xForceRedirect);
                }

                element = null;
                inputElement = null;

                // If either input is missing, the method returns early and leaves TaskIDs or
                // SelectedAttachmentIDs at their earlier values, possibly null.
                element = webBrowserAddToSF.Document.GetElementById("task_ids");
                if (element == null)
                {
                    Log.ErrorFormat("Could not retrieve 'task_ids' element on page {0}", webBrowserAddToSF.Url);
                    return;
                }

                inputElement = (HTMLInputElementClass)element.DomElement;
                TaskIDs = inputElement.defaultValue;

                element = null;
                inputElement = null;

                element = webBrowserAddToSF.Document.GetElementById("selected_attachments");
                if (element == null)
                {
                    Log.ErrorFormat("Could not retrieve 'selected_attachments' element on page {0}", webBrowserAddToSF.Url);
                    return;
                }

                inputElement = (HTMLInputElementClass)element.DomElement;
                char delimiterForSplit = ',';

                // For example, "g1,g2" gives ["g1","g2"]. An empty value gives one empty string,
                // which matches no GUID, so nothing is uploaded.
                string[] selectedAttachmentIDs = inputElement.defaultValue.Split(delimiterForSplit);
                // The identity Select only copies the array into a List.
                SelectedAttachmentIDs = selectedAttachmentIDs.Select(attachmentID => attachmentID).ToList();
                Log.InfoFormat("Attachment IDs retrieved: {0}", inputElement.defaultValue);

                element = null;
                inputElement = null;
            }
        }

        /// <summary>
        /// Saves each selected attachment into the user's temp folder under its own file name and
        /// returns the saved paths in selection order. A GUID that matches nothing, or whose save
        /// fails, contributes no path. Needs the same state as CheckSelectedAttachmentSizes.
        /// </summary>
        internal List<string> GetAttachmentFiles()
        {
            using (Log.VerboseCall())
            {
                string localPath = Path.GetTempPath();
                List<string> fileList = new List<string>();

                Outlook.Attachments attachments = MailItemForAddToSF.Attachments;

                Log.VerboseFormat("Preparing {0} attachments to be added to salesforce", SelectedAttachmentIDs.Count);
                foreach (string guid in SelectedAttachmentIDs)
                {
                    Log.VerboseFormat("Comparing with {0} cached attachments", AttachmentsData.Count);
                    foreach (AttachmentData attachmentData in AttachmentsData)
                    {
                        if (attachmentData.Guid == guid)
                        {
                            Outlook.Attachment currentAttachment = null;
                            currentAttachment = attachments[attachmentData.FileName];

                            if (currentAttachment == null)
                            {
                                Log.ErrorFormat("Attachment is null for file '{0}; skipping", attachmentData.FileName);
                                continue;
                            }

                            // For example, an attachment named "report.pdf" goes to the temp
                            // folder as "report.pdf". Two selected attachments with the same name
                            // write to the same path, and both paths are returned.
                            string localFilePath = Path.Combine(localPath, currentAttachment.FileName);

                            // An existing file is removed first. If the delete fails, the error is
                            // logged and SaveAsFile still tries to write over it.
                            if (File.Exists(localFilePath))
                            {
                                try
                                {
                                    File.Delete(localFilePath);
                                    Log.DebugFormat("File '{0}' deleted", localFilePath);
                                }
                                catch (Exception xDelete)
                                {
                                    Log.Error(xDelete);
                                }
                            }

                            try
                            {
                                Log.DebugFormat("Saving file to '{0}'", localFilePath);
                                currentAttachment.SaveAsFile(localFilePath);
                                fileList.Add(localFilePath);
                                // Stops scanning the cache for this GUID once it has been handled,
                                // whether the save succeeded or not.
                                break;
                            }
                            catch (Exception xSaveFile)
                            {
                                Log.Error(xSaveFile);
                                break;
                            }
                        }
                    }
                }

                return fileList;
            }
        }

        /// <summary>
        /// Builds the "&amp;available_attachments[guid]=name" fragment for the add form and
        /// rebuilds AttachmentsData, with a fresh GUID per visible attachment on every call.
        /// Returns "" when there is no mail item or no usable attachment. Because the GUIDs change
        /// on each call, a selection read from an earlier page no longer matches after a second
        /// call.
        /// </summary>
        internal string GetAttachmentParameters()
        {
            using (Log.DebugCall())
            {
                string attachmentParameters = "";
                Outlook.Attachments attachments = null;

                if (MailItemForAddToSF != null)
                {
                    attachments = MailItemForAddToSF.Attachments;
                }

                if (attachments == null)
                {
                    Log.Warn("No attachments to process");
                    return attachmentParameters;
                }

                try
                {
                    AttachmentsData = new List<AttachmentData>();
                    Log.InfoFormat("Checking {0} attachments...", attachments.Count);

                    int i;

                    //start at 1 instead of 0, because MSDN documentation says it's not a zero-based collection
                    for (i = 0; i < attachments.Count; i++)
                    {
                        // Outlook collections are one-based, so the zero-based counter i is
                        // shifted by one here; the log below prints the zero-based i.
                        Outlook.Attachment attachment = attachments[i + 1];

                        Outlook.PropertyAccessor propertyAccessor = null;

                        try
                        {
                            propertyAccessor = attachment.PropertyAccessor;
                        }
                        catch (Exception xPropAccess)
                        {
                            Log.Error(xPropAccess);
                        }

                        // The property is read through the PropertyAccessor by its schema name and
                        // treated as a boolean hidden flag.
                        string attachment_flags = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
                        object isHidden = null;
                        bool bIsHidden = false;

                        try
                        {
                            if (propertyAccessor != null)
                            {
                                try
                                {
                                    isHidden = propertyAccessor.GetProperty(attachment_flags);
                                }
                                catch (Exception)
                                {
                                    // ignore
                                    isHidden = false;
                                }

                                if (isHidden != null)
                                {
                                    // A value that is not a bool makes this cast throw. The outer
                                    // handler then sees bIsHidden still false and keeps the
                                    // attachment.
                                    bIsHidden = (bool)isHidden;
                                }

                                // The accessor is released right after use so the COM object is
                                // not held for the whole loop.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(propertyAccessor);
                                propertyAccessor = null;
                            }

                            try
                            {
                                Log.InfoFormat("Attachment #{0}: FileName: {1}; PathName: {2}; Size: {3}; Type: {4}; BlockLevel: {5}; Hidden: {6}", 
                                    i, 
                                    attachment.FileName, 
                                    attachment.Type == Microsoft.Office.Interop.Outlook.OlAttachmentType.olByReference ? attachment.PathName : "n/a", 
                                    attachment.Size,
                                    attachment.Type, 
                                    attachment.BlockLevel, 
                                    bIsHidden);
                            }
                            catch (Exception xAttachDebug)
                            {
                                Log.Error(xAttachDebug);
                            }

                            if (bIsHidden)
                            {
                                Log.VerboseFormat("Skipping hidden attachment '{0}'", attachment.FileName);
                                continue;
                            }
                        }
                        catch (Exception xHidden)
                        {
                            Log.Error(xHidden);

                            // if it's hidden don't copy it to local path
                            if (bIsHidden)
                            {
                                continue;
                            }
                        }

                        // The default Guid format has no braces, so the two Replace calls leave
                        // the 36-character hyphenated string unchanged.
                        Guid guid = new Guid();
                        guid = Guid.NewGuid();

                        string guidString = guid.ToString().Replace("{", "");
                        guidString = guidString.ToString().Replace("}", "");

                        // Only the query value is encoded. AttachmentData keeps the raw name,
                        // because lookups by name in the Outlook collection need it unencoded.
                        string fileName = TorneLin.CMUtility.HttpUtilityUrlEncode(attachment.FileName);

                        AttachmentData attachmentData = new AttachmentData();
                        attachmentData.FileName = attachment.FileName;
                        attachmentData.Guid = guidString;

                        AttachmentsData.Add(attachmentData);

                        // For example, two visible attachments give
                        // "&available_attachments[g1]=a&available_attachments[g2]=b". The form
                        // sends back the chosen GUIDs in "selected_attachments".
                        attachmentParameters += string.Format("&available_attachments[{0}]={1}", guidString, fileName);

                        Log.DebugFormat("Returning: {0}", attachmentParameters);

                        System.Runtime.InteropServices.Marshal.ReleaseComObject(attachment);
                        attachment = null;
                    }
                }
                catch (Exception xGetAttachments)
                {
                    // An exception part-way through ends the loop, but the fragment and
                    // AttachmentsData entries already built are kept and returned.
                    Log.Error(xGetAttachments);
                }

                attachments = null;
                return attachmentParameters;
            }
        }

        /// <summary>
        /// Returns the client identification query, starting with "?", and caches it. For example,
        /// with product P, version V, no usable OS name and a non-empty cookie, it gives
        /// "?cm_client_identifier=P&amp;cm_client_identifier_version=V&amp;cookies_enabled=true".
        /// Returns "" if building throws.
        /// </summary>
        private string GetBaseQueryString()
        {
            try
            {
                // While the first side-bar load is still pending, cookies_enabled is left out, so
                // the string is rebuilt on later calls until the flag can be included.
                if (string.IsNullOrEmpty(baseQueryString) || !baseQueryString.Contains("&cookies_enabled="))
                {
                    var version = AddinModule.CurrentInstance.GetAddinVersion().ToString();
                    var os = AddinModule.CurrentInstance.OSFriendlyName;
                    // The failure text from the OS-name lookup is replaced by "", so cm_os is
                    // omitted instead of sending that text.
                    if (os.Contains("Could not get Operating System name"))
                    {
                        os = "";
                    }
                    // Only reports whether a cookie exists, as "true" or "false"; the cookie value
                    // itself is not sent.
                    var cookieValue = string.IsNullOrEmpty(AddinModule.CurrentInstance.Cookie) ? "false" : "true";
                    if (AddinModule.CurrentInstance.AwaitingFirstSideBarLoad)
                    {
                        cookieValue = "";
                    }
                    // The product name is the only value appended without URL encoding.
                    baseQueryString = "?cm_client_identifier=" + AddinModule.CurrentInstance.OutlookProductName;
                    baseQueryString += !string.IsNullOrEmpty(version) ? "&cm_client_identifier_version=" + TorneLin.CMUtility.HttpUtilityUrlEncode(version) : "";
                    baseQueryString += !string.IsNullOrEmpty(os) ? "&cm_os=" + TorneLin.CMUtility.HttpUtilityUrlEncode(os) : "";
                    baseQueryString += !string.IsNullOrEmpty(cookieValue) ? "&cookies_enabled=" + TorneLin.CMUtility.HttpUtilityUrlEncode(cookieValue) : "";
                }

                return baseQueryString;
            }
            catch (Exception xQString)
            {
                Log.Error(xQString);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when any DIV has a class attribute exactly "flash_alert" and text other
        /// than the success message. A DIV with several classes, such as "flash_alert x", is not
        /// matched. A DIV that fails the COM cast is logged and skipped.
        /// </summary>
        internal bool HasSFValidationError()
        {
            using (Log.DebugCall())
            {
                bool hasError = false;
                try
                {
                    foreach (HtmlElement div in webBrowserPrivoRia.Document.GetElementsByTagName("DIV"))
                    {
                        try
                        {
                            HTMLDivElementClass divElement = null;
                            divElement = (HTMLDivElementClass)div.DomElement;

                            if (divElement.className == "flash_alert" && divElement.innerText != "Email successfully added to SalesForce!")
                            {
                                hasError = true;
                                break;
                            }
                        }
                        catch (Exception xDivs)
                        {
                            Log.Error(xDivs);
                        }
                    }
                }
                catch (Exception xValidationError)
                {
                    Log.Error(xValidationError);
                }

                return hasError;
            }
        }

        /// <summary>
        /// Appends the body-setting script from resources to the page head, then calls its
        /// SetEmailBody function with a plain-text summary of the message. Any failure, such as a
        /// page without a head element, is logged and the method returns normally.
        /// </summary>
        internal void InjectJavaScript()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    HtmlDocument doc = webBrowserPrivoRia.Document;
                    HtmlElement headElement = doc.GetElementsByTagName("head")[0];
                    HtmlElement scriptSetBody = doc.CreateElement("script");

                    // The script must be in the document before InvokeScript, or the SetEmailBody
                    // call has no function to find.
                    scriptSetBody.SetAttribute("text", Properties.Resources.AddToSalesforceNewFormSetEmailBody);
                    headElement.AppendChild(scriptSetBody);

                    if (webBrowserPrivoRia.Document != null)
                    {
                        object[] args = new object[1];

                        string fromAddress = "";
                        string toAddress = "";

                        // The swapped pair feeds the verbose log line; the injected text is built
                        // from FromAddress and ToAddress directly.
                        if (ReverseRecipients)
                        {
                            fromAddress = ToAddress;
                            toAddress = FromAddress;
                        }
                        else
                        {
                            fromAddress = FromAddress;
                            toAddress = ToAddress;
                        }

                        string ccAddress = this.CcAddresses;
                        string bccAddress = this.BccAddresses;

                        string emailBody = "";

                        // For example, a message with no Cc or Bcc produces "From: F", "To: T",
                        // "Subject: S", each on its own line, then the body right after the
                        // subject line.
                        emailBody = string.Format("From: {1}{0}To: {2}{0}", Environment.NewLine, this.FromAddress, this.ToAddress);

                        // Only an exact empty string skips the line. A null Cc or Bcc still adds a
                        // "Cc: " or "Bcc: " line with nothing after it.
                        if (ccAddress != "")
                        {
                            emailBody += string.Format("Cc: {1}{0}", Environment.NewLine, this.CcAddresses);
                        }

                        if (bccAddress != "")
                        {
                            emailBody += string.Format("Bcc: {1}{0}", Environment.NewLine, this.BccAddresses);
                        }

                        emailBody += string.Format("Subject: {1}{0}{2}", Environment.NewLine, this.Subject, this.Body);

                        Log.VerboseFormat("Injecting: {0}From: {1}{0}To: {2}{0}Subject: {3}{0}", Environment.NewLine, fromAddress, toAddress, this.Subject);

                        args[0] = emailBody;
                        webBrowserPrivoRia.Document.InvokeScript("SetEmailBody", args);
                    }
                    else
                    {
                        Log.Error("Unexpected - null Document object in WebBrowser control");
                    }

                    return;
                }
                catch (Exception xInject)
                {
                    Log.Error(xInject);
                    return;
                }
            }
        }

        /// <summary>
        /// Appends the upload-progress script, then calls its SetUploadProgressDiv function with
        /// the status message. Each call appends another copy of the script to the head.
        /// </summary>
        internal void InjectJavaScriptForAttachmentUploadProgress(string attachmentFileName, int attachmentindex, int attachmentCount)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    HtmlDocument doc = webBrowserPrivoRia.Document;
                    HtmlElement headElement = doc.GetElementsByTagName("head")[0];
                    HtmlElement script = doc.CreateElement("script");

                    script.SetAttribute("text", Properties.Resources.UploadAttachmentsJavaScript);
                    headElement.AppendChild(script);

                    if (webBrowserPrivoRia.Document != null)
                    {
                        string loadingText = string.Format("Uploading attachment '{0}' ({1}/{2})...", attachmentFileName, attachmentindex, attachmentCount);
                        // The message is HTML-encoded before the strong tags are added, so file
                        // names are shown as text. For example, "a<b>.txt" at 2 of 3 becomes
                        // "<strong>Uploading attachment &#39;a&lt;b&gt;.txt&#39;
                        // (2/3)...</strong>".
                        loadingText = string.Format("<strong>{0}</strong>", WebUtility.HtmlEncode(loadingText));

                        object[] args = new object[1];
                        args[0] = loadingText;

                        Log.VerboseFormat("Injecting: {0}", args);
                        webBrowserPrivoRia.Document.InvokeScript("SetUploadProgressDiv", args);
                    }
                    else
                    {
                        Log.Error("Unexpected - null Document object in WebBrowser control");
                    }

                    return;
                }
                catch (Exception xInject)
                {
                    Log.Error("AddToSalesforceHelper.InjectJavaScriptForAttachmentUploadProgress", xInject);
                    return;
                }
            }
        }

        /// <summary>
        /// Sends one file as multipart form data with task_ids, quick_add_attachment=true and an
        /// "upload" file part. Returns true when any non-error response arrives. A non-proxy web
        /// error returns false. A proxy-authentication error with no proxy yet triggers one full
        /// retry through a default-credentials proxy. Other exceptions, such as a missing file,
        /// propagate to the caller.
        /// </summary>
        internal bool UploadAttachmentViaV2API(string fileName, string filePath, string taskIds)
        {
            using (Log.VerboseCall())
            {
                bool retval = false;

                // The boundary uses the current tick count in hex, so separate uploads get
                // different boundaries.
                var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                // Every part begins with CRLF, "--boundary" and CRLF. The CRLF before the first
                // boundary is preamble and is ignored by multipart parsers.
                var migrationBoundry = Encoding.ASCII.GetBytes(string.Format("\r\n--{0}\r\n", boundary));

                // Replaces the validation callback for the whole process, so every later HTTPS
                // connection uses CertificateCheck.
                ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;

                Uri uri = new Uri(AddinModule.CurrentInstance.PrivoRiaURL + "api/v2/salesforce/attachment");

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
                if (uploadProxy != null)
                    webRequest.Proxy = uploadProxy;
                webRequest.Method = "POST";
                string fileContentType = "multipart/form-data; boundary=" + boundary;
                webRequest.ContentType = fileContentType;
                webRequest.UserAgent = "PrivoRia Outlook Agent";
                webRequest.UseDefaultCredentials = true;
                webRequest.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                NameValueCollection postData = new NameValueCollection();
                postData.Add("task_ids", taskIds);
                postData.Add("quick_add_attachment", "true");

                using (Stream stream = webRequest.GetRequestStream())
                {
                    string formItemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

                    // Writes the two text fields as separate parts in insertion order.
                    foreach (string key in postData.Keys)
                    {
                        stream.Write(migrationBoundry, 0, migrationBoundry.Length);
                        string formItem = string.Format(formItemTemplate, key, postData[key]);
                        byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
                        stream.Write(formItemBytes, 0, formItemBytes.Length);
                    }

                    stream.Write(migrationBoundry, 0, migrationBoundry.Length);
                    // The filename header carries the full local path given in filePath.
                    string fileData = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", "upload", filePath, "application/octet-stream");
                    byte[] fileDataBytes = System.Text.Encoding.UTF8.GetBytes(fileData);

                    stream.Write(fileDataBytes, 0, fileDataBytes.Length);

                    // Copy file to a BIG (4096 = sweet spot) buffer and load that buffer
                    FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;

                    // Copies the file in 4096-byte chunks and writes only the bytes each Read
                    // returned, so the last partial chunk is not padded.
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                    }

                    fileStream.Close();

                    // The closing boundary has a trailing "--", which tells the server no more
                    // parts follow.
                    byte[] endMigrationBoundry = Encoding.ASCII.GetBytes(string.Format("\r\n--{0}--\r\n", boundary));
                    stream.Write(endMigrationBoundry, 0, endMigrationBoundry.Length);

                    // The loop body runs at most once: success breaks out, and a web error returns
                    // or recurses.
                    while (true)
                    {
                        try
                        {
                            Log.VerboseFormat("Issuing POST command 'task_ids={0}' to '{1}'", taskIds, uri);

                            using (WebResponse response = (HttpWebResponse)webRequest.GetResponse())
                            {
                                Log.Verbose("Response received - parsing");

                                using (Stream postResult = ((HttpWebResponse)response).GetResponseStream())
                                {
                                    // Success depends only on getting a response stream, not on
                                    // its content.
                                    if (postResult != null)
                                    {
                                        retval = true;
                                    }
                                }
                            }

                            break;
                        }
                        catch (WebException xWebRequest)
                        {
                            Log.Error(xWebRequest);
                            Log.Error(string.Format("Status: {0} (Source: {1})", xWebRequest.Status, xWebRequest.Source));
                            Log.Error(string.Format("Response: {0}", xWebRequest.Response));

                            // The uploadProxy check limits this to one retry. The recursive call
                            // rebuilds the request and re-reads the file with the new proxy, and a
                            // second failure takes the else branch.
                            if (uploadProxy == null && xWebRequest.Message.ToLower().Contains("proxy authentication required"))
                            {
                                Log.Warn("Proxy Authentication Required, Default Credentials Used; resending POST command");
                                WebProxy proxy = new WebProxy();
                                proxy.UseDefaultCredentials = true;
                                uploadProxy = proxy;

                                return UploadAttachmentViaV2API(fileName, filePath, taskIds);
                            }
                            else
                            {
                                Log.Fatal("Leaving");
                                return retval;
                            }
                        }
                    }
                }

                Log.Info("Returning {0}", retval);

                return retval;
            }
        }

        /// <summary>
        /// Same multipart upload as the three-argument overload, but the task ids come from the
        /// TaskIDs property filled by GetAttachmentData. Any exception besides a handled web error
        /// is caught here and returns false instead of propagating.
        /// </summary>
        internal bool UploadAttachmentViaV2API(string fileName, string filePath)
        {
            using (Log.VerboseCall())
            {
                bool retval = false;

                var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                var migrationBoundry = Encoding.ASCII.GetBytes(string.Format("\r\n--{0}\r\n", boundary));

                ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;

                Uri uri = new Uri(string.Format("{0}api/v2/salesforce/attachment", AddinModule.CurrentInstance.PrivoRiaURL));

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
                if (uploadProxy != null)
                    webRequest.Proxy = uploadProxy;

                try
                {
                    webRequest.Method = "POST";
                    string fileContentType = "multipart/form-data; boundary=" + boundary;
                    webRequest.ContentType = fileContentType;
                    webRequest.UserAgent = "PrivoRia Outlook Agent";
                    webRequest.UseDefaultCredentials = true;
                    webRequest.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                    NameValueCollection postData = new NameValueCollection();
                    // A null TaskIDs is written as an empty value by the string formatting below.
                    postData.Add("task_ids", TaskIDs);
                    postData.Add("quick_add_attachment", "true");

                    using (Stream stream = webRequest.GetRequestStream())
                    {
                        string formItemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                        foreach (string key in postData.Keys)
                        {
                            stream.Write(migrationBoundry, 0, migrationBoundry.Length);
                            string formItem = string.Format(formItemTemplate, key, postData[key]);
                            byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
                            stream.Write(formItemBytes, 0, formItemBytes.Length);
                        }
                        stream.Write(migrationBoundry, 0, migrationBoundry.Length);
                        string fileData = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", "upload", filePath, "application/octet-stream");
                        byte[] fileDataBytes = System.Text.Encoding.UTF8.GetBytes(fileData);

                        stream.Write(fileDataBytes, 0, fileDataBytes.Length);

                        // Copy file to a BIG (4096 = sweet spot) buffer and load that buffer
                        FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                        byte[] buffer = new byte[4096];
                        int bytesRead = 0;

                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            stream.Write(buffer, 0, bytesRead);
                        }

                        fileStream.Close();

                        byte[] endMigrationBoundry = Encoding.ASCII.GetBytes(string.Format("\r\n--{0}--\r\n", boundary));
                        stream.Write(endMigrationBoundry, 0, endMigrationBoundry.Length);

                        while (true)
                        {
                            try
                            {
                                Log.VerboseFormat("Issuing POST command 'task_ids={0}' to '{1}'", TaskIDs, uri);

                                using (WebResponse response = (HttpWebResponse)webRequest.GetResponse())
                                {
                                    Log.Verbose("Response received - parsing");

                                    using (Stream postResult = ((HttpWebResponse)response).GetResponseStream())
                                    {
                                        if (postResult != null)
                                        {
                                            retval = true;
                                        }
                                    }
                                    
                                    Log.Info("Returning {0}", retval);

                                    return retval;
                                }
                            }
                            catch (WebException xWebRequest)
                            {
                                Log.Error(xWebRequest);
                                Log.Error(string.Format("Status: {0} (Source: {1})", xWebRequest.Status, xWebRequest.Source));
                                Log.Error(string.Format("Response: {0}", xWebRequest.Response));

                                if (uploadProxy == null && xWebRequest.Message.ToLower().Contains("proxy authentication required"))
                                {
                                    Log.Warn("Proxy Authentication Required, Default Credentials Used; resending POST command");
                                    WebProxy proxy = new WebProxy();
                                    proxy.UseDefaultCredentials = true;
                                    uploadProxy = proxy;

                                    // Recursion uses the same overload, so TaskIDs is read again
                                    // at retry time.
                                    return UploadAttachmentViaV2API(fileName, filePath);
                                }
                                else
                                {
                                    Log.Fatal("Leaving");
                                    return retval;
                                }
                            }
                        }
                    }
                }
                catch (Exception xV2Attachment)
                {
                    Log.Error(xV2Attachment);
                    return false;
                }
            }
        }

        /// <summary>
        /// For each selected GUID, finds the cached entry, saves the attachment to the temp folder,
        /// shows progress and uploads it through the two-argument overload. Returns true only if no
        /// upload returned false. Save or injection exceptions are logged but not counted as
        /// errors. Raises AttachmentsUploadComplete before returning.
        /// </summary>
        internal bool UploadAttachments()
        {
            using (Log.VerboseCall())
            {
                bool result = false;
                string localPath = Path.GetTempPath();

                int errorCount = 0;
                // counter counts attachments reached for upload. It feeds the one-based progress
                // number, so three selected files show 1/3, 2/3, 3/3.
                int counter = 0;

                Outlook.Attachments attachments = MailItemForAddToSF.Attachments;

                Log.VerboseFormat("Uploading {0} attachments", SelectedAttachmentIDs.Count);
                foreach (string guid in SelectedAttachmentIDs)
                {
                    Log.VerboseFormat("Comparing with {0} cached attachments", AttachmentsData.Count);
                    foreach (AttachmentData attachmentData in AttachmentsData)
                    {
                        if (attachmentData.Guid == guid)
                        {
                            Outlook.Attachment currentAttachment = null;
                            currentAttachment = attachments[attachmentData.FileName];

                            if (currentAttachment == null)
                            {
                                Log.ErrorFormat("Attachment is null for file '{0}; skipping", attachmentData.FileName);
                                continue;
                            }

                            string localFilePath = Path.Combine(localPath, currentAttachment.FileName);

                            if (File.Exists(localFilePath))
                            {
                                try
                                {
                                    File.Delete(localFilePath);
                                    Log.DebugFormat("File '{0}' deleted", localFilePath);
                                }
                                catch (Exception xDelete)
                                {
                                    Log.Error(xDelete);
                                }
                            }

                            try
                            {
                                Log.DebugFormat("Saving file to '{0}'", localFilePath);
                                currentAttachment.SaveAsFile(localFilePath);
                                // The total shown is the size of the selection, including IDs that
                                // match no cached attachment, so progress may never reach the
                                // total.
                                InjectJavaScriptForAttachmentUploadProgress(currentAttachment.FileName, counter + 1, SelectedAttachmentIDs.Count);

                                // For example, with three selected files and one upload returning
                                // false, errorCount ends at 1 and the method returns false.
                                if (!UploadAttachmentViaV2API(currentAttachment.FileName, localFilePath))
                                {
                                    errorCount++;
                                    Log.WarnFormat("Total errors: {0}", errorCount);
                                }

                                counter++;
                                // Ends the cache scan for this GUID after one attempt, so each
                                // selected ID is uploaded at most once.
                                break;
                            }
                            catch (Exception xSaveFile)
                            {
                                Log.Error(xSaveFile);
                                break;
                            }
                        }
                    }
                }

                if (errorCount == 0)
                {
                    result = true;
                }

                // Raised before the COM collection is released, so handlers run while the
                // attachments object is still alive.
                OnAttachmentsUploadComplete(new EventArgs());

                try
                {
                    // Releases this method's runtime wrapper for the Outlook attachments
                    // collection. A failure is logged and the result is still returned.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);
                }
                catch (Exception xRelease)
                {
                    Log.Error(xRelease);
                }

                attachments = null;
                return result;
            }
        }
    }
}
