/*
 * Deserialization shape holding the list of priority items as TimeInfo entries.
 */
namespace TorneLin.JSONObjects
{
    public class PriorityStats
    {
        public TimeInfo[] priority_items { get; set; }
    }
}
