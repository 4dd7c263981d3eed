/*
 * Deserialization shape for overall statistics: for the most-clicked, most-read and most-exported
 * items, TimeInfo entries grouped by day, week and month.
 */
namespace TorneLin.JSONObjects
{
    public class GlobalStats
    {
        public StatsInfo[] most_clicked { get; set; }
        public StatsInfo[] most_read { get; set; }
        public StatsInfo[] most_exported { get; set; }
    }

    public class StatsInfo
    {
        public TimeInfo[] day { get; set; }
        public TimeInfo[] week { get; set; }
        public TimeInfo[] month { get; set; }
    }
}
