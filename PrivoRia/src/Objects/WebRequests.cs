/*
 * Static helpers that call the PrivoRia web API for the add-in: fetch template HTML, list
 * templates, read user info in two shapes, PUT an email record and sign out with DELETE. Each
 * method builds a URL from the configured base URL and installs a process-wide certificate
 * callback when the URL starts with "https". It then sends an HttpWebRequest with a 60-second
 * timeout and the add-in's session cookie and reads the whole response body. Failures are logged
 * and turned into a default result (empty string, null, false or an error out parameter) rather
 * than thrown. UseProxy is shared static state: once PutEmailTest hits a WebException it stays
 * true for later calls.
 */
using RenvaZo.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using TracerX;

namespace PrivoRia.Objects
{
    internal static class WebRequests
    {
        private static readonly Logger Log = Logger.GetLogger("WebRequests");
        /// <summary>
        /// When true, PutEmailTest sends its request through a WebProxy that uses default
        /// credentials; PutEmailTest sets it to true after any WebException, and nothing in this
        /// class resets it.
        /// </summary>
        public static bool UseProxy { get; set; }

        /// <summary>
        /// Returns the raw response body for a template chosen by id and name, or an empty string
        /// when the request fails or the response has no stream.
        /// </summary>
        internal static string GetTemplateHtml(int templateId, string templateName)
        {
            var responseResult = "";
            string url;
            // %5B and %5D are percent-encoded square brackets, so the server sees
            // templates[template_id] and templates[template_name]; only the name needs encoding
            // because the id is an int.
            url = AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + "api/v1/templates/obtain_bee_template?templates%5Btemplate_id%5D=" + templateId + "&templates%5Btemplate_name%5D=" + TorneLin.CMUtility.HttpUtilityUrlEncode(templateName);
            // The Uri is built outside the try, so a malformed base URL throws to the caller
            // instead of yielding "".
            Uri uri = new Uri(url);
            try
            {
                // The callback is assigned on ServicePointManager, so it governs every later HTTPS
                // request in the process, not just this one.
                if (url.Substring(0, 5).ToLower() == "https")
                {
                    ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;
                }

                // Assignment replaces the whole protocol set, limiting every later request in the
                // process to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Timeout = 60000;
                req.Method = "GET";
                req.Accept = "application/json";
                req.UserAgent = "PrivoRia Outlook Agent";
                req.UseDefaultCredentials = true;
                // The session cookie is sent as a raw Cookie header taken from the add-in
                // instance, not through a CookieContainer.
                req.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                // GetResponse throws WebException for error statuses such as 401 or 500, which the
                // catch below turns into the empty result.
                using (var resp = req.GetResponse())
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                            using (var sr = new StreamReader(stream))
                            {
                                string responseString = sr.ReadToEnd();
                                Log.DebugFormat("responseResult: {0}", responseString);
                                responseResult = responseString;
                            }
                    }

                    resp.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return responseResult;
        }

