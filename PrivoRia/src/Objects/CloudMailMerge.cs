/*
 * Defines the data shapes that Newtonsoft.Json maps to and from JSON for a cloud mail merge: the
 * reply to a campaign request, a recipient list reply and its error form, and the campaign payload
 * itself. Each property's JsonProperty attribute fixes its JSON key, so a C# property can be
 * renamed safely, but changing an attribute string changes the wire format.
 * CloudMailMergeEventArgs passes a session ID through a standard event.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PrivoRia.Objects
{
   /// <summary>
   /// Reads the reply to a campaign request; the JSON id comes back as text, and status is kept as
   /// the raw string.
   /// </summary>
   public class CloudMailMergeResponse
   {
      [JsonProperty("id")]
      public string MailMergeCampaignID { get; set; }

      [JsonProperty("status")]
      public string Status { get; set; }
   }

   public class CloudMailMergeEventArgs : EventArgs
   {
      public CloudMailMergeEventArgs(string sessionID)
      {
         this.SessionID = sessionID;
      }

      public string SessionID { get; set; }
   }

   /// <summary>
   /// Reads a successful recipient list reply, whose list details sit in a nested object.
   /// </summary>
   public class CloudMailMergeRecipientListResponse
   {
      [JsonProperty("mail_merge_recipient_list")]
      public MailMergeRecipientList MailMergeRecipientList { get; set; }

      [JsonProperty("status")]
      public string Status { get; set; }
   }

   public class MailMergeRecipientList
   {
      [JsonProperty("id")]
      public int Id { get; set; }

      /// <summary>
      /// Each JSON property name under merge_fields becomes a key, with its value as the string.
      /// </summary>
      [JsonProperty("merge_fields")]
      public Dictionary<string, string> MergeFields { get; set; }

      [JsonProperty("recipients_count")]
      public int RecipientsCount { get; set; }
   }

   /// <summary>
   /// Reads the error form of the recipient list reply, which carries a message in place of the
   /// list.
   /// </summary>
   public class CloudMailMergeRecipientListErrorResponse
   {
      [JsonProperty("message")]
      public string Message { get; set; }

      [JsonProperty("status")]
      public string Status { get; set; }
   }

   public class CloudMailMerge
   {
      /// <summary>
      /// Holds an object of this same type, so the campaign fields can be wrapped under the
      /// mail_merge_campaign key.
      /// </summary>
      [JsonProperty("mail_merge_campaign")]
      public CloudMailMerge MailMergeCampaign { get; set; }

      [JsonProperty("mail_merge_recipient_list_id")]
      public int MailMergeRecipientListId { get; set; }

      [JsonProperty("aggregate")]
      public bool Aggregate { get; set; }

      [JsonProperty("change_key")]
      public string ChangeKey { get; set; }

      [JsonProperty("cm_session_id")]
      public string CmSessionId { get; set; }

      [JsonProperty("list_names")]
      public string DistributionListNames { get; set; }

      [JsonProperty("draft_id")]
      public string DraftId { get; set; }

      [JsonProperty("message_size")]
      public string MessageSize { get; set; }

      [JsonProperty("provider")]
      public string Provider { get; set; }

      /// <summary>
      /// Counts and sizes are kept as strings, so their formatting is left to whoever sets them.
      /// </summary>
      [JsonProperty("mail_merge_email_count")]
      public string RecipientCount { get; set; }

      [JsonProperty("send_at")]
      public string SendAt { get; set; }

      [JsonProperty("subject")]
      public string Subject { get; set; }

      [JsonProperty("track_opens")]
      public bool TrackOpens { get; set; }

      [JsonProperty("track_links")]
      public bool TrackLinks { get; set; }

      [JsonProperty("user_timezone")]
      public string UserTimezone { get; set; }
   }
}
