/*
 * Describes the JSON shape of an appointment that Newtonsoft.Json reads or writes, with its record
 * id, entry id and one nested event. Each member is mapped to a snake_case JSON key.
 */
using Newtonsoft.Json;
using System;

namespace TorneLin
{
    public class CMAppointment
    {
        [JsonProperty("sobjects")]
        public string Sobjects;

        [JsonProperty("entry_id")]
        public string EntryId;

        [JsonProperty("event")]
        public Event2 Event;

        /// <summary>
        /// The event's fields. Start and end times stay as strings, so parsing their date format is
        /// up to the caller. Recurrence holds the nested pattern object.
        /// </summary>
        public class Event2
        {
            [JsonProperty("subject")]
            public string Subject;

            [JsonProperty("description")]
            public string Description;

            [JsonProperty("location")]
            public string Location;

            [JsonProperty("start_date_time")]
            public string StartDateTime;

            [JsonProperty("end_date_time")]
            public string EndDateTime;

            [JsonProperty("is_all_day")]
            public bool IsAllDay;

            [JsonProperty("is_private")]
            public bool IsPrivate;

            [JsonProperty("recurrence")]
            public CMRecurringAppointment Recurrence;

            [JsonProperty("type")]
            public string Type;
        }
    }
}
