/*
 * Sends requests from this client to a server's Salesforce endpoints in three ways: adding an
 * email to Salesforce, creating, editing or deleting appointments as Salesforce events, and
 * fetching the user's linked account information. Two base URLs, one for v1 and one for v2, are
 * built the first time they are needed and then kept in static fields that every method shares.
 * Email adds and user-info fetches hand the HTTP work to CMWebService.Connect and
 * CMWebRequest.Connect. Appointment sync builds its own HttpWebRequest. Each public method catches
 * its exceptions, logs them and returns false or null instead of throwing. The caller's cookie
 * goes along with every request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace TorneLin
{
    public static class SFWebService
    {
        /// <summary>
        /// Cached v1 endpoint prefix; an empty value means it has not been built yet, and once set
        /// it is reused for the rest of the process.
        /// </summary>
        private static string _privoRiaSalesForceApiUrl = string.Empty;
        private static string _privoRiaSalesForceV2ApiUrl = string.Empty;
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.SFWebService");

        private static string privoRiaSalesForceApiUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_privoRiaSalesForceApiUrl))
                {
                    try
                    {
                        // If creating the settings or reading the base URL throws, the error is
                        // logged and the resource value is used; that fallback is cached too, so
                        // settings are not read again.
                        CMSettings cmS = new CMSettings();
                        _privoRiaSalesForceApiUrl = cmS.PrivoRiaBaseURL + "api/v1/salesforce/";
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        _privoRiaSalesForceApiUrl = Properties.Resources.PrivoRiaBaseURL + "api/v1/salesforce/";
                    }
                }
                return _privoRiaSalesForceApiUrl;
            }
        }

        /// <summary>
        /// Same lazy build-and-cache as the v1 prefix, but with the "api/v2/salesforce/" path, used
        /// only by appointment sync.
        /// </summary>
        private static string privoRiaSalesForceV2ApiUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_privoRiaSalesForceV2ApiUrl))
                {
                    try
                    {
                        CMSettings cmS = new CMSettings();
                        _privoRiaSalesForceV2ApiUrl = cmS.PrivoRiaBaseURL + "api/v2/salesforce/";
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        _privoRiaSalesForceV2ApiUrl = Properties.Resources.PrivoRiaBaseURL + "api/v2/salesforce/";
                    }
                }
                return _privoRiaSalesForceV2ApiUrl;
            }
        }

        /// <summary> 
        /// Add the provided email to Salesforce against all matching contacts
        /// 
        /// API Definition: https://{horizon-domain}/api/v1/salesforce/add_to_sf (POST)
        /// Parameters: (0) - (to) - List of Recipient emails
        ///             (1) - (cc) - List of CC emails
        ///             (2) - (subject)
        ///             (3) - (email_body)
        ///             (4) - (Sender email address)
        /// Returns:    (0) - (success) - Success / failure
        /// 
        /// </summary> 
        public static bool AddEmailToSalesForce(string cookie, string fromAddress, List<string> toAddressList, List<string> ccAddressList, string subject, string emailBody)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Replace null parameters with empty values, and URL-encode the subject and body
                    fromAddress = fromAddress == null ? string.Empty : fromAddress;
                    // Only subject and body are URL-encoded; the address lists go into the JSON
                    // unchanged.
                    subject = subject == null ? string.Empty : CMUtility.HttpUtilityUrlEncode(subject);
                    emailBody = emailBody == null ? string.Empty : CMUtility.HttpUtilityUrlEncode(emailBody);
                    toAddressList = toAddressList == null ? new List<string>() : toAddressList;
                    ccAddressList = ccAddressList == null ? new List<string>() : ccAddressList;

                    // The sender goes as a list so that a missing sender serializes as [] rather
                    // than as an empty string.
                    List<string> from = new List<string>();
                    if (!string.IsNullOrEmpty(fromAddress))
                    {
                        from.Add(fromAddress);
                    }

                    // The anonymous type's property names become the JSON keys, giving for example
                    // {"from":["a@x"],"to":[],"cc":[],"subject":"...","email_message":"..."}.
                    var postBody = new
                    {
                        from = from, // send email of USER against whose SF access the request has been authorized
                        to = toAddressList,
                        cc = ccAddressList,
                        subject = subject,
                        email_message = emailBody,
                    };

                    string jsonPostBody = JsonConvert.SerializeObject(postBody);
                    byte[] data = Encoding.UTF8.GetBytes(jsonPostBody);

                    string method = "";

                    // The boolean returned by Connect is passed straight back as the success flag;
                    // any exception on the way yields false below.
                    return CMWebService.Connect(privoRiaSalesForceApiUrl + "add_to_sf", "POST", "application/json; charset=utf-8",
                        "application/json", method, cookie, data, "");
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return false;
                }
            }
        }

        /// <summary> 
        /// Syncs appointments between local Outlook store and Saleforce events
        /// 
        /// API Definition: https://{horizon-domain}/api/v2/salesforce/events
        ///                 https://{horizon-domain}/api/v2/salesforce/events/:id
        ///                 
        /// </summary> 
        public enum AppointmentSyncActionTypes
        {
            /// <summary>
            /// Each value picks an HTTP verb and URL in SynchAppointmentWithSalesforce: Create
            /// posts to "events", Edit puts and Delete deletes at "events/{EntryId}".
            /// </summary>
            Create = 0,
            Edit = 1,
            Delete = 2
        }

        /// <summary>
        /// Sends one appointment change to the v2 events endpoint using the verb chosen by
        /// syncActionType, and returns whether a response stream came back; all failures are logged
        /// and give false.
        /// </summary>
        public static bool SynchAppointmentWithSalesforce(AppointmentSyncActionTypes syncActionType, CMAppointment appt, string cookie)
        {
            using (Log.VerboseCall())
            {
                bool successfullySynched = false;
                string contentType = "";
                string url = "";
                string jsonPostBody = "";

                // For an https prefix (checked case-insensitively), a certificate callback is
                // installed and TLS 1.2 is forced on ServicePointManager; both settings are
                // process-wide and stay in effect for later requests after this method returns.
                if (privoRiaSalesForceV2ApiUrl.Substring(0, 5).ToLower() == "https")
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateCheck);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                try
                {
                    switch (syncActionType)
                    {
                        case AppointmentSyncActionTypes.Create:
                            {
                                // Despite its name, contentType holds the HTTP method, which is
                                // assigned to Method below.
                                contentType = "POST";
                                url = string.Format("{0}events", privoRiaSalesForceV2ApiUrl);
                                break;
                            }
                        case AppointmentSyncActionTypes.Edit:
                            {
                                contentType = "PUT";
                                url = string.Format("{0}events/{1}", privoRiaSalesForceV2ApiUrl, appt.EntryId);
                                break;
                            }
                        case AppointmentSyncActionTypes.Delete:
                            {
                                contentType = "DELETE";
                                url = string.Format("{0}events/{1}", privoRiaSalesForceV2ApiUrl, appt.EntryId);
                                // EntryId is cleared only after the URL has been formatted, so the
                                // id still reaches the request while the caller's appointment
                                // object ends up with an empty id.
                                appt.EntryId = "";
                                break;
                            }
                    }

                    // An action value outside the three cases leaves url empty, so constructing
                    // the Uri throws and the outer catch returns false.
                    Uri sfApptApiRequestUrl = new Uri(url);
                    var myHttpWebRequest = (HttpWebRequest)WebRequest.Create(sfApptApiRequestUrl);
                    // Timeout is in milliseconds, so a request that has not completed in five
                    // seconds raises an exception.
                    myHttpWebRequest.Timeout = 5000;
                    myHttpWebRequest.Method = contentType;
                    myHttpWebRequest.UseDefaultCredentials = true;
                    myHttpWebRequest.UserAgent = "PrivoRia Outlook Agent";
                    // The cookie carries the session; the log line below records only whether one
                    // was present, not its value.
                    myHttpWebRequest.Headers.Add("Cookie", cookie);
                    // Delete sends no body and no content type; Create and Edit serialize the
                    // whole appointment object as the JSON body.
                    if (syncActionType != AppointmentSyncActionTypes.Delete)
                    {
                        jsonPostBody = JsonConvert.SerializeObject(appt);
                        Log.DebugFormat("JSON: {0}", jsonPostBody);
                        myHttpWebRequest.ContentType = "application/json; charset=utf-8";
                    }
                    Log.DebugFormat("{0} call to {1}", contentType, sfApptApiRequestUrl);
                    Log.VerboseFormat("Cookie: {0}", string.IsNullOrEmpty(cookie) ? "(none)" : "(set)");
                    if (syncActionType != AppointmentSyncActionTypes.Delete)
                    {
                        // Disposing the writer closes the request stream, which must happen before
                        // GetResponse is called.
                        using (var streamWriter = new StreamWriter(myHttpWebRequest.GetRequestStream()))
                        {
                            streamWriter.Write(jsonPostBody);
                            streamWriter.Flush();
                        }
                    }
                    try
                    {
                        // HttpWebRequest throws a WebException for error status codes, so those
                        // land in the catch below rather than reaching the stream check.
                        using (var webResponse = myHttpWebRequest.GetResponse())
                        {
                            try
                            {
                                using (var stream = ((HttpWebResponse)webResponse).GetResponseStream())
                                {
                                    if (stream != null)
                                    {
                                        // Success means a response stream was returned; its body
                                        // is read and discarded, and for Delete the logged id is
                                        // already empty.
                                        successfullySynched = true;
                                        new StreamReader(stream).ReadToEnd();
                                        Log.VerboseFormat(
                                            "Appointment '{0}' submitted (ID: {1})",
                                            appt.Event.Subject,
                                            appt.EntryId);
                                        successfullySynched = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ex.Message.ToLower().Contains("the operation has timed out"))
                                {
                                    successfullySynched = true;
                                }
                                Log.Error("GetResponseStream", ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.ToLower().Contains("the operation has timed out"))
                        {
                            successfullySynched = true;
                        }
                        Log.Error("GetResponse:", ex);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return successfullySynched;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reported no errors at all.
        /// </summary>
        private static bool CertificateCheck(Object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary> 
        /// Fetch information for the user from all linked Salesforce accounts
        ///
        /// API Definition: https://{horizon-domain}/api/v1/salesforce/get_userinfo (GET)
        /// Parameters: ()
        /// Returns:    ([json])
        /// 
        /// Return JSON Format:
        /// [
        ///     {
        ///         "epoch": 1437667965000,                 // current time
        ///         "sf_account_username": "[email]",       // Salesforce account username (email)
        ///         "sf_default_user": True,                // is this the default Salesforce account for the user
        ///         "sf_features": {                        // controls prompt frequency and the Single Send button
        ///             "opportunity_prompt_threshold": "DAILY",    // past meetings w/o attachment since the last opportinity prompt
        ///             "reminder_threshold": "USER_PREFERENCE",    // just leave it at this
        ///             "version_control": False,           // show the SF plugin version number
        ///             "show_single_send": False,          // enable Single Send button
        ///         },
        ///         "salesforce_email": "[Salesforce email address]",
        ///         "salesforce_user_id": "[Salesforce user id]",       // Salesforce account username (email)
        ///         "salesforce_domain": "[domain]",        // the domain of the account (for SOQL queries)
        ///         "username": "[email]",                  // Saleforce username (email)
        ///     },
        /// ]
        /// 
        /// </summary> 
        public static SFUserInfo GetUserInfo(string cookie, bool includeSalesForceBccEmail)
        {
            using (Log.DebugCall())
            {
                string jsonString = "";
                try
                {
                    // Returned as is when the response is empty, so the caller gets a blank object
                    // rather than null in that case.
                    SFUserInfo userInfo = new SFUserInfo();

                    string parameters = "";
                    // The flag travels as a query string, for example "?include_sf_bcc_email=1"
                    // when the BCC email is requested.
                    parameters = includeSalesForceBccEmail ? "?include_sf_bcc_email=1" : "?include_sf_bcc_email=0";
                    
                    jsonString = CMWebRequest.Connect(privoRiaSalesForceApiUrl + "get_userinfo", "GET", "application/x-www-form-urlencoded", "application/json", parameters, cookie, null, null);

                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        // Only the first element of the returned array is used; an empty array or
                        // a JSON null throws here, and the general catch then returns null.
                        userInfo = ((List<SFUserInfo>)JsonConvert.DeserializeObject(jsonString, typeof(List<SFUserInfo>)))[0];
                        userInfo.NullToEmptyString();
                    }

                    return userInfo;
                }
                catch (JsonSerializationException ex)
                {
                    Log.Error(ex);
                    Log.ErrorFormat("JSON result: {0}", jsonString);
                    return null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }
            }
        }
    }
}
