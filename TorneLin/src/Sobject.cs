/*
 * Holds the who and what record ids and types that link an item to other records in JSON.
 */
using Newtonsoft.Json;

namespace TorneLin
{
    public class Sobject
    {
        [JsonProperty("who_id")]
        public string WhoId;

        [JsonProperty("who_type")]
        public string WhoType;

        [JsonProperty("what_id")]
        public string WhatId;

        [JsonProperty("what_type")]
        public string WhatType;
    }
}
