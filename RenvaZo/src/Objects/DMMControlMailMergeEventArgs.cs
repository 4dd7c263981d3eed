/*
 * Carries the data for mail-merge control events. Each constructor fills only the property or pair
 * of properties it takes and leaves the others at their defaults, so a handler must know which
 * constructor the raiser used. The settings class holds four flags, and CloudMailMergeFields pairs
 * a field label with a field name.
 */
using System;

namespace RenvaZo.Objects
{
    public partial class DMMControlMailMergeEventArgs : EventArgs
    {
        public DMMControlMailMergeEventArgs()
        {
        }

        public DMMControlMailMergeEventArgs(DMMControlMailMergeSettings dmmControlMailMergeSettings)
        {
            this.Settings = dmmControlMailMergeSettings;
        }

        public DMMControlMailMergeEventArgs(string mailMergeFieldName)
        {
            this.MailMergeFieldName = mailMergeFieldName;
        }

        /// <summary>
        /// Takes the query first and the filter second, the reverse of the assignment order below.
        /// </summary>
        public DMMControlMailMergeEventArgs(string searchQuery, string searchFilter)
        {
            this.SearchFilter = searchFilter;
            this.SearchQuery = searchQuery;
        }

        /// <summary>
        /// Other constructors leave TemplateId at 0.
        /// </summary>
        public DMMControlMailMergeEventArgs(int templateId)
        {
            this.TemplateId = templateId;
        }

        public DMMControlMailMergeEventArgs(Template template)
        {
            this.Template = template;
        }

        public string MailMergeFieldName { get; set; }

        public string SearchFilter { get; set; }

        public string SearchQuery { get; set; }

        /// <summary>
        /// No constructor sets this; it starts false and changes only by direct assignment.
        /// </summary>
        public bool SettingsChanged { get; set; }

        public DMMControlMailMergeSettings Settings { get; set; }
        public int TemplateId { get; set; }
        public Template Template { get; set; }
    }

    public class DMMControlMailMergeSettings
    {
        public bool CountRecipients { get; set; }

        public bool EmailOpens { get; set; }

        public bool LinkClicks { get; set; }

        public bool TrackAggregate { get; set; }
    }

    public class CloudMailMergeFields
    {
        public string FieldLabel { get; set; }

        public string FieldName { get; set; }
    }
}
