/*
 * Deserialization shapes for a recipient record, whose fields arrive wrapped under an
 * email_recipient property. recipient_email may hold several entries separated by semicolons,
 * which TimeInfoViewModel splits.
 */
using System;

namespace TorneLin.JSONObjects
{
    public class EmailRecipients
    {
        public EmailRecipientInfo email_recipient { get; set; }
    }

    public class EmailRecipientInfo
    {        
        public DateTime created_at { get; set; }
        public String email_session_id { get; set; }
        public String id { get; set; }
        public String recipient_type { get; set; }
        public String recipient_email { get; set; }
        public DateTime updated_at { get; set; }
    }
}
