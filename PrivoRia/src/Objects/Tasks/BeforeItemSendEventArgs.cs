using System;

namespace PrivoRia.Objects.Tasks
{
    /// <summary>
    /// Raised by EmailSender before it sends one queued merge item. Setting Cancel leaves that item
    /// unsent in the delivery folder; the sender goes on with the next one.
    /// </summary>
    internal class BeforeItemSendEventArgs : EventArgs
    {
        public BeforeItemSendEventArgs(string entryId)
        {
            EntryId = entryId;
        }

        /// <summary>
        /// EntryID of the item about to be sent.
        /// </summary>
        public string EntryId { get; private set; }

        public bool Cancel { get; set; }
    }
}