        /// <summary>
        /// Returns the template list for a filter and query, or null on any failure.
        /// </summary>
        internal static MMTemplates GetTemplates(string filter, string query)
        {
            MMTemplates mmtemplates = null;
            string url;
            // Unlike GetTemplateHtml, filter and query are appended without encoding, so callers
            // must pass URL-safe values; for example, a query of "a&b" would reach the server as
            // query=a plus a separate b parameter.
            url = AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + "api/v1/templates.json?filter_by=" + filter + "&query=" + query;
            Uri uri = new Uri(url);
            try
            {
                if (url.Substring(0, 5).ToLower() == "https")
                {
                    ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Timeout = 60000;
                req.Method = "GET";
                req.Accept = "application/json";
                req.UserAgent = "PrivoRia Outlook Agent";
                req.UseDefaultCredentials = true;
                req.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                using (var resp = req.GetResponse())
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                            using (var sr = new StreamReader(stream))
                            {
                                string responseString = sr.ReadToEnd();
                                Log.DebugFormat("responseResult: {0}", responseString);

                                // An empty body makes jsonResult null, and a JSON array or scalar
                                // fails the cast; both throw and end in the catch with a null
                                // result.
                                JObject jsonResult = (JObject)JsonConvert.DeserializeObject(responseString);
                                Log.DebugFormat("jsonResult: {0}", jsonResult);

                                // Json.NET maps the object's properties onto MMTemplates by name.
                                mmtemplates = jsonResult.ToObject<MMTemplates>();
                            }
                    }

                    resp.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return mmtemplates;
        }

        /// <summary>
        /// Reads the current user's info into the local UserInfo shape (status plus data with email
        /// and internal flag); returns null on any failure.
        /// </summary>
        internal static UserInfo GetUserInfo()
        {
            UserInfo userInfo = null;
            string url;
            url = AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + $"api/v1/user/info";
            Uri uri = new Uri(url);
            try
            {
                if (url.Substring(0, 5).ToLower() == "https")
                {
                    ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Timeout = 60000;
                req.Method = "GET";
                req.Accept = "application/json";
                req.UserAgent = "PrivoRia Outlook Agent";
                req.UseDefaultCredentials = true;
                req.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                using (var resp = req.GetResponse())
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                            using (var sr = new StreamReader(stream))
                            {
                                string responseString = sr.ReadToEnd();
                                Log.DebugFormat("responseResult: {0}", responseString);

                                JObject jsonResult = (JObject)JsonConvert.DeserializeObject(responseString);
                                Log.DebugFormat("jsonResult: {0}", jsonResult);

                                userInfo = jsonResult.ToObject<UserInfo>();
                            }
                    }

                    resp.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return userInfo;
        }

        /// <summary>
        /// Same endpoint and steps as GetUserInfo, but maps the JSON onto
        /// RenvaZo.Objects.UserInfo2.
        /// </summary>
        internal static RenvaZo.Objects.UserInfo2 GetUserInfo2()
        {
            RenvaZo.Objects.UserInfo2 userInfo = null;
            string url;
            url = AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + $"api/v1/user/info";
            Uri uri = new Uri(url);
            try
            {
                if (url.Substring(0, 5).ToLower() == "https")
                {
                    ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Timeout = 60000;
                req.Method = "GET";
                req.Accept = "application/json";
                req.UserAgent = "PrivoRia Outlook Agent";
                req.UseDefaultCredentials = true;
                req.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                using (var resp = req.GetResponse())
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                            using (var sr = new StreamReader(stream))
                            {
                                string responseString = sr.ReadToEnd();
                                Log.DebugFormat("responseResult: {0}", responseString);

                                JObject jsonResult = (JObject)JsonConvert.DeserializeObject(responseString);
                                Log.DebugFormat("jsonResult: {0}", jsonResult);

                                userInfo = jsonResult.ToObject<RenvaZo.Objects.UserInfo2>();
                            }
                    }

                    resp.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return userInfo;
        }
 

        /// <summary>
        /// Sends a PUT with the serialized request body and reports results only through out
        /// parameters. It makes at most two attempts: after the first WebException it sets UseProxy
        /// and retries, and a second WebException ends the loop. statusCode and statusDescription
        /// are set only when a response arrives. A retry that succeeds leaves error holding the
        /// first attempt's text, so a non-empty error does not by itself mean the call failed.
        /// </summary>
        internal static void PutEmailTest(string url, string cookie, string query, PUTEmailRequest json, out string error, out string statusCode, out string statusDescription)
        {
            using (Log.InfoCall())
            {
                // Becomes true after the first failed attempt; it marks the retry and stops a
                // third attempt.
                var firstRun = false;

                error = "";
                statusCode = "";
                statusDescription = "";

                Log.InfoFormat("Call: {0}; Query: {1}", url, query);

                try
                {
                    Uri uri;
                    if (!string.IsNullOrEmpty(query))
                    {
                        uri = new Uri(url + "email/" + query);
                    } else
                    {
                        uri = new Uri(url + "email");
                    }

                    // This method does not set SecurityProtocol, so it uses whatever the process
                    // currently holds, such as TLS 1.2 if another method here ran first.
                    if (url.Substring(0, 5).ToLower() == "https")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;
                    }

                    // Runs at most twice: it breaks on success, and on a second failure.
                    while (true)
                    {

                        // A fresh request is built on each pass because an HttpWebRequest cannot
                        // be sent again once its stream or response has been used.
                        var req = (HttpWebRequest)WebRequest.Create(uri);
                        req.Timeout = 60000;
                        req.Method = "PUT";
                        req.ContentType = "application/x-www-form-urlencoded";
                        req.Accept = "application/json";
                        req.UserAgent = "PrivoRia Outlook Agent";
                        req.UseDefaultCredentials = true;
                        req.Headers.Add("Cookie", cookie);

                        // UseProxy may already be true from an earlier call, in which case the
                        // first attempt also goes through the proxy and logs "Using proxy".
                        if (UseProxy)
                        {
                            if (firstRun == true)
                            {
                                Log.Warn("Proxy authentication required, using default credentials and resending request...");
                            }
                            else
                            {
                                Log.Verbose("Using proxy");
                            }

                            var proxy = new WebProxy
                            {
                                UseDefaultCredentials = true
                            };
                            req.Proxy = proxy;
                        }
                        if (json != null)
                        {
                            // The body is JSON text sent under a form-urlencoded content type, the
                            // same header set above.
                            req.ContentType =  "application/x-www-form-urlencoded";
                            // GetRequestStream sits outside the inner try, so a WebException here
                            // goes to the outer catch and is not retried; disposing the writer
                            // closes the stream before GetResponse.
                            using (StreamWriter jsonStream = new StreamWriter(req.GetRequestStream()))
                            {
                                jsonStream.Write(JsonConvert.SerializeObject(json));
                                jsonStream.Flush();
                            }
                        }

                        try
                        {
                            Log.Debug("Sending web request...");
                            // Any non-success status throws WebException and takes the retry path
                            // below.
                            using (var resp = (HttpWebResponse)req.GetResponse())
                            {
                                Log.Debug(string.Format("Web response received: {0} ({1})", resp.StatusCode, resp.StatusDescription));
                                statusCode = resp.StatusCode.ToString();
                                statusDescription = resp.StatusDescription;
                            }
                            break;
                        }
                        catch (WebException ex)
                        {
                            Log.Error(ex);
                            Log.Error(string.Format("Status: {0} (Source: {1})", ex.Status, ex.Source));
                            Log.Error(string.Format("Response: {0}", ex.Response));
                            // Set for every WebException, not only proxy-authentication failures,
                            // and it stays set for later calls.
                            UseProxy = true;
                            if (firstRun)
                            {
                                Log.Warn("Retry failed - aborting");
                                break;
                            }

                            // Recorded only on the first failure; the interpolated Response is
                            // empty when the server sent none.
                            error = $"{ex.Response}";
                            firstRun = true;
                            // Releases the failed request before the next pass builds a new one.
                            req.Abort();
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Catches failures outside the inner try, such as a bad Uri, serialization
                    // errors or GetRequestStream failures, and puts the full exception text in
                    // error.
                    Log.Error(ex);
                    error = ex.ToString();
                }
            }
        }

        /// <summary>
        /// Sends DELETE to users/sign_out and returns true only when a response stream was read;
        /// error statuses and other exceptions give false.
        /// </summary>
        internal static bool SignOut()
        {
            bool signOutBoolean = false;
            string url;
            url = AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + $"users/sign_out";
            Uri uri = new Uri(url);
            try
            {
                if (url.Substring(0, 5).ToLower() == "https")
                {
                    ServicePointManager.ServerCertificateValidationCallback = CertificateCheck;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Timeout = 60000;
                req.Method = "DELETE";
                req.ContentType = "text/html";
                req.Accept = "*/*;";
                req.UserAgent = "PrivoRia Outlook Agent";
                req.UseDefaultCredentials = true;
                req.Headers.Add("Cookie", AddinModule.CurrentInstance.Cookie);

                using (var resp = req.GetResponse())
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                            using (var sr = new StreamReader(stream))
                            {
                                string responseString = sr.ReadToEnd();
                                Log.DebugFormat("responseResult: {0}", responseString);

                                signOutBoolean = true;
                            }
                    }

                    resp.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return signOutBoolean;
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors; because it is
        /// installed on ServicePointManager, it replaces any other validation callback in the
        /// process.
        /// </summary>
        public static bool CertificateCheck(Object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return (sslPolicyErrors == SslPolicyErrors.None);
        }
    }

    /// <summary>
    /// Json.NET honours DataContract, so only DataMember members are serialized, including these
    /// internal fields, and each keeps its field name as the JSON key.
    /// </summary>
    [DataContract]
    class PUTEmailRequest
    {
        [DataMember]
        internal string cm_subject;
        [DataMember]
        internal string cm_to;
        [DataMember]
        internal string cm_client_identifier;
        [DataMember]
        internal string links;
        [DataMember]
        internal string cm_client_identifier_version;
        [DataMember]
        internal string uuids;
    }
}
