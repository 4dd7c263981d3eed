/*
 * WPF value converter that labels the bound user-agent string as "Email client: ...". It
 * substitutes "Undetermined" when the value is missing or empty or when conversion fails. The text
 * is shown as is, with no parsing, and converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace TorneLin.Formatters
{
    public class UserAgentFormatter : IValueConverter
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.UserAgentFormatter");

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                String agent = "Undetermined";

                // A value whose string form is empty counts as missing, the same as null.
                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    agent = value.ToString();
                }

                return String.Format("Email client: {0}", agent);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Formatters.UserAgentFormatter.Convert", ex.ToString());
                return "Email client: Undetermined";
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Log.ErrorFormat("Formatters.UserAgentFormatter.ConvertBack", "Method not implemented");
            throw new NotImplementedException();
        }                
    }
}
