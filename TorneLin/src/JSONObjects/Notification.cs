using System;
using System.Web;

namespace TorneLin.JSONObjects
{
    /// <summary>
    /// Notification message that can arrive HTML-encoded, with raw quotes inside the subject once
    /// decoded.
    /// </summary>
    public class Notification
    {
        public String cmd { get; set; }
        public String subject { get; set; }
        public String recipient { get; set; }
        public String title { get; set; }

        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.Notification");

        /// <summary>
        /// converts a JSON message into an instance of this class
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Notification ConvertJsonToNotification(String json)
        {
            try
            {
                // The "&quot;" entities are counted before decoding, since once decoded they can
                // no longer be told apart from JSON quotes.
                int foundDoubleQuotes = json.Split(new string[] { "&quot;" }, StringSplitOptions.None).Length - 1;
                json = HttpUtility.HtmlDecode(json);

                // More than 16 encoded quotes is taken to mean the subject itself contains quotes
                // that would break parsing after decoding.
                if (foundDoubleQuotes > 16)
                {
                    /***
                     * {\"title\":\"Browser_Addon_Test_12/21/18_03_24 PM\",\"subject\":\"i am a &quot;mad scientist&quot;\",\"recipient\":\"\"}
                     *  There were 20 instances of the " symbol in this JSON object
                     *  Parsing should end after index = 16 (16 * 6 = 96)
                     */
                    int firstIndex = json.IndexOf("subject\":\"") + "subject\":\"".Length;
                    // The end index stops one character before ",\"recipient\"", which leaves out
                    // the subject's closing quote.
                    int lastIndex = json.IndexOf(",\"recipient\":\"", firstIndex) - 1;
                    String badSubstring = json.Substring(firstIndex, lastIndex - firstIndex);
                    String fixedSubstring = badSubstring.Replace("\"", "\\\"");

                    // Replace acts on every occurrence of that text in the JSON, not only the one
                    // inside the subject.
                    json = json.Replace(badSubstring, fixedSubstring);
                }

                return (Notification)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Notification));                                
            }
            catch (Newtonsoft.Json.JsonSerializationException ex)
            {
                Log.ErrorFormat("Notification.ConvertJsonToNotification", ex.ToString());
                Log.ErrorFormat("Notification.ConvertJsonToNotification", "JSON Value: " + json);

                return null;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Notification.ConvertJsonToNotification", ex.ToString() + System.Environment.NewLine + "   [json = " + json + "]");

                return null;
            }
        }
    }
}
