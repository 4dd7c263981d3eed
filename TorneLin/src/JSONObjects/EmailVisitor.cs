/*
 * Deserialization shape for the visitor behind a tracked action, wrapped one level deep under a
 * visitor property. created_at is parsed as a DateTime, while updated_at stays as raw text.
 */
using System;

namespace TorneLin.JSONObjects
{
    public class EmailVisitor
    {
        public visitor visitor { get; set; }
    }

    public class visitor
    {
        public DateTime created_at { get; set; }
        public String city { get; set; }
        public String country { get; set; }
        public String email { get; set; }
        public String id { get; set; }
        public String ip_address { get; set; }
        public String location { get; set; }
        public String notification_id { get; set; }
        public String phone { get; set; }
        public String state { get; set; }
        public String updated_at { get; set; }
        public String user_id { get; set; }
        public String useragent { get; set; }
        public String uuid { get; set; }
    }
}
