using System;
using System.IO;
using System.Web;

namespace TorneLin
{
    /// <summary>
    /// Stores tracked-email records on the PrivoRia web service. Each call reports whether the
    /// service accepted it.
    /// </summary>
    public static class CMWebService
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.CMWebService");
        private static string _privoRiaEmailApiUrl = string.Empty;

        private static string privoRiaEmailApiUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_privoRiaEmailApiUrl))
                {
                    try
                    {
                        _privoRiaEmailApiUrl = new CMSettings().PrivoRiaBaseURL + "api/v1/email/";
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        _privoRiaEmailApiUrl = Properties.Resources.PrivoRiaBaseURL + "api/v1/email/";
                    }
                }
                return _privoRiaEmailApiUrl;
            }
        }

        /// <summary>
        /// True when the service answered the request with a success status.
        /// </summary>
        public static bool Connect(string url, string method, string contentType, string accept, string query, string cookie, byte[] data, string emailSessionKey)
        {
            int errors = CMWebRequest.CMTrackingErrors.Count;
            string result = CMWebRequest.Connect(url, method, contentType, accept, query, cookie, data, emailSessionKey);
            Log.VerboseFormat("Result: {0}", result);
            return CMWebRequest.CMTrackingErrors.Count == errors;
        }

        /// <summary>
        /// PUTs the sent email's record (subject, recipients, entry id, tracked links and their
        /// uuids) to the email session.
        /// </summary>
        public static bool PutAll(string cookie, string emailSession, string subject, string to, string cc, string bcc, string entryId, string[] links, string[] uuids, string outlookProductName, string version)
        {
            string query = "/?cm_subject=" + HttpUtility.UrlEncode(subject) +
                "&cm_to=" + HttpUtility.UrlEncode(to) +
                "&cm_cc=" + HttpUtility.UrlEncode(cc) +
                "&cm_bcc=" + HttpUtility.UrlEncode(bcc) +
                "&cm_entry_id=" + HttpUtility.UrlEncode(entryId) +
                "&links=" + HttpUtility.UrlEncode(string.Join(",", links ?? new string[0])) +
                "&uuids=" + HttpUtility.UrlEncode(string.Join(",", uuids ?? new string[0])) +
                ClientQuery(outlookProductName, version);
            return Connect(privoRiaEmailApiUrl, "PUT", "application/x-www-form-urlencoded", "application/json", query, cookie, null, emailSession);
        }

        /// <summary>
        /// PUTs the entry id of the sent email ("item|store") to the email session.
        /// </summary>
        public static bool PutEntryId(string cookie, string emailSession, string entryId, string outlookProductName, string version)
        {
            string query = "/?cm_entry_id=" + HttpUtility.UrlEncode(entryId) + ClientQuery(outlookProductName, version);
            return Connect(privoRiaEmailApiUrl, "PUT", "application/x-www-form-urlencoded", "application/json", query, cookie, null, emailSession);
        }

        private static string ClientQuery(string outlookProductName, string version)
        {
            return "&cm_client_identifier=" + HttpUtility.UrlEncode(outlookProductName) +
                "&cm_client_identifier_version=" + HttpUtility.UrlEncode(version);
        }

        /// <summary>
        /// Writes the exit request file that makes a running CMConnect raise Completed.
        /// </summary>
        public static void CMConnectExit()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PrivoRia\\";
                    Directory.CreateDirectory(folderPath);
                    File.WriteAllText(folderPath + "CMConnect_" + Guid.NewGuid() + ".xml", "<request><exit>true</exit></request>");
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
    }
}
