/*
 * WPF value converter that turns a bound timestamp into "Opened ..." text, giving the time since
 * then in the largest fitting unit: months, weeks, days, hours, minutes or seconds. Missing or
 * unreadable values give "Opened unknown". A timestamp not yet in the past gives "Not yet opened",
 * without the prefix.
 */
using System;
using System.Windows.Data;

namespace TorneLin.Formatters
{
    public class TimeFormatter : IValueConverter
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.TimeFormatter");

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                String opened = "unknown";

                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    System.DateTime timeValue;
                    System.DateTime.TryParse(value.ToString(), out timeValue);

                    if (timeValue > System.DateTime.MinValue)
                    {
                        // The difference is taken from the local clock. A future timestamp gives a
                        // negative span that fails every positive check below and ends at "Not yet
                        // opened".
                        System.TimeSpan timeDiff = System.DateTime.Now.Subtract(timeValue);

                        // A month is counted as 30 days: 45 days gives 1, "a month ago", and 75
                        // days gives 2, "2 months ago".
                        int monthValue = timeDiff.Days / 30;
                        if (monthValue > 0)
                        {
                            opened = monthValue == 1 ? "a month ago" : monthValue.ToString() + " months ago";
                        }
                        else if (timeDiff.Days > 0)
                        {
                            // Below 30 days, 20 days gives 2 weeks, while 5 days gives 0 weeks and
                            // so falls to "5 days ago".
                            int weekValue = timeDiff.Days / 7;
                            if (weekValue > 0)
                            {
                                opened = weekValue == 1 ? "a week ago" : weekValue.ToString() + " weeks ago";
                            }
                            else
                            {
                                opened = timeDiff.Days == 1 ? "a day ago" : timeDiff.Days.ToString() + " days ago";
                            }
                        }
                        else if (timeDiff.Hours > 0)
                        {
                            // Hours, Minutes and Seconds are components of the span, but since
                            // whole days are zero on these branches they equal the totals. A gap
                            // under one second also ends at "Not yet opened".
                            opened = timeDiff.Hours == 1 ? "an hour ago" : timeDiff.Hours.ToString() + " hours ago";
                        }
                        else if (timeDiff.Minutes > 0)
                        {
                            opened = timeDiff.Minutes == 1 ? "a minute ago" : timeDiff.Minutes.ToString() + " minutes ago";
                        }
                        else if (timeDiff.Seconds > 0)
                        {
                            opened = timeDiff.Seconds == 1 ? "a second ago" : timeDiff.Seconds.ToString() + " seconds ago";
                        }
                        else
                        {
                            opened = "Not yet opened";
                        }
                    }
                }

                if (opened != "Not yet opened") { opened = String.Format("Opened {0}", opened); }
                return opened;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Formatters.TimeFormatter.Convert", ex.ToString());
                return "Opened unknown";
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Log.ErrorFormat("Formatters.TimeFormatter.ConvertBack", "Method not implemented");
            throw new NotImplementedException();
        }
    }
}
