/*
 * WPF value converter that tidies a comma-separated location into "Location: ..." text. It drops
 * empty parts and shows "Undetermined" when nothing is left or conversion fails.
 */
using System;
using System.Windows.Data;

namespace TorneLin.Formatters
{
    public class LocationFormatter : IValueConverter
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.LocationFormatter");

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                String location = "";

                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    String[] elements = value.ToString().Split(new char[] { ',' });
                    foreach (String currElement in elements)
                    {
                        // Blank parts are skipped, but kept parts are not trimmed, so "Austin,,TX"
                        // becomes "Austin, TX" while any leading spaces inside a part stay.
                        if (!String.IsNullOrEmpty(currElement.Trim()))
                        {
                            location += currElement + ", ";
                        }
                    }

                    //remove the last comma, if needed
                    location = location.Substring(0, location.Length - 2);                    
                }

                // When every part is blank, location is still empty at the Substring call above,
                // which then throws on a negative length. The catch then returns "Location:
                // Undetermined", the same text as the empty case handled here.
                if(location == "")
                {
                    location = "Undetermined";
                }

                return String.Format("Location: {0}", location);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Formatters.LocationFormatter.Convert", ex.ToString());
                return "Location: Undetermined";
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Log.ErrorFormat("Formatters.LocationFormatter.ConvertBack", "Method not implemented");
            throw new NotImplementedException();
        }
    }
}
