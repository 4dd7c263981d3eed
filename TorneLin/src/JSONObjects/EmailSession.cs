/*
 * Holds a session value and user email read from JSON. ConvertJsonToEmailSession builds it through
 * Json.NET and returns null instead of throwing when the text cannot be converted.
 */
using System;

namespace TorneLin.JSONObjects
{
    public class EmailSession
    {        
        public String session { get; set; }
        public String user_email { get; set; }

        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.EmailSession");

        /// <summary>
        /// converts the provided json string into an object
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static EmailSession ConvertJsonToEmailSession(String json)
        {
            try
            {
                // Every failure is caught below and turned into null after logging, so callers
                // must check the result for null.
                return (EmailSession)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(EmailSession));
            }
            catch (Newtonsoft.Json.JsonSerializationException ex)
            {
                Log.ErrorFormat("EmailSession.ConvertJsonToEmailSession", ex.ToString());
                Log.ErrorFormat("EmailSession.ConvertJsonToEmailSession", "JSON Value: " + json);

                return null;
            }
            catch (Exception ex)
            {
                // Any other exception type is logged in a single entry with the input text
                // appended.
                Log.ErrorFormat("EmailSession.ConvertJsonToEmailSession", ex.ToString() + System.Environment.NewLine + "   [json = " + json + "]");

                return null;
            }
        }
    }
}
