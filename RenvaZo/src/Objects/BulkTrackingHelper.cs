/*
 * Talks to a campaign web API through HttpWebRequest for three jobs: posting a campaign's send
 * status, asking for bulk tracker data for its recipients, links, social reactions and events, and
 * reading the signed-in user's custom API URL and email. Each call builds its endpoint from the
 * sender's ApiUrl, forwards the sender's cookie and the Windows logon credentials, and sets the
 * process-wide ServicePointManager certificate callback and TLS 1.2. Request bodies are
 * form-urlencoded ASCII, and replies are read as JSON with Newtonsoft and copied into
 * BulkTrackerData or UserInfo. The static UseProxy flag is shared by all three. GetTrackers and
 * GetUserInfo set it on a proxy-authentication error and call themselves once more, and from then
 * on every request gets a default-credential proxy. Failures caught by the try blocks are logged
 * rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TracerX;

namespace RenvaZo.Objects
{
    /// <summary>
    /// Static helper with no instance state; the only shared state is UseProxy plus the
    /// process-wide ServicePointManager settings that its methods write.
    /// </summary>
    internal static class BulkTrackingHelper
    {
        /// <summary>
        /// Posts the campaign's status and error text to the send-status endpoint and logs the
        /// reply. It returns nothing and has no proxy retry, so callers cannot tell whether the
        /// post was accepted.
        /// </summary>
        internal static void SendResultToServer(MailMergeSender mailMergeSender, string status, string error)
        {
            using (Log.VerboseCall())
            {
                // ApiUrl must be at least five characters long, because Substring(0, 5) throws
                // otherwise, and this test sits outside any try block, so that exception reaches
                // the caller. The comparison ignores case, so "HTTPS" also matches.
                if (mailMergeSender.ApiUrl.Substring(0, 5).ToLower() == "https")
                {
                    // ServicePointManager is process-wide: the callback and the protocol apply to
                    // every later HttpWebRequest in the application domain, not only to this one.
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateCheck); //prevent randonmly closed connection
                    // Plain assignment replaces any other protocols enabled elsewhere in the
                    // process with TLS 1.2 alone.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                // The path is appended directly, so ApiUrl must end with a slash for the result to
                // be the intended endpoint.
                string apiUrl = string.Format("{0}api/v1/mail_merge_campaigns/mail_merge_campaign_send_status", mailMergeSender.ApiUrl);
                // new Uri throws UriFormatException for a malformed ApiUrl, and nothing in this
                // method catches it.
                var uri = new Uri(apiUrl);

                Log.VerboseFormat("Create webRequest: {0}", apiUrl);
                var webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                webRequest.Method = "POST";
                webRequest.UserAgent = "PrivoRia Outlook Agent";
                webRequest.UseDefaultCredentials = true; //use the logged in Windows session
                // The sender's cookie string is sent verbatim as the Cookie header.
                webRequest.Headers.Add("Cookie", mailMergeSender.Cookie);
                webRequest.Timeout = 150000; //2:30, sending the generated tracker urls takes log sometimes

                try
                {
                    // UseProxy is set only by GetTrackers or GetUserInfo after a
                    // proxy-authentication error; once true it stays true, so this post then also
                    // goes through the proxy.
                    if (UseProxy) //you BECAME AUTHENTICATED
                    {
                        Log.Verbose("UseProxy");

                        var proxy = new WebProxy()
                        {
                            UseDefaultCredentials = true
                        };

                        webRequest.Proxy = proxy;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is logged and the request goes out without a proxy.
                    Log.Error(ex);
                }

                Log.Verbose("prepare request");
                // ASCII is used both to encode the body and to read the reply. Any non-ASCII
                // character that is not URL encoded becomes '?', and status and CampaignID are
                // not encoded.
                ASCIIEncoding encoding = new ASCIIEncoding();
                // GetRequestStream is opened before the ContentType is set. This works only
                // because the headers go out lazily.
                using (var postStream = webRequest.GetRequestStream())
                {
                    webRequest.ContentType = "application/x-www-form-urlencoded";

                    var postData = "";

                    try
                    {
                        // Worked example: status "sent", CampaignID 42, Subject "Hello world" and
                        // a null error give
                        // mail_merge_campaign[status]=sent&mail_merge_campaign[id]=42&mail_merge_campaign[subject]=Hello+world&mail_merge_campaign[error_message]=
                        // because UrlEncode turns spaces into '+' and returns null for null, which
                        // Format writes as empty.
                        postData = string.Format("mail_merge_campaign[status]={0}&mail_merge_campaign[id]={1}&mail_merge_campaign[subject]={2}&mail_merge_campaign[error_message]={3}",
                            status,
                            mailMergeSender.CampaignID,
                            HttpUtility.UrlEncode(mailMergeSender.Subject),
                            HttpUtility.UrlEncode(error)
                            );
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        // Returning here leaves the body unwritten; the using block closes the
                        // stream, and no response is ever requested.
                        return;
                    }

                    Log.DebugFormat("Posting to {0} postData={1}", uri, postData);

                    // ASCII uses one byte per character, so the byte count written equals the
                    // length of postData.
                    var postArray = encoding.GetBytes(postData);
                    postStream.Write(postArray, 0, postArray.Length);
                    Log.Verbose("Done");
                }

                Log.Verbose("The 'retry' label");


                try
                {
                    Log.Verbose("Getting response");
                    // The reply text is kept only for the debug log; nothing from it is parsed or
                    // returned.
                    string responseResult = string.Empty;

                    // GetResponse throws WebException for HTTP error status codes as well as for
                    // network failures, so a server error lands in the catch below.
                    using (var webResponse = webRequest.GetResponse())
                    {
                        try
                        {
                            Log.Verbose("Response received - parsing");

                            using (StreamReader r = new StreamReader(((HttpWebResponse)webResponse).GetResponseStream(), encoding))
                            {
                                try
                                {
                                    responseResult = r.ReadToEnd();
                                    Log.DebugFormat("responseResult: {0}", responseResult);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
                catch (WebException webException)
                {
                    // Only WebException is caught here; any other exception from GetResponse
                    // leaves the method.
                    Log.Error(webException);
                    Log.Error(String.Format("Status: {0} (Source: {1})", webException.Status, webException.Source));
                    Log.Error(String.Format("Response: {0}", webException.Response));
                }


            }


        }

        /// <summary>
        /// Serves as the process-wide certificate callback. Returning false for any policy error
        /// makes the TLS handshake fail, which surfaces as a WebException from GetRequestStream or
        /// GetResponse.
        /// </summary>
        private static bool CertificateCheck(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Shared by all three request methods through static storage. It starts false, only the
        /// proxy-authentication branches in GetTrackers and GetUserInfo set it, and nothing in this
        /// class sets it back to false.
        /// </summary>
        private static bool UseProxy { get; set; }

        static readonly Logger Log = TracerX.Logger.GetLogger("RenvaZo.BulkTrackingHelper");


        /// <summary>
        /// Asks the server to generate per-recipient open and link trackers, plus social-reaction
        /// and event trackers, for the campaign. Returns null for an empty address list, when the
        /// server reports "failure", or on any web error other than a first proxy error.
        /// </summary>
        internal static BulkTrackerData GetTrackers(MailMergeSender mailMergeSender, List<string> emailAddresses, int mail_merge_email_count, string listNamesJoined, Dictionary<string, string> socialReactions, Dictionary<string, string> events, string sent_from, bool isAggregated = false, string importedHtml = null)
        {
            using (Log.VerboseCall())
            {
                // A null list throws to the caller, unlike most other failures, because this check
                // sits outside the try block.
                if (emailAddresses == null)
                {
                    throw new ArgumentNullException("emailAddresses");
                }


                // An empty list returns null before any request is made. A list holding only empty
                // strings still goes on and is sent with no to-addresses.
                if (emailAddresses.Count == 0)
                {
                    Log.Warn("no email addresses");
                    return null;
                }

                // Stays null until a parsed reply has passed the failure check, so every early
                // exit before that point yields null.
                BulkTrackerData bulkTrackerData = null;

                try
                {
                    // Inside the try, a malformed ApiUrl, or one shorter than five characters in
                    // the test below, is caught by the outer handler and the method returns null.
                    var uri = new Uri(string.Format("{0}api/v1/mail_merge_campaigns/bulk_generate_trackers", mailMergeSender.ApiUrl));

                    if (mailMergeSender.ApiUrl.Substring(0, 5).ToLower() == "https")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateCheck); //prevent randonmly closed connection
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    Log.Verbose("Create webRequest");
                    var webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                    webRequest.Method = "POST";
                    webRequest.UserAgent = "PrivoRia Outlook Agent";
                    webRequest.UseDefaultCredentials = true; //use the logged in Windows session
                    webRequest.Headers.Add("Cookie", mailMergeSender.Cookie);                    
                    webRequest.Timeout = 150000; //2:30, sending the generated tracker urls takes log sometimes

                    try
                    {
                        // On the recursive call after a proxy error, UseProxy is already true, so
                        // the rebuilt request gets the default-credential proxy here.
                        if (UseProxy) //you BECAME AUTHENTICATED
                        {
                            var proxy = new WebProxy()
                            {
                                UseDefaultCredentials = true
                            };

                            webRequest.Proxy = proxy;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    Log.Verbose("prepare request");
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    // The body is built inside this block, so a failure while building it returns
                    // null after the stream has been opened but before anything is written.
                    using (var postStream = webRequest.GetRequestStream())
                    {
                        webRequest.ContentType = "application/x-www-form-urlencoded";


                        // Each section holds name=value pairs joined by '&'; the Format call below
                        // adds the '&' in front of the optional sections.
                        string addresses = "";
                        string bccAddresses = "";
                        string linkAddresses = "";
                        string postData = "";

                        try
                        {
                            Log.VerboseFormat("handle addresses: count={0}", emailAddresses.Count);

                            // Worked example: ["u1", "u2"] gives
                            // mail_merge_campaign[to_addresses][]=u1&mail_merge_campaign[to_addresses][]=u2,
                            // with the key repeated with [] once for each list item.
                            for (int i = 0; i < emailAddresses.Count; i++)
                            {
                                var em = emailAddresses[i];

                                if (!string.IsNullOrEmpty(em))
                                {
                                    // The "&" separator depends on i, not on whether an earlier
                                    // element was written. If element 0 is empty, the first real
                                    // address gets a leading "&", and a later empty at index 0 can
                                    // make the string lose its start. Addresses are URL encoded,
                                    // like the links.
                                    if (i == 0)
                                    {
                                        addresses = string.Format("mail_merge_campaign[to_addresses][]={0}", HttpUtility.UrlEncode(em));
                                    }
                                        
                                    else
                                    {
                                        addresses += "&" + string.Format("mail_merge_campaign[to_addresses][]={0}", HttpUtility.UrlEncode(em));
                                    }   
                                }
                                else
                                {
                                    Log.Warn("address is null or empty");
                                }   
                            }


                            // The BCC list is optional. When it is null or holds only empty
                            // entries, bccAddresses stays empty and the section is left out of the
                            // body.
                            if (mailMergeSender.BCCToSalesforceAddresses != null)
                            {
                                Log.VerboseFormat("handle BCC addresses: count={0}", mailMergeSender.BCCToSalesforceAddresses.Count);

                                for (int i = 0; i < mailMergeSender.BCCToSalesforceAddresses.Count; i++)
                                {
                                    var em = mailMergeSender.BCCToSalesforceAddresses[i];

                                    if (!string.IsNullOrEmpty(em))
                                    { 
                                        if (i == 0)
                                        {
                                            bccAddresses = string.Format("mail_merge_campaign[bcc_addresses][]={0}", HttpUtility.UrlEncode(em));
                                        }
                                        else
                                        {
                                            bccAddresses += "&" + string.Format("mail_merge_campaign[bcc_addresses][]={0}", HttpUtility.UrlEncode(em));
                                        }
                                    }
                                    else
                                    {
                                        Log.Warn("bcc address is null or empty");
                                    }


                                }
                            }

                            // Links are taken from the sender object rather than from a parameter,
                            // and are sent in list order.
                            if (mailMergeSender.Hyperlinks != null)
                            {
                                Log.VerboseFormat("handle links: count={0}", mailMergeSender.Hyperlinks.Count);

                                for (int i = 0; i < mailMergeSender.Hyperlinks.Count; i++)
                                {

                                    var lnk = mailMergeSender.Hyperlinks[i];

                                    if (!string.IsNullOrEmpty(lnk))
                                    {

                                        if (i == 0)
                                        {
                                            linkAddresses = string.Format("mail_merge_campaign[links][]={0}", HttpUtility.UrlEncode(lnk));
                                        }
                                        else
                                        {
                                            linkAddresses += "&" + string.Format("mail_merge_campaign[links][]={0}", HttpUtility.UrlEncode(lnk));
                                        }
                                    }
                                    else
                                    {
                                        Log.Warn("link is null or empty");
                                    }
                                    
                                }
                            }


                            string socials = "";

                            if (socialReactions != null)
                            {
                                Log.VerboseFormat("handle socialReactionss: count={0}", socialReactions.Keys.Count);

                                // Only the values are sent. The keys are used just to skip entries
                                // with a null or empty key, and the order is the dictionary's
                                // enumeration order.
                                foreach (string key in socialReactions.Keys)
                                {
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                       // A null value encodes to null, so it is sent as an empty
                                       // mail_merge_campaign[social_reactions][]= pair rather than
                                       // skipped.
                                       var socialReaction = HttpUtility.UrlEncode(socialReactions[key]);
                                        socials += string.Format("mail_merge_campaign[social_reactions][]={0}", socialReaction) + "&";
                                    }
                                    else
                                    {
                                        Log.Warn("key is null or empty");
                                    }
                                }
                            }

                            // Each pair was written with a trailing '&'. Removing the last one
                            // leaves, for values "p" and "q",
                            // mail_merge_campaign[social_reactions][]=p&mail_merge_campaign[social_reactions][]=q.
                            if (!string.IsNullOrEmpty(socials) && socials.EndsWith("&"))
                            {
                                socials = socials.Substring(0, socials.Length - 1);
                            }

                            string evs = "";

                            if (events != null)
                            {

                                Log.VerboseFormat("handle events: count={0}", events.Keys.Count);


                                // Events follow the same rules as the social reactions: values
                                // only, keys used just to skip empty ones, and the trailing '&'
                                // removed below.
                                foreach (string key in events.Keys)
                                {
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        var ev = HttpUtility.UrlEncode(events[key]);
                                        evs += string.Format("mail_merge_campaign[events_management][]={0}", ev) + "&";
                                    }
                                    else
                                    {
                                        Log.Warn("key is null or empty");
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(evs) && evs.EndsWith("&"))
                            {
                                evs = evs.Substring(0, evs.Length - 1);
                            }


                            Log.Verbose("prepare request 2");

                            // UrlEncode returns null for a null listNamesJoined or sent_from, and
                            // Format writes that as an empty value, so both fields are always
                            // present, even when empty.
                            var listNamesEnc = HttpUtility.UrlEncode(listNamesJoined);

                            string importedHtmlEnc = "";
                            
                            // A null or empty template leaves email_template in the body with an
                            // empty value.
                            if (!string.IsNullOrEmpty(importedHtml))
                            {
                                importedHtmlEnc = HttpUtility.UrlEncode(importedHtml);
                            }
                                

                            // Placeholders {3}, {4}, {9} and {11} carry their own leading "&" only
                            // when they are non-empty, so that empty sections leave no stray
                            // separators.
                            postData = string.Format("mail_merge_campaign[id]={0}&mail_merge_campaign[subject]={1}&{2}{3}{4}&mail_merge_campaign[aggregate]={5}&mail_merge_campaign[mail_merge_email_count]={6}&mail_merge_campaign[list_names]={7}&mail_merge_campaign[sent_from]={8}{9}&mail_merge_campaign[email_template]={10}{11}",
                                mailMergeSender.CampaignID,
                                HttpUtility.UrlEncode(mailMergeSender.Subject),
                                addresses,
                                string.IsNullOrEmpty(bccAddresses) ? "" : "&" + bccAddresses,
                                string.IsNullOrEmpty(linkAddresses) ? "" : "&" + linkAddresses,
                                isAggregated ? "true" : "false",
                                mail_merge_email_count,
                                listNamesEnc,
                                HttpUtility.UrlEncode(sent_from),
                                string.IsNullOrEmpty(socials) ? "" : "&" + socials,
                                importedHtmlEnc,
                                string.IsNullOrEmpty(evs) ? "" : "&" + evs

                            );
                            

                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            return null;
                        }

                        Log.DebugFormat("Posting to {0}: {1}", uri, postData);

                        // Free-text values are URL encoded before this point. CampaignID is
                        // written without encoding, so a non-ASCII character in it would be sent
                        // as '?'.
                        var postArray = encoding.GetBytes(postData);
                        postStream.Write(postArray, 0, postArray.Length);
                    }

                    // After a 407 the first pass sets UseProxy, and the call is made again with a
                    // new request that is sent through the default-credential proxy.
                    while (true)
                    {
                        try
                        {
                            Log.Verbose("Getting response");
                            string responseResult = string.Empty;

                            // GetResponse throws WebException for a proxy 407 as well as for HTTP
                            // errors and network failures; the catch below tells them apart only
                            // by the exception message.
                            using (var webResponse = webRequest.GetResponse())
                            {
                                try
                                {
                                    Log.Verbose("Response received - parsing");

                                    using (StreamReader r = new StreamReader(((HttpWebResponse)webResponse).GetResponseStream(), encoding))
                                    {
                                        try
                                        {
                                            responseResult = r.ReadToEnd();
                                            Log.DebugFormat("responseResult: {0}", responseResult);

                                            // DeserializeObject yields a JObject only for a JSON
                                            // object. An array, a scalar or empty text leaves
                                            // jsonResult null, and the ToObject call then throws
                                            // into the catch below.
                                            var jsonResult = JsonConvert.DeserializeObject(responseResult) as JObject;
                                            Log.DebugFormat("jsonResult: {0}", jsonResult);

                                            var response = jsonResult.ToObject<BulkTrackerResponse>();

                                            Log.VerboseFormat("Status: {0}", response.Status);

                                            // The comparison is exact, so "Failure" or a missing
                                            // status does not count as failure, and the reply is
                                            // used.
                                            if (response.Status == "failure")
                                            {
                                                Log.Fatal("Leaving - server error");
                                                return null;
                                            }

                                            // The object is created only after the failure check,
                                            // so a "failure" reply returns null rather than an
                                            // empty object.
                                            if (bulkTrackerData == null)
                                            {
                                                bulkTrackerData = new BulkTrackerData();
                                            }

                                            if (response.data != null)
                                            {
                                                // Each entry's key becomes the recipient Name and
                                                // its value the RecipientData; entries with a null
                                                // value are dropped.
                                                foreach (var key in response.data)
                                                {
                                                    if (key.Key != null)
                                                    {
                                                        BulkTrackerResponse.Recipient recipientData = null;
                                                        response.data.TryGetValue(key.Key, out recipientData);

                                                        if (recipientData != null)
                                                        {
                                                            var recipient = new BulkTrackerRecipient();
                                                            recipient.Name = key.Key;
                                                            recipient.RecipientData = recipientData;
                                                            bulkTrackerData.Recipients.Add(recipient);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.Debug("key.Key is null");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Log.Debug("response.data is null");
                                            }

                                            // Null items in the reply's lists are skipped, so the
                                            // lists in BulkTrackerData can be shorter than the
                                            // ones the server sent.
                                            if (response.SocialReactions != null)
                                            {
                                                foreach (var sr in response.SocialReactions)
                                                {
                                                    if (sr != null)
                                                    {
                                                        bulkTrackerData.SocialReactions.Add(sr);
                                                    }
                                                    else
                                                    {
                                                        Log.Debug("sr=null");
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                Log.Debug("response.SocialReactions is null");
                                            }


                                            if (response.Events != null)
                                            {
                                                foreach (var e in response.Events)
                                                {
                                                    if (e != null)
                                                    {
                                                        bulkTrackerData.Events.Add(e);
                                                    }
                                                    else
                                                    {
                                                        Log.Debug("sr=null");
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                Log.Debug("response.Events is null");
                                            }


                                            // When the reply has no CampaignStat, the property
                                            // keeps whatever value BulkTrackerData already had.
                                            if (response.CampaignStat != null)
                                            {
                                                bulkTrackerData.CampaignStat = response.CampaignStat;
                                            }


                                            // On success the method returns from inside the loop,
                                            // and the using blocks close the reader and the
                                            // response.
                                            return bulkTrackerData;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A parsing failure after bulkTrackerData was created
                                            // returns the partly filled object through the break
                                            // below; a failure before that point returns null.
                                            Log.Error(ex);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                            }

                            // Each pass ends either in a return or here, so the loop does not
                            // repeat; a second attempt happens only through the recursive call
                            // below.
                            break;
                        }
                        catch (WebException webException)
                        {
                            Log.Error(webException);
                            Log.Error(String.Format("Status: {0} (Source: {1})", webException.Status, webException.Source));
                            Log.Error(String.Format("Response: {0}", webException.Response));

                            // A 407 is recognised only by the English message text, and only while
                            // UseProxy is false. The nested call therefore cannot recurse again,
                            // which limits the retry to one.
                            if (webException.Message.ToLower().Contains("proxy authentication required") && !UseProxy)
                            {
                                Log.Warn("Proxy Authentication Required, Default Credentials Used; resending POST command");
                                UseProxy = true;
                                // The recursive call rebuilds the body and the request from the
                                // same arguments, and its result, null or data, is returned
                                // unchanged.
                                return GetTrackers(mailMergeSender, emailAddresses, mail_merge_email_count, listNamesJoined, socialReactions, events, sent_from, isAggregated, importedHtml);
                            }
                            else
                            {
                                Log.Fatal("Unknown exception; leaving");
                                // Any other web error, including an HTTP error status from the
                                // server, ends the call with null.
                                return null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached for failures outside the response handling, such as a bad ApiUrl or
                    // an error opening the request stream; the method then returns
                    // bulkTrackerData, which is still null.
                    Log.Error(ex);
                }

                return bulkTrackerData;
            }
        }

        /// <summary>
        /// Reads the signed-in user's custom API URL and email from the server. Returns null on a
        /// server "failure", on a web error other than a first proxy error, or when the reply has no data.
        /// </summary>
        internal static UserInfo GetUserInfo(MailMergeSender mailMergeSender)
        {
            using (Log.VerboseCall())
            {
                UserInfo userInfo = null;
                Log.DebugFormat("mailMergeSender.ApiUrl={0}", mailMergeSender.ApiUrl);

                string url;
                // The "https" test below runs on this full URL, which is always longer than five
                // characters, so a short ApiUrl cannot make Substring throw here.
                url = string.Format("{0}api/v1/user/info", mailMergeSender.ApiUrl);

                // new Uri is outside the try block, so a malformed ApiUrl throws to the caller.
                Uri uri = new Uri(url);

                try
                {
                    if (url.Substring(0, 5).ToLower() == "https")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateCheck); //prevent randonmly closed connection
                    }

                    // TLS 1.2 is selected process-wide here even for an HTTP URL, unlike in the
                    // other two methods.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    var webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                    
                    webRequest.Timeout = 150000; //2:30

                    webRequest.Method = "GET";
                    webRequest.Accept = "application/json"; //from postman generated code
                    webRequest.UserAgent = "PrivoRia Outlook Agent";
                    webRequest.UseDefaultCredentials = true; //use the logged in Windows session
                    webRequest.Headers.Add("Cookie", mailMergeSender.Cookie);

                    ASCIIEncoding encoding = new ASCIIEncoding();

                    // As in GetTrackers, a 407 sets UseProxy and the call is made again once with a
                    // new request object.
                    while (true) //allows a repeat if the response was 407
                    {
                        // The proxy is applied inside the loop, before GetResponse. On the
                        // recursive call after a 407, UseProxy is already true, so the new request
                        // gets the proxy.
                        try
                        {
                            if (UseProxy) //you BECAME AUTHENTICATED
                            {
                                var proxy = new WebProxy()
                                {
                                    UseDefaultCredentials = true
                                };

                                webRequest.Proxy = proxy;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        try
                        {
                            Log.Verbose("Getting response");

                            using (var webResponse = webRequest.GetResponse())
                            {
                                try
                                {
                                    Log.Verbose("Response received - parsing");

                                    using (StreamReader r = new StreamReader(((HttpWebResponse)webResponse).GetResponseStream(), encoding))
                                    {
                                        try
                                        {
                                            var responseResult = r.ReadToEnd();
                                            Log.DebugFormat("responseResult: {0}", responseResult);

                                            // A reply that is not a JSON object leaves jsonResult
                                            // null. The ToObject call then throws, the error is
                                            // logged, and the break below leads to a null result.
                                            var jsonResult = JsonConvert.DeserializeObject(responseResult) as JObject;
                                            Log.DebugFormat("jsonResult: {0}", jsonResult);

                                            var response = jsonResult.ToObject<UserInfoResponse>();

                                            Log.VerboseFormat("Status: {0}", response.Status);

                                            if (response.Status == "failure")
                                            {
                                                Log.Fatal("Leaving - server error");
                                                return null;
                                            }

                                            // custom_url and email are copied even when null. The
                                            // reply was decoded as ASCII, so any non-ASCII
                                            // character in them has already become '?'.
                                            if (response.data != null)
                                            {
                                                if (userInfo == null)
                                                {
                                                    userInfo = new UserInfo();
                                                }
                                                
                                                userInfo.CustomApiUrl = response.data.custom_url;
                                                userInfo.Email = response.data.email;
                               
                                                Log.DebugFormat("CustomApiUrl={0}", userInfo.CustomApiUrl);
                                                Log.DebugFormat("Email={0}", userInfo.Email);
                                            }
                                            else
                                            {
                                                Log.Debug("response.data is null");
                                            }

                                            return userInfo;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Error(ex);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                            }

                            break;
                        }
                        catch (WebException webException)
                        {
                            Log.Error(webException);
                            Log.Error(String.Format("Status: {0} (Source: {1})", webException.Status, webException.Source));
                            Log.Error(String.Format("Response: {0}", webException.Response));

                            // Same one-time 407 handling as in GetTrackers: UseProxy is set before
                            // the recursive call, so the nested call cannot retry again.
                            if (webException.Message.ToLower().Contains("proxy authentication required") && !UseProxy)
                            {
                                Log.Warn("Proxy Authentication Required, Default Credentials Used; resending Get command");
                                UseProxy = true;
                                return GetUserInfo(mailMergeSender);
                            }
                            else
                            {
                                Log.Fatal("Unknown exception; leaving");
                                return null;
                            }
                        }



                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the response handling, such as creating the
                    // request; the method then returns null, because userInfo is set only on the
                    // success path.
                    Log.Error(ex);
                }

                return userInfo;
            }
        }
    }


}
