/*
 * Deserialization shape for a link reply: a message plus a list of tracked links, each wrapped
 * under a link property and pairing a destination URL with its tracker URL.
 */
using System;

namespace TorneLin.JSONObjects
{
    public class LinkResponse
    {
        public String message { get; set; }
        public CMLinkWrapper[] links { get; set; }
    }

    public class CMLinkWrapper
    {
        public CMLink link { get; set; }
    }

    public class CMLink
    {
        public DateTime created_at { get; set; }
        public String destination_url { get; set; }
        public String email_session_id { get; set; }
        public String id { get; set; }
        public String tracker_url { get; set; }
        public DateTime updated_at { get; set; }
    }
}
