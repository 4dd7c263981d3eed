// Stands in for the product backend's stored data: the records the replacement keeps in memory.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>An account; created at sign-in. Unpaid unless a test sets Paid.</summary>
    public class User
    {
        public string Email;
        public bool Paid;
        public bool InternalCommunication;
        public bool AggregateSendOnly;
        public bool ReadTimeEnabled;
        public string CustomUrl;
        public string SfUserId, SfOrgId, SfBccEmail;
    }

    /// <summary>api/v2/salesforce/events: one appointment by entry id.</summary>
    public class SfEvent
    {
        public string EntryId, Sobjects, Owner;
        public JObject Event;
        public DateTime Created, Updated;
        public int Revision;
    }

    /// <summary>add_to_sf (v1 JSON, v2 form, or the add-email page).</summary>
    public class AddToSfRecord
    {
        public string Api, Owner, Sobjects, EmailId, Subject, From, Body;
        public List<string> To = new List<string>(), Cc = new List<string>(), TaskIds = new List<string>();
    }

    /// <summary>api/v2/salesforce/attachment upload.</summary>
    public class AttachmentRecord
    {
        public string TaskIds, QuickAdd, FileName, Owner;
        public byte[] Content;
    }

    /// <summary>api/v1/email/{session}: the sent-email record (fields merged from query and body).</summary>
    public class EmailRecord
    {
        public string Session, Owner;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public DateTime Created, Updated;
        public int PutCount;
    }

    /// <summary>One tracker issued by bulk_generate_trackers.</summary>
    public class Tracker
    {
        public string Token, Session, Recipient, Destination, CampaignUuid;
    }

    /// <summary>One bulk_generate_trackers request and what it issued.</summary>
    public class TrackerRequest
    {
        public string CampaignId, Subject, Owner, SentFrom, ListNames, EmailTemplate, Uuid;
        public bool Aggregate;
        public int EmailCount;
        public List<string> To, Bcc, Links, SocialReactions, EventsManagement;
        public Dictionary<string, string> SessionByRecipient = new Dictionary<string, string>();
    }

    /// <summary>A fetch of a tracking URL (api/v1/tracker, api/v1/read, ratings, ?event_id=).</summary>
    public class TrackerHit
    {
        public string Kind, Session, UserEmail, Link, Destination, CampaignUuid, Checksum;
        public Dictionary<string, string> Query;
        public DateTime Time;
    }

    public class RecipientList
    {
        public int Id;
        public string Owner, Provider, CsvFileName, BodyTemplateFileName;
        public int? BodyTemplateId;
        public List<string> Headers = new List<string>();
        public List<List<string>> Rows = new List<List<string>>();
        public Dictionary<string, string> MergeFields = new Dictionary<string, string>();
    }

    public class Campaign
    {
        public string Id, Owner;
        public int RecipientListId;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public DateTime Created, Updated;
    }

    public class SendStatus
    {
        public string CampaignId, Status, Subject, ErrorMessage, Owner;
        public DateTime Time;
    }

    public class Template
    {
        public int Id;
        public string Name, Owner, Html, Subject;
        public DateTime UpdatedAt;
    }

    /// <summary>A new e-mail session key handed out.</summary>
    public class EmailSessionKey
    {
        public string Session, UserEmail;
    }
}
