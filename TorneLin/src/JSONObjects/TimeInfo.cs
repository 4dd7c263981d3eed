/*
 * Deserialization shape for one tracked email entry with its action, count, subject, timestamp
 * text, session, flags and recipients. CompareTo orders entries newest first and breaks ties by
 * session.
 */
using System;

namespace TorneLin.JSONObjects
{
    public class TimeInfo : IComparable<TimeInfo>
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.TimeInfo");

        public String action { get; set; }
        public int count { get; set; }
        public String subject { get; set; }
        public String time { get; set; }
        public String session { get; set; }
        /// <summary>
        /// Nullable, so a priority missing from the JSON stays null rather than becoming false.
        /// </summary>
        public Boolean? priority { get; set; }
        public Boolean isVisible { get; set; }
        
        public EmailRecipients[] recipients { get; set; }

        /// <summary>
        /// compare individual TimeInfo objects
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(TimeInfo other)
        {
            try
            {
                if (other == null)
                {
                    return 1;
                }                

                System.DateTime currDate = DateTime.MinValue;
                System.DateTime.TryParse(this.time, out currDate);
                System.DateTime otherDate = DateTime.MinValue;
                System.DateTime.TryParse(other.time, out otherDate);

                // Time is text that is parsed on every comparison, and unreadable text becomes
                // DateTime.MinValue, which sorts last. The reversed arguments put 10:00 before
                // 09:00 on the same day.
                int compareResult = otherDate.CompareTo(currDate);
                
                // both of the items have the same timestamp - sort by session id
                if(compareResult == 0)
                {                    
                    // Ties also sort session in reverse order. If other.session is null, the call
                    // throws and the catch returns 1.
                    compareResult = other.session.CompareTo(this.session);
                }
                
                return compareResult;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("EmailStats.TimeInfo.CompareTo", ex.ToString());

                return 1;
            }
        }      
    }
}
