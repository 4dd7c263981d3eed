/*
 * WPF value converter that shows an element when a bound true/false value matches the expected
 * value given as the converter parameter, and collapses it otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TorneLin.Formatters
{
    public class VisibilityFormatter : IValueConverter
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.VisibilityFormatter");

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                Boolean showValue = false;
                // Both flags default to false, and TryParse also leaves false on unreadable text,
                // so a missing or unreadable value or parameter reads as false.
                Boolean targetValue = false;

                if (parameter != null)
                {
                    Boolean.TryParse(parameter.ToString(), out targetValue);
                }

                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    Boolean.TryParse(value.ToString(), out showValue);
                }

                // With value "True" and no parameter, true does not match false and the result is
                // Collapsed. With parameter "True", the same value gives Visible.
                return ((showValue == targetValue) ? Visibility.Visible : Visibility.Collapsed);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Formatters.VisibilityFormatter.Convert", ex.ToString());
                return Visibility.Visible;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Log.ErrorFormat("Formatters.VisibilityFormatter.ConvertBack", "Method not implemented");
            throw new NotImplementedException();
        }
    }
}
