/*
 * WPF value converter that shows a bound timestamp as a long date with an ordinal day, such as
 * "Mar 22nd". It returns an empty string when the value is missing or cannot be read as a date.
 * Convert formats the date, and GetDaySuffix supplies the "st", "nd", "rd" or "th" that is spliced
 * in. Conversion back is not supported.
 */
using System;
using System.Windows.Data;

namespace TorneLin.Formatters
{
    public class DateTimeFormatter : IValueConverter
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.DateTimeFormatter");

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                String formattedDate = "";

                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    System.DateTime timeValue;
                    System.DateTime.TryParse(value.ToString(), out timeValue);

                    // A failed TryParse leaves timeValue at DateTime.MinValue, so this check skips
                    // unreadable input and the result stays empty.
                    if (timeValue > System.DateTime.MinValue)
                    {
                        // The pattern holds one literal comma, right after the day number, so
                        // replacing it appends the suffix there: day 22 turns "Mar 22, " into "Mar
                        // 22nd, ".
                        formattedDate = timeValue.ToString("dddd MMM d, yyyy h:mm:ss tt").Replace(",", GetDaySuffix(timeValue.Day) + ",");
                    }
                }

                return formattedDate;
            }
            catch(Exception ex)
            {
                Log.ErrorFormat("Formatters.DateTimeFormatter.Convert", ex.ToString());
                return "";
            }
        }

        private String GetDaySuffix(int day)
        {
            try
            {
                String suffix = "";

                // Days 11, 12 and 13 fall through to the default and get "th".
                switch (day)
                {
                    case 1:
                    case 21:
                    case 31:
                        suffix = "st";
                        break;

                    case 2:
                    case 22:
                        suffix = "nd";
                        break;

                    case 3:
                    case 23:
                        suffix = "rd";
                        break;

                    default:
                        suffix = "th";
                        break;
                }

                return suffix;
            }
            catch(Exception ex)
            {
                Log.ErrorFormat("Formatters.DateTimeFormatter.GetDaySuffix", ex.ToString());
                return "";
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Log.ErrorFormat("Formatters.DateTimeFormatter.ConvertBack", "Method not implemented");
            throw new NotImplementedException();
        }
    }
}
