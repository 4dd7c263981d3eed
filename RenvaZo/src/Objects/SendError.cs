/*
 * Records a failed recipient, its index, and the local time at creation; Time can be changed
 * later.
 */
using System;

namespace RenvaZo.Objects
{
    public class SendError
    {
        public SendError(string recipient, int index)
        {
            Recipient = recipient;
            Index = index;
            this.Time = DateTime.Now;
        }

        public int Index { get; }
        public string Recipient { get; }
        public DateTime Time { get; set; }
    }
}
