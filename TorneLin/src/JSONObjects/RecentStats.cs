/*
 * Deserialization shape holding the list of recent items as TimeInfo entries.
 */
namespace TorneLin.JSONObjects
{
    public class RecentStats
    {
        public TimeInfo[] recent_items { get; set; }
    }
}
