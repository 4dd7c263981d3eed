using System;

namespace RenvaZo.Objects
{
    /// <summary>
    /// The user info response with the settings and templates of the desktop mail-merge control;
    /// the lower-case names match the JSON keys.
    /// </summary>
    public class UserInfo2
    {
        public string status { get; set; }
        public UserInfo2Data data { get; set; }
    }

    public class UserInfo2Data
    {
        public string email { get; set; }
        public string custom_url { get; set; }
        public bool is_internal_communication { get; set; }
        public bool aggregate_send_only { get; set; }
        public UserInfo2Template[] templates { get; set; }
    }

    public class UserInfo2Template
    {
        public int id { get; set; }
        public string name { get; set; }
        public DateTime updated_at { get; set; }
        public string username { get; set; }
    }
}
