/*
 * Describes how a recurring appointment appears in JSON: a type string plus a "properties" object
 * holding the pattern fields.
 */
using Newtonsoft.Json;
using System;

namespace TorneLin
{
    public class CMRecurringAppointment
    {
        [JsonProperty("properties")]
        public CMRecurrencePattern RecurrencePattern { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

    }

    /// <summary>
    /// The recurrence pattern, with numeric fields read as integers and both pattern dates parsed
    /// into DateTime by Newtonsoft.Json. A field missing from the JSON keeps its default, such as
    /// 0, false or DateTime.MinValue.
    /// </summary>
    public class CMRecurrencePattern
    {
        [JsonProperty("DayOfMonth")]
        public int DayOfMonth { get; set; }

        [JsonProperty("DayOfWeekMask")]
        public int DayOfWeekMask { get; set; }

        [JsonProperty("Instance")]
        public int Instance { get; set; }

        [JsonProperty("Interval")]
        public int Interval { get; set; }

        [JsonProperty("MonthOfYear")]
        public int MonthOfYear { get; set; }

        [JsonProperty("Occurrences")]
        public int Occurrences { get; set; }

        [JsonProperty("PatternEndDate")]
        public DateTime PatternEndDate { get; set; }

        [JsonProperty("PatternStartDate")]
        public DateTime PatternStartDate { get; set; }

        [JsonProperty("Regenerate")]
        public Boolean Regenerate { get; set; }
    }
}
