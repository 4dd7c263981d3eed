/*
 * Static helpers for the add-in: an email format check that first converts the domain to its ASCII
 * form, removal and insertion of a tracking image in HTML, the OS name from WMI, URL encoding, and
 * display names for account states. Each method catches its own exceptions and returns a fallback,
 * usually the input unchanged or an empty or false result. IsValidEmail and DomainMapper work as a
 * pair through the static invalidEmail flag.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using TracerX;

namespace TorneLin
{
    public static class CMUtility
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.CMUtility");
        /// <summary>
        /// Reset at the start of each IsValidEmail call, and set by DomainMapper during the
        /// Regex.Replace in that same call when the domain cannot be converted.
        /// </summary>
        private static bool invalidEmail = false;
        private static string characterList = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*()_-+=";

        public static bool IsValidEmail(string strIn)
        {
            try
            {
                CMUtility.invalidEmail = false;

                // Return true if strIn is in valid e-mail format.
                if (string.IsNullOrEmpty(strIn))
                    return false;

                strIn = Regex.Replace(strIn, @"(@)(.+)$", new MatchEvaluator(CMUtility.DomainMapper));

                if (CMUtility.invalidEmail)
                    return false;

                // Original pattern
                return Regex.IsMatch(strIn, @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$", RegexOptions.IgnoreCase);
            }
            catch (System.Exception e)
            {
                Log.Error("CMUtility.IsValidEmail", e);
                return false;
            }
        }

        /// <summary>
        /// Removes img elements whose src starts with the given prefix and returns the changed
        /// HTML, or the input unchanged on error.
        /// </summary>
        public static string RemoveTrackingImageFromHtml(string htmlBody, string urlImagePrefix)
        {
            using (Log.DebugCall()) 
            {
                try
                {
                    string imageLocationString = "src=\"" + urlImagePrefix;

                    // A valid image will have <img src="xwikk?a=GUID&m=DATABASEID"
                    // If missing src, will be <img width="800" ... src="xwiik?a=GUID..." height="274">

                    // This 'for' only exists to prevent the unlikely case of an infinite loop if 1) we find the image location string and
                    // 2) we don't find the matching '<img' or '>'
                    for (int i = 0; htmlBody.Contains(imageLocationString) && i <= 10; i++)
                    {
                        // Each pass works on the first match left. The element runs from the
                        // nearest "<img" before the src text to the first ">" after it.
                        int startOfImageLocationString = htmlBody.IndexOf(imageLocationString);
                        int startOfImgElement = htmlBody.LastIndexOf("<img", startOfImageLocationString);
                        int endOfImgElement = htmlBody.IndexOf('>', startOfImageLocationString + imageLocationString.Length);
                        // The element is removed only when its "<img" starts after position 0 and
                        // a ">" follows the src. Otherwise this pass changes nothing, the src text
                        // stays, and the loop ends after its 11th pass.
                        if (startOfImgElement > 0 && endOfImgElement > startOfImgElement)
                        {
                            string oldValue = htmlBody.Substring(startOfImgElement, endOfImgElement-startOfImgElement+1);
                            // Replace removes every identical copy of this element text, not just
                            // the first.
                            htmlBody = htmlBody.Replace(oldValue, "");
                        }
                    }

                    return htmlBody;
                }
                catch (System.Exception e)
                {
                    Log.Error("CMUtility.RemoveImageFromHtml", e);
                    return htmlBody;
                }
            }
        }

        /// <summary>
        /// Finds "&lt;/body&gt;" ignoring case and inserts the tag just before it. For example,
        /// "&lt;body&gt;x&lt;/body&gt;" has bodyEnd 7 and becomes "&lt;body&gt;x" + tag +
        /// "&lt;/body&gt;". When the tag is missing, or found at position 0, the HTML comes back
        /// unchanged.
        /// </summary>
        public static string InsertTrackingImageIntoHtml(string htmlBody, string imageTag) 
        {
            using (Log.DebugCall()) 
            {
                try
                {
                    int bodyEnd = htmlBody.IndexOf("</body>", 0, System.StringComparison.CurrentCultureIgnoreCase);
                    if (bodyEnd > 0)
                    {
                        // insert before end body tag
                        htmlBody = htmlBody.Substring(0, bodyEnd) + imageTag + htmlBody.Substring(bodyEnd);
                    }
                    else
                    {
                        Log.ErrorFormat("CMUtility.InsertImageIntoHtml (Insert Tracker)", "INFO: Image not inserted, closing </body> tag not found in HTML.");
                    }

                    return htmlBody;
                }
                catch (System.Exception e)
                {
                    Log.Error("CMUtility.InsertImageIntoHtml", e);
                    return htmlBody;
                }
            }
        }

        /// <summary>
        /// Returns the trimmed Caption of the first operating system WMI reports. It returns ""
        /// when none is listed, and a message with the error text when the query fails.
        /// </summary>
        public static string GetOsFriendlyName()
        {
            using (Log.DebugCall()) 
            {
                string result = "";
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                    foreach (ManagementObject os in searcher.Get())
                    {
                        result = os["Caption"].ToString().Trim();
                        break;
                    }
                }
                catch (Exception e) 
                {
                    Log.Error(e);
                    result = string.Format("Could not get Operating System name ({0})", e.Message);
                }

                return result;
            }
        }

        /// <summary>
        /// On an exception the input is returned unencoded.
        /// </summary>
        public static string HttpUtilityUrlEncode(string str)
        {
            try
            {
                return System.Web.HttpUtility.UrlEncode(str);
            }
            catch (System.Exception e)
            {
                Log.ErrorFormat("CMUtility.HttpUtilityUrlEncode", e.ToString());
                return str;
            }
        }

        /// <summary>
        /// Four states get fixed display text. Any other value falls back to its enum name.
        /// </summary>
        public static string GetCMAccountStatusFriendlyName(CMAccountStatus cmAccountStatus) 
        {
            try
            {
                string cmAccountStatusFriendlyName = "";
                switch (cmAccountStatus)
                {
                    case CMAccountStatus.Active: cmAccountStatusFriendlyName = "Signed In (Active)";
                        break;
                    case CMAccountStatus.InActive: cmAccountStatusFriendlyName = "Signed In (InActive)";
                        break;
                    case CMAccountStatus.LoggedOut: cmAccountStatusFriendlyName = "Signed Out";
                        break;
                    case CMAccountStatus.Disconnected: cmAccountStatusFriendlyName = "Disconnected";
                        break;
                    default: cmAccountStatusFriendlyName = cmAccountStatus.ToString();
                        break;
                }

                return cmAccountStatusFriendlyName;
            }
            catch (Exception e)
            {
                CMUtility.Log.Error("CMUtility.GetCMAccountStatusFriendlyName", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Called for the single match in IsValidEmail. It returns "@" followed by the IDN ASCII
        /// form of the domain. If conversion throws ArgumentException, the domain is kept and
        /// invalidEmail is set, which makes IsValidEmail return false. Any other exception returns
        /// an empty string, which removes the "@" part from the address.
        /// </summary>
        private static string DomainMapper(Match match)
        {
            try
            {
                // IdnMapping class with default property values.
                IdnMapping idna = new IdnMapping();

                string domainName = match.Groups[2].Value;
                try
                {
                    domainName = idna.GetAscii(domainName);
                }
                catch (ArgumentException e)
                {
                    CMUtility.Log.ErrorFormat("CMUtility.DomainMapper", e.ToString());
                    CMUtility.invalidEmail = true;
                }
                return match.Groups[1].Value + domainName;
            }
            catch (System.Exception e)
            {
                CMUtility.Log.ErrorFormat("CMUtility.DomainMapper", e.ToString());
                return string.Empty;
            }
        }

    }
}
