/*
 * Flattens one TimeInfo into bindable properties and expands its recipient records so each
 * recipient gets its own entry. InitTimeInfo must be called after construction. Until then, or
 * when it is given null, every property keeps its default and EmailRecipients stays null.
 */
using TorneLin.JSONObjects;
using System;
using System.Collections.Generic;

namespace TorneLin.ViewModel
{
    public class TimeInfoViewModel
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.TimeInfoViewModel");

        //attributes
        public String TimeInfoAction { get; set; }
        public int Count { get; set; }
        public String Subject { get; set; }
        public String Time { get; set; }
        public String Session { get; set; }
        public Boolean? IsPriorityItem { get; set; }
        public bool IsVisible { get; set; }
        public List<EmailRecipientInfo> EmailRecipients { get; set; }


        /// <summary>
        /// constructor
        /// </summary>
        public TimeInfoViewModel() { }

        /// <summary>
        /// initialize the TimeINfo into this new object
        /// </summary>
        /// <param name="timeInfo"></param>
        public void InitTimeInfo(String actionDesc, TimeInfo timeInfo)
        {
            try
            {
                if (timeInfo == null)
                {
                    return;
                }

                // A non-empty actionDesc overrides the action carried by the data, so items built
                // from one list share that list's label.
                if(!String.IsNullOrEmpty(actionDesc))
                {
                    this.TimeInfoAction = actionDesc;
                }
                else
                {
                    this.TimeInfoAction = timeInfo.action;
                }
                
                this.Count = timeInfo.count;
                this.Subject = timeInfo.subject;
                this.Time = timeInfo.time;
                this.Session = timeInfo.session;
                this.IsPriorityItem = timeInfo.priority;
                this.IsVisible = timeInfo.isVisible;
                
                // A new list on each call replaces the recipients from any earlier call rather
                // than adding to them.
                EmailRecipients = new List<EmailRecipientInfo>();
                if(timeInfo.recipients != null)                
                {
                    foreach(TorneLin.JSONObjects.EmailRecipients currRecipientInfo in timeInfo.recipients)
                    {                        
                        // A record holding several recipients separated by semicolons is split
                        // into copies. For example, "a;b" gives two entries, "a" and "b", each
                        // with the same id, session, type and timestamps. A trailing semicolon
                        // yields an extra entry with an empty email.
                        String[] recipientRecords = currRecipientInfo.email_recipient.recipient_email.Split(new char[]{';'});
                        if(recipientRecords.Length > 1)
                        {
                            foreach(String currRecord in recipientRecords)
                            {
                                EmailRecipientInfo recpInfo = new EmailRecipientInfo();

                                recpInfo.id = currRecipientInfo.email_recipient.id;
                                recpInfo.email_session_id = currRecipientInfo.email_recipient.email_session_id;
                                recpInfo.recipient_type = currRecipientInfo.email_recipient.recipient_type;
                                recpInfo.created_at = currRecipientInfo.email_recipient.created_at;
                                recpInfo.updated_at = currRecipientInfo.email_recipient.updated_at;                                                               

                                recpInfo.recipient_email = currRecord;

                                EmailRecipients.Add(recpInfo);
                            }   
                        }
                        else
                        {
                            // A single-recipient record is added as the same object, not a copy,
                            // so later edits show in both places.
                            EmailRecipients.Add(currRecipientInfo.email_recipient);
                        }                        
                    }
                }
            }
            catch(Exception ex)
            {
                // A null email_recipient or recipient_email ends up here. The properties set above
                // are kept, and any remaining recipients are skipped.
                Log.ErrorFormat("TimeInfoViewModel.InitTimeInfo [Action: " + actionDesc + "]", ex.ToString());
            }
        }       
    }
}
