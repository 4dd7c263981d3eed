/*
 * Plain data holders for a template list: a status string plus templates, each with an id, name,
 * update time and username.
 */
using System;

namespace RenvaZo.Objects
{
    public class MMTemplates
    {
        public Template[] templates { get; set; }
        public string status { get; set; }
    }

    public class Template
    {
        public int id { get; set; }
        public string name { get; set; }
        public DateTime updated_at { get; set; }
        public string username { get; set; }
    }
}
