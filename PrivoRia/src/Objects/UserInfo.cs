/*
 * Plain JSON shapes for a user-info reply: a status string and a data object holding an email and
 * an internal-communication flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrivoRia.Objects
{
    public class UserInfo
    {
        public string status { get; set; }
        public Data data { get; set; }
    }

    public class Data
    {
        public bool is_internal_communication { get; set; }
        public string email { get; set; }
    }

}
