using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TorneLin
{
    /// <summary>
    /// Sends one request to the PrivoRia web service and returns the response body. A failed call
    /// is recorded in CMTrackingErrors, raises Error and returns an empty string.
    /// </summary>
    public static class CMWebRequest
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.CMWebRequest");

        public static event EventHandler<CMWebServerEventArgs> Error;

        public static CMTrackingErrors CMTrackingErrors { get; } = new CMTrackingErrors();

        /// <summary>
        /// The request goes to url + emailSessionKey + query. postData, when not null, is sent as
        /// the body with contentType.
        /// </summary>
        public static string Connect(string url, string method, string contentType, string accept, string query, string cookie, byte[] postData, string emailSessionKey)
        {
            using (Log.VerboseCall())
            {
                string requestUrl = url + emailSessionKey + query;
                try
                {
                    if (requestUrl.Substring(0, 5).ToLower() == "https")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateCheck);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    var request = (HttpWebRequest)WebRequest.Create(new Uri(requestUrl));
                    request.Method = string.IsNullOrEmpty(method) ? "GET" : method;
                    request.Accept = accept;
                    request.UseDefaultCredentials = true;
                    request.UserAgent = "PrivoRia Outlook Agent";
                    request.Headers.Add("Cookie", cookie);
                    Log.DebugFormat("{0} call to {1}", request.Method, requestUrl);
                    if (postData != null)
                    {
                        request.ContentType = contentType;
                        using (var requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(postData, 0, postData.Length);
                        }
                    }
                    else if (request.Method != "GET" && request.Method != "DELETE")
                    {
                        // A PUT or POST without a body still states its length.
                        request.ContentLength = 0;
                    }
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    var args = new CMWebServerEventArgs(requestUrl, method, ex);
                    lock (CMTrackingErrors)
                    {
                        CMTrackingErrors.Add(args);
                    }
                    Error?.Invoke(null, args);
                    return string.Empty;
                }
            }
        }

        private static bool CertificateCheck(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }

    /// <summary>
    /// A failed call to the web service.
    /// </summary>
    public class CMWebServerEventArgs : EventArgs
    {
        public CMWebServerEventArgs(string url, string method, Exception exception)
        {
            Url = url;
            Method = method;
            Exception = exception;
            Time = DateTime.Now;
        }

        public string Url { get; }
        public string Method { get; }
        public Exception Exception { get; }
        public DateTime Time { get; }
    }

    /// <summary>
    /// The failed web-service calls of this session.
    /// </summary>
    public class CMTrackingErrors : List<CMWebServerEventArgs>
    {
    }
}
