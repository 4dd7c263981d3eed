/*
 * WPF value converter that turns a bound count into the label text "Total: N". It reads the value
 * through its string form and shows zero for anything that is not a whole number. It converts only
 * from source to view.
 */
using System;
using System.Windows.Data;

namespace TorneLin.Formatters
{
    public class ActionCountFormatter : IValueConverter
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.ActionCountFormatter");

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int totalCount = 0;
                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    // When parsing fails, TryParse writes 0 into totalCount, so "abc" or "3.5"
                    // both give "Total: 0".
                    int.TryParse(value.ToString(), out totalCount);
                }

                return String.Format("Total: {0}", totalCount);
            }
            catch(Exception ex)
            {
                Log.ErrorFormat("Formatters.ActionCountFormatter.Convert", ex.ToString());
                return "Total: 0";
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Log.ErrorFormat("Formatters.ActionCountFormatter.ConvertBack", "Method not implemented");
            throw new NotImplementedException();
        }
    }
}
