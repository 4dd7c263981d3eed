/*
 * Deserialization shapes for one email's statistics: its recipients, basic header information and
 * three lists of tracked actions. EmailActions can sort newest first through CompareTo.
 */
using System;

namespace TorneLin.JSONObjects
{
    public class EmailStats
    {
        public String[] recipients { get; set; }
        /// <summary>
        /// EmailStatsViewModel overwrites each entry's action with the name of the list it came
        /// from.
        /// </summary>
        public EmailActions[] clicks { get; set; }
        public EmailActions[] opens { get; set; }
        public EmailActions[] exports { get; set; }
        public Basic_Info basic_info { get; set; }        
    }

    public class Basic_Info
    {
        public String subject { get; set; }
        public String ipaddress { get; set; }
        public String time { get; set; }
        public String priority { get; set; }
    }

    public class EmailActions : IComparable<EmailActions>
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.EmailActions");

        public DateTime created_at { get; set; }
        public EmailVisitor visitor { get; set; }
        public String action { get; set; }
        public String useragent { get; set; }

        public int CompareTo(EmailActions other)
        {
            try
            {
                if (other == null)
                {
                    return 1;
                }

                // The arguments are reversed so later created_at values sort first. A null other
                // counts as smaller, which puts nulls at the start of an ascending sort.
                return other.created_at.CompareTo(this.created_at);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("EmailStats.EmailActions.CompareTo", ex.ToString());

                return 1;
            }
        }
    }
}
