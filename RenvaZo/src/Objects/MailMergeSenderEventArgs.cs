/*
 * Carries the state of a mail-merge send to event handlers: a status value plus whichever counts,
 * recipient or messages fit that status. Each constructor fills one combination of fields and
 * leaves the rest at their defaults, so handlers should read only the fields set for the status
 * they receive.
 */
using System;

namespace RenvaZo.Objects
{
    public class MailMergeSenderEventArgs : EventArgs
    {
        public enum Statuses
        {
            Complete,
            Error,
            NoRecipients,
            Progress,
            Sending,
            TrackersReceived,
        }

        /// <summary>
        /// Get-only, like NumberSent, so it can be given only through the recipient constructor;
        /// otherwise it stays null.
        /// </summary>
        public MailMergeRecipient CurrentMailMergeRecipient { get; }
        public int ErrorCount { get; set; }
        public string ErrorMessage { get; set; }
        public bool FatalError { get; set; }
        public string MessageCaption { get; set; }
        public string MessageText { get; set; }
        public int NumberSent { get; }
        public Statuses SendStatus { get; set; }
        public int TotalEmails { get; set; }
        public int TrackersReceived { get; set; }

        /// <summary>
        /// Text-only form: the counts stay zero and FatalError stays false.
        /// </summary>
        public MailMergeSenderEventArgs(Statuses sendStatus, string messageCaption, string messgeText)
        {
            this.SendStatus = sendStatus;
            this.MessageCaption = messageCaption;
            this.MessageText = messgeText;
        }

        public MailMergeSenderEventArgs(Statuses sendStatus, MailMergeRecipient currentRecipient, int numberSent, int totalEmails)
        {
            this.CurrentMailMergeRecipient = currentRecipient;
            this.NumberSent = numberSent;
            this.TotalEmails = totalEmails;
            this.SendStatus = sendStatus;
        }

        /// <summary>
        /// Summary form with an error count; unlike the error-message constructor, it leaves
        /// FatalError false.
        /// </summary>
        public MailMergeSenderEventArgs(Statuses sendStatus, int numberSent, int totalEmails, int errorCount)
        {
            this.NumberSent = numberSent;
            this.TotalEmails = totalEmails;
            this.SendStatus = sendStatus;
            this.ErrorCount = errorCount;
        }

        public MailMergeSenderEventArgs(Statuses sendStatus, int trackersReceived, int totalEmails)
        {
            this.TrackersReceived = trackersReceived;
            this.TotalEmails = totalEmails;
            this.SendStatus = sendStatus;
        }

        /// <summary>
        /// Only constructor that sets FatalError; it pairs the error message with how many of the
        /// total were sent.
        /// </summary>
        public MailMergeSenderEventArgs(Statuses sendStatus, string errorMessage, int numberSent, int totalEmails)
        {
            this.FatalError = true;
            this.ErrorMessage = errorMessage;
            this.NumberSent = numberSent;
            this.TotalEmails = totalEmails;
            this.SendStatus = sendStatus;
        }
    }
}
