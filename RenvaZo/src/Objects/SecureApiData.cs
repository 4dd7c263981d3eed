/*
 * Data shapes for a tracking API. BulkTrackerResponse and UserInfoResponse map JSON keys through
 * Json.NET attributes, BulkTrackerData merges tracker results from several batches, and UserInfo
 * carries an email and a custom API address. Repeated calls to BulkTrackerData.Add build one
 * combined set of recipients, events and reactions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenvaZo.Objects
{
    /// <summary>
    /// Stores the bulk tracker data.
    /// </summary>
    public class BulkTrackerData
    {
        /// <summary>
        /// Default ctor to allocate inner data.
        /// </summary>
        public BulkTrackerData()
        {
            Events = new List<string>();
            SocialReactions = new List<string>();
            Recipients = new List<BulkTrackerRecipient>();
            // Starts with an empty campaign stat rather than null; Add replaces it when the
            // incoming batch carries one.
            CampaignStat = new BulkTrackerResponse.Campaign_Stat();
        }

        public List<string> SocialReactions { get; set; }

        public List<string> Events { get; set; }

        public List<BulkTrackerRecipient> Recipients { get; set; }

        public BulkTrackerResponse.Campaign_Stat CampaignStat { get; set; }

        /// <summary>
        /// Appends the other instance's recipients, events and reactions in order, without removing
        /// duplicates, after recreating any list that is null. For example, Events [a] merged with
        /// [b, c] becomes [a, b, c]. CampaignStat is replaced whenever the incoming one is
        /// non-null, so the last merged batch wins. newTrackers itself must not be null.
        /// </summary>
        public void Add(BulkTrackerData newTrackers)
        {
            if (Recipients == null)
                Recipients = new List<BulkTrackerRecipient>();

            if (newTrackers.Recipients != null)
            {
                int currentLength = Recipients.Count;

                foreach (var newRecp in newTrackers.Recipients)
                {
                    Recipients.Add(newRecp);
                    ++currentLength;
                }
            }

            if (Events == null)
                Events = new List<string>();

            if (newTrackers.Events != null)
            {
                int currentLength = Events.Count;

                foreach (var newEvent in newTrackers.Events)
                {
                    Events.Add(newEvent);
                    ++currentLength;
                }
            }

            if (SocialReactions == null)
                SocialReactions = new List<string>();

            if (newTrackers.SocialReactions != null)
            {
                int currentLength = SocialReactions.Count;

                foreach (var newReaction in newTrackers.SocialReactions)
                {
                    SocialReactions.Add(newReaction);
                    ++currentLength;
                }
            }

            if (CampaignStat == null)
                CampaignStat = new BulkTrackerResponse.Campaign_Stat();

            if (newTrackers.CampaignStat != null)
                CampaignStat = newTrackers.CampaignStat;
        }
    }

    public class BulkTrackerRecipient
    {
        public string Name { get; set; }

        public BulkTrackerResponse.Recipient RecipientData { get; set; }
    }

    public class BulkTrackerResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Json.NET matches the key data by the property name. Each value
        /// holds a session id and its links.
        /// </summary>
        public Dictionary<string, Recipient> data { get; set; }

        [JsonProperty("social_reactions")]
        public string[] SocialReactions { get; set; }

        [JsonProperty("events_management")]
        public string[] Events { get; set; }

        [JsonProperty("campaign_stat")]
        public Campaign_Stat CampaignStat { get; set; }

        public class Link
        {
            [JsonProperty("destination_url")]
            public string DestinationUrl { get; set; }

            [JsonProperty("tracker_url")]
            public string TrackerUrl { get; set; }

            [JsonProperty("checksum")]
            public string CheckSum { get; set; }
        }

        public class Recipient
        {
            [JsonProperty("session_id")]
            public string SessionId { get; set; }

            [JsonProperty("links")]
            public Link[] Links { get; set; }
        }

        /// <summary>
        /// Public fields rather than properties; Json.NET reads and writes public fields too, under
        /// the names given in the attributes.
        /// </summary>
        public class Campaign_Stat
        {
            [JsonProperty("uuid")]
            public string Uuid;

            [JsonProperty("recipients")]
            public int RecipientsCount;

            [JsonProperty("readtime_enable")]
            public bool ReadTime_Enable;
        }
    }

    /// <summary>
    /// Object used to query custom url.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// UserInfo has no JSON attributes, so its property names are used as they stand.
        /// </summary>
        public string Email { get; set; }
        
        public string CustomApiUrl { get; set; }
    }

    public class UserInfoResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("data")]
        public UserInfoRaw data { get; set; }

        /// <summary>
        /// Fields named after the JSON keys they map to.
        /// </summary>
        public class UserInfoRaw
        {
            [JsonProperty("email")]
            public string email;

            [JsonProperty("custom_url")]
            public string custom_url;
        }
    }
}
